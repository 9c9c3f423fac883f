// Stand-in for the CSharpVitamins.ShortGuid library, with the members the project calls: a Guid
// written as its 16 bytes in url-safe base64 ('-' for '+', '_' for '/', no "==" padding), 22 chars.
using System;

namespace CSharpVitamins
{
    public struct ShortGuid
    {
        private readonly Guid guid;
        private readonly string value;

        public ShortGuid(Guid guid)
        {
            this.guid = guid;
            this.value = Encode(guid);
        }

        public static ShortGuid NewGuid()
        {
            return new ShortGuid(Guid.NewGuid());
        }

        private static string Encode(Guid guid)
        {
            string encoded = Convert.ToBase64String(guid.ToByteArray());
            return encoded.Replace("/", "_").Replace("+", "-").Substring(0, 22);
        }

        public override string ToString()
        {
            return value;
        }
    }
}
