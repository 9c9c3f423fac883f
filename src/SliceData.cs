/*
 * Turns 2D scalar data into a colored 200 by 200 texture in two stages: an interpolator fills
 * tex_value_table with one value per texel, then each value is scaled between the minimum and
 * maximum onto a 100-entry ColorTable and written with SetPixel. Grid input goes through
 * BilinearInterpolator and scattered points through IDWInterpolator. Both GenTexture overloads
 * reuse the same Texture2D and value table built in the constructor, so each call overwrites and
 * returns the same texture object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SliceData
{
    private enum DataType
    {
        PointWise,
        Grid
    }

    //颜色表
    public class ColorTable
    {
        //颜色表精度，分为100
        public const int NUM_OF_COLORS = 100;
        private Color[] table;

        //构造方法1
        public ColorTable()
        {
            // Default ramp: blue up to 20, then blue to green by 40, green to yellow by 60, yellow
            // to red by 80 and red to white at 99.
            Init(
                0, Color.blue,
                20, Color.blue,
                40, Color.green,
                60, Color.yellow,
                80, Color.red,
                99, Color.white
                );
        }

        //构造方法2
        //color_table=new ColorTable(params object[] value_and_color);
        //value_and_color：int value,Color color
        public ColorTable(params object[] value_and_color)
        {
            Init(value_and_color);
        }

        //get颜色
        public Color GetColor(int i)
        {
            // Wraps the index by 100, so 120 reads entry 20; GenTexture keeps it within 0..99 by
            // scaling.
            return table[i % NUM_OF_COLORS];
        }

        //初始化方法
        public void Init(params object[] value_and_color)
        {
            // Arguments alternate an int value and a Color, with at least one pair; values are
            // wrapped into 0..99 and become the sorted anchors.
            List<int> bound;//锚点
            bound = new List<int>();
            table = new Color[NUM_OF_COLORS];
            int Nvc = value_and_color.Length;
            int index = 0;
            while (index < Nvc)
            {
                int v0 = (int)value_and_color[index] % NUM_OF_COLORS;
                Color c0 = (Color)value_and_color[index + 1];
                table[v0] = c0;
                index += 2;
                bound.Add(v0);
            }
            bound.Sort();
            index = 0;
            // Entries up to the first anchor copy its color and entries from the last anchor on
            // copy that one; entries between two anchors are blended linearly in r, g and b only.
            for (int i = 0; i < NUM_OF_COLORS; i++)
            {
                if (i <= bound[0])
                {
                    table[i] = table[bound[0]];
                }
                else
                if (i >= bound[bound.Count - 1])
                {
                    table[i] = table[bound[bound.Count - 1]];
                }
                else
                {
                    // index follows the sorted anchors as i rises, so that bound[index - 1] < i <=
                    // bound[index]; with the default anchors, i = 1 moves index to 1 and blends
                    // entries 0 and 20 with k = 1/20 = 0.05, and i = 21 moves it to 2.
                    if (i > bound[index])
                    {
                        index++;
                    }
                    Color temp1 = table[bound[index - 1]];
                    Color temp2 = table[bound[index]];
                    float k = (i - bound[index - 1]) * 1.0F / (bound[index] - bound[index - 1]);
                    table[i].r = temp1.r + (temp2.r - temp1.r) * k;
                    table[i].g = temp1.g + (temp2.g - temp1.g) * k;
                    table[i].b = temp1.b + (temp2.b - temp1.b) * k;
                }
            }
        }
    }


    /// <summary>
    /// One scattered sample: its position in the same units as GenTexture's w and h, and its value.
    /// </summary>
    public class PointData
    {
        public float x, y;
        public float value;
    }

    //插值器基类
    public abstract class Interpolator
    {
        /// <summary>
        /// Maps texel (i, j) to a value; the ref overload fills a whole TEX_WIDTH by TEX_HEIGHT
        /// table.
        /// </summary>
        public abstract float Calculate(int i, int j);
        public abstract void Calculate(ref float[,] value_table);
    }

    //IDW插值
    public class IDWInterpolator : Interpolator
    {
        private List<PointData> data;
        private int TEX_WIDTH, TEX_HEIGHT;
        float space_w, space_h;
        public IDWInterpolator(List<PointData> data, int TEX_WIDTH, int TEX_HEIGHT, float space_w, float space_h)
        {
            this.data = data;
            this.TEX_HEIGHT = TEX_HEIGHT;
            this.TEX_WIDTH = TEX_WIDTH;
            this.space_w = space_w;
            this.space_h = space_h;
        }

        //计算插值
        public override void Calculate(ref float[,] value_table)
        {
            for (int i = 0; i < TEX_WIDTH; i++)
            {
                for (int j = 0; j < TEX_HEIGHT; j++)
                {
                    value_table[i, j] = Calculate(i, j);
                }
            }
        }

        //计算插值重载
        public override float Calculate(int i, int j)
        {
            // Texel i maps to x = i * space_w / TEX_WIDTH; with 200 texels and a width of 10,
            // texel 100 is x = 5 and the last texel is x = 9.95.
            return Calculate(i * 1.0F * space_w / TEX_WIDTH, j * 1.0F * space_h / TEX_HEIGHT);
        }

        //计算(x,y)点的值
        public float Calculate(float x, float y)
        {
            // Weights are 1 / squared distance. A texel exactly on a sample returns that sample's
            // value, which avoids dividing by zero; an empty list returns 0.
            float fdbub = 0;
            for (int t = 0; t < data.Count; t++)
            {
                float f1 = Distance(x, y, data[t].x, data[t].y);
                if (f1 == 0) 
                {
                    return data[t].value;
                }
                f1 = 1 / f1;
                fdbub += f1;
            }

            // Normalised weighted mean; values 10 and 30 at squared distances 1 and 4 get weights
            // 1 and 0.25, giving (10 + 7.5) / 1.25 = 14.
            float c = 0;
            for (int t = 0; t < data.Count; t++)
            {
                c += (float)((1 / (Distance(x, y, data[t].x, data[t].y)) / fdbub * data[t].value));
            }
            return c;
        }

        //欧式距离的平方
        private float Distance(float x1, float y1, float x2, float y2)
        {
            return ((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
        }
    }

    //双线性插值
    public class BilinearInterpolator : Interpolator
    {
        /// <summary>
        /// Indexed [row along the height, column along the width], matching the grid GenTexture
        /// input.
        /// </summary>
        private float[,] data;
        private float dist1, dist2;
        private int TEX_WIDTH, TEX_HEIGHT, DATA_WIDTH, DATA_HEIGHT;
        /*
            f12     f22

                x

            f11     f21
         */
        public BilinearInterpolator(float[,] data, int TEX_WIDTH, int TEX_HEIGHT, int DATA_WIDTH, int DATA_HEIGHT)
        {
            this.data = data;
            this.TEX_WIDTH = TEX_WIDTH;
            this.TEX_HEIGHT = TEX_HEIGHT;
            this.DATA_WIDTH = DATA_WIDTH;
            this.DATA_HEIGHT = DATA_HEIGHT;
            // Texels per data cell on each axis; 200 texels over 3 columns give dist1 = 199 / 2 =
            // 99.5. At least two samples per axis are assumed, since these divide by DATA_WIDTH -
            // 1 and DATA_HEIGHT - 1.
            dist1 = (TEX_WIDTH - 1) * 1.0F / (DATA_WIDTH - 1);
            dist2 = (TEX_HEIGHT - 1) * 1.0F / (DATA_HEIGHT - 1);
        }

        //计算全部插值
        public override void Calculate(ref float[,] value_table)
        {
            for (int i = 0; i < TEX_WIDTH; i++)
            {
                for (int j = 0; j < TEX_HEIGHT; j++)
                {
                    // The arguments are swapped, so Calculate receives the height coordinate as m
                    // and the width coordinate as n.
                    value_table[i, j] = Calculate(j, i);
                }
            }
        }

        //计算(m,n)点的值
        public override float Calculate(int m, int n)
        {
            float x1, x2, y1, y2, f11, f21, f12, f22;
            // Integer division picks the cell below and left of the texel; 3 columns and n = 100
            // give i = 200 / 199 = 1, spanning x1 = 99.5 to x2 = 199.
            int i = (DATA_WIDTH - 1) * n / (TEX_WIDTH - 1);
            int i1 = i + 1;

            int j = (DATA_HEIGHT - 1) * m / (TEX_HEIGHT - 1);
            int j1 = j + 1;

            x1 = i * dist1;
            x2 = i1 * dist1;
            y1 = j * dist2;
            y2 = j1 * dist2;

            f11 = data[j, i];
            // At the far edge i1 or j1 runs past the data and that corner reads as 0, but its
            // weight (n - x1) or (m - y1) is then 0 as well; n = 199 gives i = 2 and x1 = 199.
            f21 = i1 < DATA_WIDTH ? data[j, i1] : 0;
            f12 = j1 < DATA_HEIGHT ? data[j1, i] : 0;
            f22 = (i1 < DATA_WIDTH && j1 < DATA_HEIGHT) ? data[j1, i1] : 0;
            // Bilinear blend of the four corners, each weighted by the area opposite it and
            // divided by the cell area dist1 * dist2.
            float value = f11 * (x2 - n) * (y2 - m) / dist1 / dist2 +
                            f21 * (n - x1) * (y2 - m) / dist1 / dist2 +
                            f12 * (x2 - n) * (m - y1) / dist1 / dist2 +
                            f22 * (n - x1) * (m - y1) / dist1 / dist2;
            return value;
        }
    }

    private ColorTable color_table;//颜色表
    private DataType data_type;

    //以下两个是PointWise数据
    private List<PointData> data_points;
    float space_w, space_h;

    //以下四个是Grid数据
    private float[,] data_grid;
    private int data_grid_w, data_grid_h;

    /// <summary>
    /// Bounds for color scaling, taken from the arguments or scanned from the data by the latest
    /// GenTexture call.
    /// </summary>
    private float max_data, min_data;//数据上下限
    private Texture2D texture;//纹理
    /// <summary>
    /// Created once at 200 by 200 and reused by every GenTexture call; its size must match the
    /// texture's.
    /// </summary>
    private float[,] tex_value_table;//用于存储纹理数值
    private Interpolator interpolator;//插值器

    //构造方法1
    public SliceData()
    {
        color_table = new ColorTable();
        texture = new Texture2D(200, 200);
        tex_value_table = new float[200, 200];
        // Trilinear filtering is set, then Apply uploads the empty texture.
        texture.filterMode = FilterMode.Trilinear;
        texture.Apply();
    }

    //构造方法2
    public SliceData(ColorTable c_t)
    {
        // Same as the default constructor, but with a color table supplied by the caller.
        color_table = c_t;

        texture = new Texture2D(200, 200);
        tex_value_table = new float[200, 200];
        texture.filterMode = FilterMode.Trilinear;
        
        texture.Apply();
    }

    //生成纹理
    //float[,] data 数值数组
    //int w 数组宽度
    //int h 数组高度
    //float max_data=float.MinValue：上界
    //float min_data=float.MaxValue：下界
    public Texture2D GenTexture(float[,] data, int w, int h, float max_data = float.MinValue, float min_data = float.MaxValue)
    {
        data_grid = data;
        data_grid_w = w;
        data_grid_h = h;
        int TEX_WIDTH;
        int TEX_HEIGHT;
        // The bounds default to an inverted pair, so unless the caller passes max >= min the data
        // is scanned; when only max is passed, min stays at float.MaxValue and the scan starts
        // from the given max.
        if (max_data < min_data)
        {
            // Here data is indexed [i, j] with i below h and j below w.
            for (int i = 0; i < h; i++)
            {
                for (int j = 0; j < w; j++)
                {
                    max_data = max_data > data[i, j] ? max_data : data[i, j];
                    min_data = min_data < data[i, j] ? min_data : data[i, j];
                }
            }
        }
        this.max_data = max_data;
        this.min_data = min_data;

        data_type = DataType.Grid;

        TEX_WIDTH = texture.width;//纹理分辨率
        TEX_HEIGHT = texture.height;

        // Every texel is interpolated into tex_value_table before any pixel is colored.
        interpolator = new BilinearInterpolator(data_grid, TEX_WIDTH, TEX_HEIGHT, data_grid_w, data_grid_h);//插值器初始化
        interpolator.Calculate(ref tex_value_table);//插值计算

        for (int i = 0; i < TEX_WIDTH; i++)
        {
            for (int j = 0; j < TEX_HEIGHT; j++)
            {
                float value = tex_value_table[i, j];
                // Scales the value into 0..99; with min 0 and max 50, a value of 25 gives (int)(25
                // * 99 / 50) = 49. Equal bounds send every texel to entry 0 and avoid dividing by
                // zero.
                Color c =  color_table.GetColor(this.max_data == this.min_data ? 0 : (int)((value - min_data) * (ColorTable.NUM_OF_COLORS - 1) / (this.max_data - this.min_data)));
                texture.SetPixel(i, j, c);
            }
        }
        // Apply uploads the SetPixel changes; until then the GPU keeps the texture's earlier
        // contents.
        texture.Apply();
        return texture;
    }

    //生成纹理
    //List<PointData> data 数值数组
    //float w 坐标宽度
    //float h 坐标高度
    //float max_data=float.MinValue：上界
    //float min_data=float.MaxValue：下界
    public Texture2D GenTexture(List<PointData> data, float w, float h, float max_data = float.MinValue, float min_data = float.MaxValue)
    {
        data_points = data;
        space_w = w;
        space_h = h;

        // Same bound scan as the grid overload, over the point values.
        if (max_data < min_data)
        {
            for (int i = 0; i < data.Count; i++)
            {
                max_data = max_data > data[i].value ? max_data : data[i].value;
                min_data = min_data < data[i].value ? min_data : data[i].value;
            }
        }
        this.max_data = max_data;
        this.min_data = min_data;

        data_type = DataType.PointWise;

        int TEX_WIDTH = texture.width;//纹理分辨率
        int TEX_HEIGHT = texture.height;

        // IDW works in the w by h coordinate space of the points, not in data indices.
        interpolator = new IDWInterpolator(data, TEX_WIDTH, TEX_HEIGHT, w, h);//插值器初始化
        interpolator.Calculate(ref tex_value_table);//插值计算

        for (int i = 0; i < TEX_WIDTH; i++)
        {
            for (int j = 0; j < TEX_HEIGHT; j++)
            {
                float value = tex_value_table[i, j];
                // Clamping to the bounds keeps the color index within 0..99 when the caller passes
                // a range narrower than the interpolated values.
                if (value < min_data)
                {
                    value = min_data;
                }
                if (value > max_data)
                {
                    value = max_data;
                }
                // Same scaling as the grid overload, with the literal 99 in place of NUM_OF_COLORS
                // - 1.
                Color c = color_table.GetColor(this.max_data == this.min_data ? 0 : (int)((value - min_data) * 99 / (this.max_data - this.min_data)));
                texture.SetPixel(i, j, c);
            }
        }
        texture.Apply();
        return texture;
    }
}
