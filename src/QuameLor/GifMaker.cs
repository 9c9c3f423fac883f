/*
 * Records a camera's view as a list of frames and turns those frames into a GIF89a file that is
 * written to disk or posted to a web address. The static StartRecord, StopRecord and SaveGif calls
 * all go through the single Instance set in Awake, and each does nothing if no instance exists.
 * Record takes frames in a coroutine and adds them to the shared frames list; Save takes a copy of
 * that list and empties it. Encode then builds the header, the palette, a loop block and, for each
 * frame, a delay block and an image whose LZW data is split into sub-blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Dranonor;
using UnityEngine;

namespace QuameLor
{
    /// <summary>
    /// Records what a camera shows into an animated GIF. StartRecord grabs a frame of the camera's
    /// view at a fixed interval, scaled to the output size, until StopRecord (at most
    /// MaxFrames). SaveGif encodes the frames (a fixed 6x7x6 colour cube, LZW-compressed) and
    /// writes the file, or, with no file name, uploads it to UploadUrl as the form field "file";
    /// then the options' callback and RecordOK run.
    /// </summary>
    public class GifMaker : MonoBehaviour
    {
        public static GifMaker Instance { get; private set; }

        public delegate void RecordOKDelegate();
        /// <summary>
        /// Raised after onComplete, and only when the file was written or the upload returned no
        /// error; a failed write, a failed upload or a dropped GIF raises neither.
        /// </summary>
        public event RecordOKDelegate RecordOK;

        /// <summary>
        /// Used only when the encode options give no file name; if both are empty, Save logs a
        /// warning and drops the GIF.
        /// </summary>
        public string UploadUrl = string.Empty;

        /// <summary>
        /// Frames kept for one recording; later frames are dropped.
        /// </summary>
        public const int MaxFrames = 200;

        public class GifRecordOptions
        {
            public Camera camera;
            public float interval;
            public Rect rect;
            public int width;
            public int height;
            public Action onStartFrameCapture;
            public Action onEndFrameCapture;

            /// <param name="interval">Seconds between two frames.</param>
            /// <param name="rect">Part of the screen recorded, in pixels.</param>
            /// <param name="width">Width of the GIF.</param>
            /// <param name="height">Height of the GIF.</param>
            public GifRecordOptions(Camera camera, float interval, Rect rect, int width, int height,
                Action onStartFrameCapture, Action onEndFrameCapture)
            {
                this.camera = camera;
                this.interval = interval;
                this.rect = rect;
                this.width = width;
                this.height = height;
                this.onStartFrameCapture = onStartFrameCapture;
                this.onEndFrameCapture = onEndFrameCapture;
            }
        }

        public class GifEncodeOptions
        {
            public string fileName;
            public int repeat;
            /// <summary>
            /// Encode treats zero or a negative value as 1.
            /// </summary>
            public float scale;
            public float frameDelay;
            public Action onComplete;

            /// <param name="fileName">File to write; empty to upload to UploadUrl.</param>
            /// <param name="repeat">Times the animation plays again; 0 loops for ever.</param>
            /// <param name="scale">Factor on the recorded size, 1 for as recorded.</param>
            /// <param name="frameDelay">Seconds each frame shows.</param>
            public GifEncodeOptions(string fileName, int repeat, float scale, float frameDelay, Action onComplete)
            {
                this.fileName = fileName;
                this.repeat = repeat;
                this.scale = scale;
                this.frameDelay = frameDelay;
                this.onComplete = onComplete;
            }
        }

        /// <summary>
        /// Pixels are stored row by row from the bottom row, as Texture2D returns them, and hold
        /// width times height entries.
        /// </summary>
        private class Frame
        {
            public int width;
            public int height;
            public Color32[] pixels;
        }

        /// <summary>
        /// Record adds to this list and Save copies it and then clears it, so frames stay here
        /// after StopRecord until the next SaveGif or StartRecord.
        /// </summary>
        private List<Frame> frames = new List<Frame>();
        /// <summary>
        /// Null when no recording is running, either after EndRecord or once Record reaches
        /// MaxFrames.
        /// </summary>
        private Coroutine recording;
        private GifRecordOptions recordOptions;

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            // Clears the static only if it still points here, so destroying an older copy leaves a
            // newer Instance alone.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public static void StartRecord(GifRecordOptions options)
        {
            if (Instance == null || options == null)
            {
                return;
            }
            Instance.BeginRecord(options);
        }

        public static void StopRecord()
        {
            if (Instance == null)
            {
                return;
            }
            Instance.EndRecord();
        }

        public static void SaveGif(GifEncodeOptions options)
        {
            if (Instance == null || options == null)
            {
                return;
            }
            Instance.StartCoroutine(Instance.Save(options));
        }

        private void BeginRecord(GifRecordOptions options)
        {
            // A recording that is already running is stopped and its frames are thrown away before
            // the new one starts.
            EndRecord();
            frames.Clear();
            recordOptions = options;
            recording = StartCoroutine(Record(options));
        }

        private void EndRecord()
        {
            if (recording != null)
            {
                StopCoroutine(recording);
                recording = null;
            }
        }

        private IEnumerator Record(GifRecordOptions options)
        {
            // The interval is raised to at least 10 ms, so zero or a negative value still waits
            // between frames.
            float interval = Mathf.Max(options.interval, 0.01f);
            while (frames.Count < MaxFrames)
            {
                // Waits until rendering for the frame has finished before the capture callbacks
                // and the capture itself run.
                yield return new WaitForEndOfFrame();
                if (options.onStartFrameCapture != null)
                {
                    options.onStartFrameCapture();
                }
                frames.Add(Capture(options));
                if (options.onEndFrameCapture != null)
                {
                    options.onEndFrameCapture();
                }
                yield return new WaitForSeconds(interval);
            }
            // Reached only when MaxFrames frames are stored; a stop through EndRecord ends the
            // coroutine before this point.
            recording = null;
        }

        /// <summary>
        /// Renders the camera into a texture the size of the recorded rect and samples it down to
        /// the output size.
        /// </summary>
        private Frame Capture(GifRecordOptions options)
        {
            // A rect smaller than one pixel still gives a 1 by 1 texture.
            int srcW = Mathf.Max(1, (int)options.rect.width);
            int srcH = Mathf.Max(1, (int)options.rect.height);
            Texture2D shot = new Texture2D(srcW, srcH, TextureFormat.RGB24, false);
            Camera cam = options.camera != null ? options.camera : Camera.main;
            if (cam != null)
            {
                // The render target is the size of the screen, so the rect, given in screen
                // pixels, picks out the same area in the rendered image.
                RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);
                RenderTexture oldTarget = cam.targetTexture;
                // The camera's own target is swapped out only for this render and put back
                // afterwards.
                cam.targetTexture = rt;
                cam.Render();
                // ReadPixels reads from the active render texture, so it must be set before the
                // copy.
                RenderTexture.active = rt;
                shot.ReadPixels(options.rect, 0, 0);
                shot.Apply();
                cam.targetTexture = oldTarget;
                RenderTexture.active = null;
            }

            int w = Mathf.Max(1, options.width);
            int h = Mathf.Max(1, options.height);
            Frame frame = new Frame();
            frame.width = w;
            frame.height = h;
            frame.pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // Samples at pixel centres: for a 320-pixel-wide rect and width 160, x = 0
                    // reads u = 0.5/160, which blends source columns 0 and 1.
                    frame.pixels[y * w + x] = shot.GetPixelBilinear((x + 0.5f) / w, (y + 0.5f) / h);
                }
            }
            Destroy(shot);
            return frame;
        }

        private IEnumerator Save(GifEncodeOptions options)
        {
            // Copying and clearing first means a recording started while the upload waits fills a
            // fresh list without changing the frames being saved.
            List<Frame> toSave = new List<Frame>(frames);
            frames.Clear();
            byte[] gif = Encode(toSave, options);

            if (!string.IsNullOrEmpty(options.fileName))
            {
                try
                {
                    File.WriteAllBytes(options.fileName, gif);
                }
                catch (Exception e)
                {
                    Debug.LogError("GifMaker: could not write " + options.fileName + ": " + e.Message);
                    yield break;
                }
            }
            else if (!string.IsNullOrEmpty(UploadUrl))
            {
                WWWForm form = new WWWForm();
                // The uploaded file is named after the local time to the second, for example
                // 20240101120000.gif.
                form.AddBinaryData("file", gif, DateTime.Now.ToString("yyyyMMddHHmmss") + ".gif", "image/gif");
                WWW www = new WWW(UploadUrl, form);
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.LogError("GifMaker: upload failed: " + www.error);
                    yield break;
                }
            }
            else
            {
                Debug.LogWarning("GifMaker: no file name and no upload url, the GIF is dropped");
                yield break;
            }

            if (options.onComplete != null)
            {
                options.onComplete();
            }
            if (RecordOK != null)
            {
                RecordOK();
            }
        }

        #region GIF encoding
        /// <summary>
        /// GIF89a with a global 256-entry palette (a 6x7x6 colour cube, the rest black), the
        /// NETSCAPE loop extension and one image per frame.
        /// </summary>
        private static byte[] Encode(List<Frame> list, GifEncodeOptions options)
        {
            int w = 1;
            int h = 1;
            if (list.Count > 0)
            {
                float scale = options.scale > 0f ? options.scale : 1f;
                // The canvas size comes from the first frame: 320 by 240 with scale 0.5 gives 160
                // by 120. Every frame is then sampled to that size. With no frames the canvas is 1
                // by 1 and holds no images.
                w = Mathf.Max(1, Mathf.RoundToInt(list[0].width * scale));
                h = Mathf.Max(1, Mathf.RoundToInt(list[0].height * scale));
            }

            MemoryStream ms = new MemoryStream();
            WriteAscii(ms, "GIF89a");
            WriteShort(ms, w);
            WriteShort(ms, h);
            ms.WriteByte(0xF7); // global colour table, 8 bits colour resolution, 256 entries
            ms.WriteByte(0);    // background colour index
            ms.WriteByte(0);    // pixel aspect ratio
            for (int i = 0; i < 256; i++)
            {
                Color32 c = PaletteColor(i);
                ms.WriteByte(c.r);
                ms.WriteByte(c.g);
                ms.WriteByte(c.b);
            }

            // Application extension: loop count.
            ms.WriteByte(0x21);
            ms.WriteByte(0xFF);
            // Block size 11 for the identifier, then a 3-byte sub-block: id 1 followed by the loop
            // count, then the block terminator.
            ms.WriteByte(11);
            WriteAscii(ms, "NETSCAPE2.0");
            ms.WriteByte(3);
            ms.WriteByte(1);
            WriteShort(ms, Mathf.Clamp(options.repeat, 0, 65535));
            ms.WriteByte(0);

            // Converted to hundredths of a second: 0.1 s gives 10, and 0.004 s rounds to 0.
            int delay = Mathf.Clamp(Mathf.RoundToInt(options.frameDelay * 100f), 0, 65535);
            for (int f = 0; f < list.Count; f++)
            {
                // Graphic control extension: frame delay in hundredths of a second.
                ms.WriteByte(0x21);
                ms.WriteByte(0xF9);
                ms.WriteByte(4);
                // Packed flags of 0 mean no disposal method and no transparent colour; the two
                // zero bytes after the delay are the unused transparent index and the terminator.
                ms.WriteByte(0);
                WriteShort(ms, delay);
                ms.WriteByte(0);
                ms.WriteByte(0);

                // Image descriptor: the whole canvas, no local colour table.
                ms.WriteByte(0x2C);
                WriteShort(ms, 0);
                WriteShort(ms, 0);
                WriteShort(ms, w);
                WriteShort(ms, h);
                // Packed byte 0 means no local table and no interlacing, so every frame uses the
                // global palette.
                ms.WriteByte(0);

                byte[] indices = Index(list[f], w, h);
                // The minimum code size of 8 matches the 256-entry palette and the value passed to
                // Lzw.
                ms.WriteByte(8);
                WriteSubBlocks(ms, Lzw(indices, 8));
            }
            ms.WriteByte(0x3B);
            return ms.ToArray();
        }

        private static Color32 PaletteColor(int i)
        {
            // The cube uses indices 0 to 251; 252 to 255 only pad the table to 256 entries.
            if (i >= 252)
            {
                return new Color32(0, 0, 0, 255);
            }
            int r = i / 42;
            int g = (i / 6) % 7;
            int b = i % 6;
            // Red and blue have 6 levels and green has 7: index 100 gives r 2, g 2, b 4, which is
            // colour (102, 85, 204).
            return new Color32((byte)(r * 255 / 5), (byte)(g * 255 / 6), (byte)(b * 255 / 5), 255);
        }

        /// <summary>
        /// Palette indices of the frame, rows from the top as GIF stores them (the captured pixels
        /// run from the bottom row), sampled to w x h.
        /// </summary>
        private static byte[] Index(Frame frame, int w, int h)
        {
            byte[] indices = new byte[w * h];
            for (int y = 0; y < h; y++)
            {
                // Nearest-neighbour sampling with the rows flipped: output row 0 reads the frame's
                // last stored row, which is the top of the image.
                int sy = Mathf.Clamp((h - 1 - y) * frame.height / h, 0, frame.height - 1);
                for (int x = 0; x < w; x++)
                {
                    int sx = Mathf.Clamp(x * frame.width / w, 0, frame.width - 1);
                    Color32 c = frame.pixels[sy * frame.width + sx];
                    // Rounds each channel to the nearest cube level: a red of 200 gives (1000 +
                    // 127) / 255 = 4, which the palette shows as 204. The largest index is 5*42 +
                    // 6*6 + 5 = 251.
                    int r = (c.r * 5 + 127) / 255;
                    int g = (c.g * 6 + 127) / 255;
                    int b = (c.b * 5 + 127) / 255;
                    indices[y * w + x] = (byte)(r * 42 + g * 6 + b);
                }
            }
            return indices;
        }

        /// <summary>
        /// Variable-width LZW as GIF uses it: clear code first, codes up to 12 bits, a clear code
        /// when the table is full, end code last.
        /// </summary>
        private static byte[] Lzw(byte[] data, int minCodeSize)
        {
            // For 8-bit data the clear code is 256, the end code is 257, new entries start at 258,
            // and codes start 9 bits wide.
            int clearCode = 1 << minCodeSize;
            int endCode = clearCode + 1;
            List<byte> output = new List<byte>();
            int bitBuffer = 0;
            int bitCount = 0;
            int codeSize = minCodeSize + 1;
            int nextCode = endCode + 1;
            Dictionary<int, int> table = new Dictionary<int, int>();

            Action<int> emit = delegate(int code)
            {
                // Bits are packed least significant first. At most 7 bits are left over and codes
                // are at most 12 bits, so the buffer never holds more than 19 bits.
                bitBuffer |= code << bitCount;
                bitCount += codeSize;
                while (bitCount >= 8)
                {
                    output.Add((byte)(bitBuffer & 0xFF));
                    bitBuffer >>= 8;
                    bitCount -= 8;
                }
            };

            emit(clearCode);
            if (data.Length == 0)
            {
                emit(endCode);
            }
            else
            {
                int prefix = data[0];
                for (int i = 1; i < data.Length; i++)
                {
                    int c = data[i];
                    // Keys a table entry by its prefix code (below 4096) and the next byte, so
                    // each string in the table has one unique int key.
                    int key = (prefix << 8) | c;
                    int code;
                    if (table.TryGetValue(key, out code))
                    {
                        prefix = code;
                        continue;
                    }
                    emit(prefix);
                    if (nextCode < 4096)
                    {
                        table[key] = nextCode;
                        // When the code just assigned is 512, the width rises to 10 bits for every
                        // code emitted after it; the width stops at 12 bits.
                        if (nextCode == (1 << codeSize) && codeSize < 12)
                        {
                            codeSize++;
                        }
                        nextCode++;
                    }
                    else
                    {
                        // Once codes 258 to 4095 are all assigned, a clear code is emitted at the
                        // current width, and the table and width start over.
                        emit(clearCode);
                        table.Clear();
                        codeSize = minCodeSize + 1;
                        nextCode = endCode + 1;
                    }
                    prefix = c;
                }
                emit(prefix);
                emit(endCode);
            }
            // Flushes the last bits that do not fill a whole byte, padded with zeros.
            if (bitCount > 0)
            {
                output.Add((byte)(bitBuffer & 0xFF));
            }
            return output.ToArray();
        }

        private static void WriteSubBlocks(Stream s, byte[] data)
        {
            int offset = 0;
            while (offset < data.Length)
            {
                // Splits the data into sub-blocks of at most 255 bytes, each preceded by its
                // length: 600 bytes become blocks of 255, 255 and 90, then a zero byte that ends
                // the data.
                int n = Math.Min(255, data.Length - offset);
                s.WriteByte((byte)n);
                s.Write(data, offset, n);
                offset += n;
            }
            s.WriteByte(0);
        }

        private static void WriteShort(Stream s, int v)
        {
            // Writes the value in little-endian order, as the GIF format requires, keeping only
            // the low 16 bits.
            s.WriteByte((byte)(v & 0xFF));
            s.WriteByte((byte)((v >> 8) & 0xFF));
        }

        private static void WriteAscii(Stream s, string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                // Writes each character as one byte, which keeps ASCII text unchanged.
                s.WriteByte((byte)text[i]);
            }
        }
        #endregion
    }
}
