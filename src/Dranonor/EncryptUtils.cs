using System;

namespace Dranonor
{
    /// <summary>
    /// Encoding used by the licence request and activation codes (LicenseKey). That encoding is
    /// not part of this build: the call fails, so a request code cannot be made and every
    /// activation code check fails (LicenseKey.CheckActivationCode catches the error and answers
    /// false). The licence therefore stays in force.
    /// </summary>
    public static class EncryptUtils
    {
        public static string MD5Encrypt(string text)
        {
            throw new NotSupportedException("The licence encoding is not available in this build.");
        }
    }
}
