// Stand-in for the Unity engine: the image file work behind Texture2D (reading a PNG or JPEG size,
// writing baseline JPEG files). Files list their rows top first; textures keep row 0 at the bottom.
using System;
using System.IO;

namespace UnityEngine
{
    internal static class ImageCodec
    {
        public static bool IsPng(byte[] d)
        {
            return d.Length >= 24 && d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47;
        }

        public static bool IsJpeg(byte[] d)
        {
            return d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8;
        }

        /// <summary>
        /// Only the pixel size is read, from the PNG header or from the first JPEG frame header,
        /// and no pixels are decoded; Unity's ImageConversion.LoadImage decodes the whole image.
        /// </summary>
        public static bool ReadSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (IsPng(d))
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return w > 0 && h > 0;
            }
            if (IsJpeg(d))
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte m = d[i + 1];
                    if (m == 0xFF) { i++; continue; }
                    if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i += 2; continue; }
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return w > 0 && h > 0;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        // ---- baseline JPEG (4:4:4, the standard tables of ITU T.81 annex K) ----

        static readonly int[] ZigZag = {
            0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
            35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63 };

        static readonly int[] LumQ = {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99 };

        static readonly int[] ChrQ = {
            17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99 };

        static readonly byte[] DcLumBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        static readonly byte[] DcLumVal = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        static readonly byte[] DcChrBits = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
        static readonly byte[] DcChrVal = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        static readonly byte[] AcLumBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
        static readonly byte[] AcLumVal = {
            0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07, 0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08,
            0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0, 0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
            0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59,
            0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
            0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6,
            0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
            0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa };
        static readonly byte[] AcChrBits = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };
        static readonly byte[] AcChrVal = {
            0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71, 0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91,
            0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0, 0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
            0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58,
            0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
            0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4,
            0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
            0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8, 0xf9, 0xfa };

        struct Huff { public int[] code; public int[] size; }

        static Huff Build(byte[] bits, byte[] vals)
        {
            Huff h = new Huff { code = new int[256], size = new int[256] };
            int code = 0, k = 0;
            for (int len = 1; len <= 16; len++)
            {
                for (int i = 0; i < bits[len - 1]; i++)
                {
                    h.code[vals[k]] = code;
                    h.size[vals[k]] = len;
                    code++; k++;
                }
                code <<= 1;
            }
            return h;
        }

        class BitWriter
        {
            public MemoryStream s;
            int acc, n;
            public void Put(int code, int size)
            {
                for (int i = size - 1; i >= 0; i--)
                {
                    acc = (acc << 1) | ((code >> i) & 1);
                    if (++n == 8)
                    {
                        s.WriteByte((byte)acc);
                        if (acc == 0xFF) s.WriteByte(0);
                        acc = 0; n = 0;
                    }
                }
            }
            public void Flush() { while (n != 0) Put(1, 1); }
        }

        static int[] Scale(int[] baseQ, int quality)
        {
            quality = Mathf.Clamp(quality, 1, 100);
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            int[] q = new int[64];
            for (int i = 0; i < 64; i++) q[i] = Mathf.Clamp((baseQ[i] * scale + 50) / 100, 1, 255);
            return q;
        }

        static readonly double[,] Cos = MakeCos();
        static double[,] MakeCos()
        {
            double[,] c = new double[8, 8];
            for (int u = 0; u < 8; u++)
                for (int x = 0; x < 8; x++)
                    c[u, x] = (u == 0 ? Math.Sqrt(0.125) : 0.5) * Math.Cos((2 * x + 1) * u * Math.PI / 16.0);
            return c;
        }

        static int EncodeBlock(BitWriter bw, double[] blk, int[] q, int prevDc, Huff dc, Huff ac)
        {
            double[] tmp = new double[64];
            for (int y = 0; y < 8; y++)
                for (int u = 0; u < 8; u++)
                {
                    double s = 0;
                    for (int x = 0; x < 8; x++) s += Cos[u, x] * blk[y * 8 + x];
                    tmp[y * 8 + u] = s;
                }
            int[] zz = new int[64];
            for (int v = 0; v < 8; v++)
                for (int u = 0; u < 8; u++)
                {
                    double s = 0;
                    for (int y = 0; y < 8; y++) s += Cos[v, y] * tmp[y * 8 + u];
                    blk[v * 8 + u] = s;
                }
            for (int k = 0; k < 64; k++)
            {
                int n = ZigZag[k];
                zz[k] = (int)Math.Round(blk[n] / q[n]);
            }
            int diff = zz[0] - prevDc;
            PutValue(bw, diff, dc, 0);
            int run = 0;
            for (int k = 1; k < 64; k++)
            {
                if (zz[k] == 0) { run++; continue; }
                while (run > 15) { bw.Put(ac.code[0xF0], ac.size[0xF0]); run -= 16; }
                PutValue(bw, zz[k], ac, run);
                run = 0;
            }
            if (run > 0) bw.Put(ac.code[0x00], ac.size[0x00]);
            return zz[0];
        }

        static void PutValue(BitWriter bw, int v, Huff h, int run)
        {
            int a = Math.Abs(v), cat = 0;
            while (a > 0) { cat++; a >>= 1; }
            int sym = (run << 4) | cat;
            bw.Put(h.code[sym], h.size[sym]);
            if (cat > 0) bw.Put(v < 0 ? v + (1 << cat) - 1 : v, cat);
        }

        static void Marker(MemoryStream o, int m, int len)
        {
            o.WriteByte(0xFF); o.WriteByte((byte)m); o.WriteByte((byte)(len >> 8)); o.WriteByte((byte)len);
        }

        static void WriteDht(MemoryStream o, int cls, byte[] bits, byte[] vals)
        {
            o.WriteByte((byte)cls); o.Write(bits, 0, 16); o.Write(vals, 0, vals.Length);
        }

        public static byte[] EncodeJpeg(int w, int h, Color32[] px, int quality)
        {
            if (w <= 0 || h <= 0) return new byte[0];
            int[] ql = Scale(LumQ, quality), qc = Scale(ChrQ, quality);
            MemoryStream o = new MemoryStream();
            o.WriteByte(0xFF); o.WriteByte(0xD8);
            Marker(o, 0xE0, 16);
            o.Write(new byte[] { (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 }, 0, 14);
            Marker(o, 0xDB, 132);
            o.WriteByte(0); for (int k = 0; k < 64; k++) o.WriteByte((byte)ql[ZigZag[k]]);
            o.WriteByte(1); for (int k = 0; k < 64; k++) o.WriteByte((byte)qc[ZigZag[k]]);
            Marker(o, 0xC0, 17);
            o.Write(new byte[] { 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 3, 1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1 }, 0, 15);
            Marker(o, 0xC4, 2 + 4 * 17 + 12 + 162 + 12 + 162);
            WriteDht(o, 0x00, DcLumBits, DcLumVal);
            WriteDht(o, 0x10, AcLumBits, AcLumVal);
            WriteDht(o, 0x01, DcChrBits, DcChrVal);
            WriteDht(o, 0x11, AcChrBits, AcChrVal);
            Marker(o, 0xDA, 12);
            o.Write(new byte[] { 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 }, 0, 10);

            Huff dcl = Build(DcLumBits, DcLumVal), acl = Build(AcLumBits, AcLumVal);
            Huff dcc = Build(DcChrBits, DcChrVal), acc = Build(AcChrBits, AcChrVal);
            BitWriter bw = new BitWriter { s = o };
            double[] yb = new double[64], cbb = new double[64], crb = new double[64];
            int py = 0, pcb = 0, pcr = 0;
            for (int by = 0; by < h; by += 8)
                for (int bx = 0; bx < w; bx += 8)
                {
                    for (int j = 0; j < 8; j++)
                        for (int i = 0; i < 8; i++)
                        {
                            int x = Math.Min(bx + i, w - 1);
                            int row = Math.Min(by + j, h - 1);
                            Color32 c = px[(h - 1 - row) * w + x];
                            double r = c.r, g = c.g, b = c.b;
                            yb[j * 8 + i] = 0.299 * r + 0.587 * g + 0.114 * b - 128;
                            cbb[j * 8 + i] = -0.168736 * r - 0.331264 * g + 0.5 * b;
                            crb[j * 8 + i] = 0.5 * r - 0.418688 * g - 0.081312 * b;
                        }
                    py = EncodeBlock(bw, yb, ql, py, dcl, acl);
                    pcb = EncodeBlock(bw, cbb, qc, pcb, dcc, acc);
                    pcr = EncodeBlock(bw, crb, qc, pcr, dcc, acc);
                }
            bw.Flush();
            o.WriteByte(0xFF); o.WriteByte(0xD9);
            return o.ToArray();
        }
    }
}
