/*
 * One static method turns text into UTF-8 bytes, gzips them into a memory buffer and returns that
 * buffer as Base64, with null input handled as an empty string.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GallaTo
{
    /// <summary>
    /// Packs text for the page: the UTF-8 bytes, gzip-compressed, as Base64.
    /// </summary>
    public static class Compression
    {
        public static string CompressString(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text ?? string.Empty);
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                }
                // The buffer is read only after the inner using has disposed the gzip stream,
                // which writes its last block and footer into output.
                return Convert.ToBase64String(output.ToArray());
            }
        }
    }
}
