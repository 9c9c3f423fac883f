using System.Security.Cryptography;
using System.Text;

namespace Dranonor
{
    /// <summary>
    /// MD5 digest of a text, used to turn long keys (a material's property list, a bundle id) into
    /// short fixed-length names.
    /// </summary>
    public static class MD5Hasher
    {
        /// <summary>
        /// The digest of the UTF-8 bytes of input, as 32 lowercase hex digits. A null input is
        /// hashed as the empty text.
        /// </summary>
        public static string GetMd5Hash(string input)
        {
            byte[] data;
            using (MD5 md5 = MD5.Create())
            {
                data = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? string.Empty));
            }
            StringBuilder sb = new StringBuilder(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                sb.Append(data[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
