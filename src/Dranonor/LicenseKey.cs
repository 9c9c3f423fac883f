/*
 * Makes and checks device-bound request and activation codes. GetRequestCode shifts the MD5 of the
 * device identifier by a mask picked at random from maskList and puts an encoded four-character
 * index of that mask in front. GenerateActivationCode undoes that shift, appends a four-character
 * expiry field and encodes the result again under a freshly picked mask. CheckActivationCode
 * compares the first 32 decoded characters with the device hash, and GetExpiringDays reads the
 * last four as a number of days. GetMask recovers the mask from the prefix, and Encode and Decode
 * are inverse per-character shifts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    public class LicenseKey
    {
        /// <summary>
        /// Letters are identified by their index in this list, and any character outside it is
        /// treated as a digit.
        /// </summary>
        private static List<char> alphabet = new List<char>() { 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j', 'k', 'l', 'm', 'n', 'o', 'p', 'q', 'r', 's', 't', 'u', 'v', 'w', 'x', 'y', 'z' };
        /// <summary>
        /// A digit string that serves as the shift pattern for the four-character mask-index prefix
        /// only; it must be at least four digits long.
        /// </summary>
        private static string maskOfMK = Convert.ToString(150825, 2);
        /// <summary>
        /// These are the candidate shift patterns for code bodies; because a code stores the chosen
        /// index in four characters, the list must stay within 10000 entries, and each pattern must
        /// be at least as long as the text it encodes.
        /// </summary>
        private static List<string> maskList = new List<string>()
        {
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
            "000000000000000000000000000000000000",
        };

        /// <summary>
        /// system license expiring days
        /// </summary>
        private static int expiringDays = 30;

        private static string GetRandomLetter()
        {
            // The integer Range excludes its upper bound, so the index runs from 0 to 25 and every
            // letter can be drawn.
            return alphabet[UnityEngine.Random.Range(0, alphabet.Count)].ToString();
        }

        public static string GetRequestCode()
        {
            string result = String.Empty;
            // The mask is chosen at random on every call, so the same device produces different
            // request codes that still decode to the same hash.
            int randMaskIndex = UnityEngine.Random.Range(0, maskList.Count);
            string mask = maskList[randMaskIndex];
            string maskIndex = randMaskIndex.ToString();
            // The index is padded on the left with random letters to exactly four characters, for
            // example 7 becomes something like "qkd7"; GetMask later drops the letters and keeps
            // the digits.
            int tmp = 4 - maskIndex.Length;
            for (int i = 0; i < tmp; i++)
            {
                maskIndex = LicenseKey.GetRandomLetter() + maskIndex;
            }
            maskIndex = LicenseKey.Encode(maskIndex, maskOfMK);

            string uniqueID = EncryptUtils.MD5Encrypt(SystemInfo.deviceUniqueIdentifier);
            uniqueID = LicenseKey.Encode(uniqueID, mask);
            result = maskIndex + "-";
            // A dash goes after every fourth character except the last, so "abcdefgh" becomes
            // "abcd-efgh"; the dash that follows the prefix was added above.
            for (int i = 0; i < uniqueID.Length; i++)
            {
                result += uniqueID[i];
                if ((i + 1) % 4 == 0 && i + 1 != uniqueID.Length)
                {
                    result += "-";
                }
            }
            return result;
        }

        public static void SetExpiringDays(int days)
        {
            // The limit 0 to 9999 keeps the day count within the four-character expiry field; an
            // out-of-range value is logged and the previous value stays in effect.
            if (days > 9999 || days < 0)
            {
                Debug.LogError("exceed limited days!");
                return;
            }
            expiringDays = days;
        }

        public static string GenerateActivationCode(string rc)
        {
            string mask = LicenseKey.GetMask(rc);
            // Removing four characters before stripping dashes leaves the prefix's dash behind,
            // but Replace then deletes it together with the group dashes.
            rc = rc.Remove(0, 4);
            rc = rc.Replace("-", String.Empty);
            // Decode undoes the request code's mask shift; GenerateActivationCode has no catch, so
            // a malformed request code raises its exception to the caller.
            rc = LicenseKey.Decode(rc, mask);
            string expiringCode = expiringDays.ToString();
            // The day count is padded like the mask index, for example 30 becomes two random
            // letters plus "30", so codes with the same expiry still differ.
            int tmp = 4 - expiringCode.Length;
            for (int i = 0; i < tmp; i++)
            {
                expiringCode = LicenseKey.GetRandomLetter() + expiringCode;
            }
            string originCode = rc;
            originCode += expiringCode;

            // The activation code gets its own mask, chosen independently of the one used in the
            // request code.
            int randMaskIndex = UnityEngine.Random.Range(0, maskList.Count);
            mask = maskList[randMaskIndex];

            string WL = LicenseKey.Encode(originCode, mask);

            string maskIndex = randMaskIndex.ToString();
            tmp = 4 - maskIndex.Length;
            for (int i = 0; i < tmp; i++)
            {
                maskIndex = LicenseKey.GetRandomLetter() + maskIndex;
            }
            maskIndex = LicenseKey.Encode(maskIndex, maskOfMK);

            string result = maskIndex + "-";
            for (int i = 0; i < WL.Length; i++)
            {
                result += WL[i];
                if ((i + 1) % 4 == 0 && i + 1 != WL.Length)
                {
                    result += "-";
                }
            }

            return result;
        }

        private static string GetMask(string license)
        {
            // The first four characters of either kind of code are the encoded mask index.
            string enMaskIndex = license.Substring(0, 4);
            string maskIndex = LicenseKey.Decode(enMaskIndex, maskOfMK);
            string randoms = string.Empty;
            // The padding letters are dropped and only the digits are kept, so a decoded "kq12"
            // selects maskList[12]; no digits, or an index beyond the list, throws.
            for (int i = 0; i < maskIndex.Length; i++)
            {
                char tmp = maskIndex[i];
                if (LicenseKey.alphabet.IndexOf(tmp) == -1)
                {
                    randoms += tmp.ToString();
                }
            }
            return maskList[int.Parse(randoms)];
        }

        public static int GetExpiringDays(string license)
        {
            try
            {
                string mask = string.Empty;
                mask = LicenseKey.GetMask(license);
                // Stripping the dashes before removing the prefix gives the same body as the
                // reverse order used in GenerateActivationCode.
                license = license.Replace("-", string.Empty);
                license = license.Remove(0, 4);
                string code = LicenseKey.Decode(license, mask);

                // Characters 32 to 35 hold the expiry field that follows the 32-character hash
                // part.
                string expiringCode = code.Substring(32, 4);
                string finalChars = string.Empty;
                for (int i = 0; i < expiringCode.Length; i++)
                {
                    char tmp = expiringCode[i];
                    if (LicenseKey.alphabet.IndexOf(tmp) == -1)
                    {
                        finalChars += tmp.ToString();
                    }
                }
                // Any failure in parsing or decoding, and a field made only of letters, yields 0
                // days.
                if (string.IsNullOrEmpty(finalChars))
                {
                    return 0;
                }
                else
                {
                    return int.Parse(finalChars);
                }
            }
            catch
            {
                return 0;
            }
        }

        public static bool CheckActivationCode(string lis)
        {
            try
            {
                Debug.Log("uniqueID = " + SystemInfo.deviceUniqueIdentifier);
                String licenseNoSpit = lis.Replace("-", String.Empty);
                licenseNoSpit = licenseNoSpit.Remove(0, 4);
                // A body that is not exactly 36 characters (32 of hash plus 4 of expiry) is
                // rejected before any decoding is tried.
                if (licenseNoSpit.Length != 36)
                {
                    return false;
                }
                else
                {
                    string mask = LicenseKey.GetMask(lis);
                    string decode1 = LicenseKey.Decode(licenseNoSpit, mask);
                    string md5 = EncryptUtils.MD5Encrypt(SystemInfo.deviceUniqueIdentifier).ToLower();
                    // Only the hash part is compared, case-insensitively, so the expiry field and
                    // its random padding do not affect the check.
                    string tmp = decode1.Substring(0, 32);
                    tmp = tmp.ToLower();
                    if (md5.Equals(tmp))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each letter moves forward by the mask digit at the same position, wrapping past 'z', and
        /// each digit moves forward modulo 10. For example 'y' with digit 3 gives 27 - 26 = 1,
        /// which is 'b', and '8' with digit 5 gives 3. One subtraction is enough because a shift is
        /// at most 9.
        /// </summary>
        private static string Encode(string operater, string mark)
        {
            string result = string.Empty;
            operater = operater.ToLower();
            for (int i = 0; i < operater.Length; i++)
            {
                char m = operater[i];
                // The mask is indexed by position, so a mask shorter than the input throws here.
                int ms = int.Parse(mark[i].ToString());
                int n = LicenseKey.alphabet.IndexOf(m);
                if (n != -1)
                {
                    n = n + ms;
                    if (n > 25)
                    {
                        n = n - 26;
                    }
                    result += LicenseKey.alphabet[n];
                }
                else
                {
                    // Any character that is neither a lowercase letter nor a digit makes this
                    // parse throw.
                    int n1 = int.Parse(m.ToString());
                    int result1 = n1 + ms;
                    if (result1 > 9)
                    {
                        result1 -= 10;
                    }
                    result += result1;
                }
            }
            return result;
        }

        /// <summary>
        /// This is the exact inverse of Encode for the same mask: letter 'b' with digit 3 gives 1 -
        /// 3 + 26 = 24, which is 'y', and digit 3 with 5 gives 8. Input is lowercased first, so
        /// codes typed in upper case still decode.
        /// </summary>
        private static string Decode(string operater, string mark)
        {
            string result = string.Empty;

            operater = operater.ToLower();

            for (int i = 0; i < operater.Length; i++)
            {

                char m = operater[i];
                int ms = int.Parse(mark[i].ToString());
                int n = LicenseKey.alphabet.IndexOf(m);
                if (n != -1)
                {
                    n = n - ms;
                    if (n < 0)
                    {
                        n = n + 26;
                    }
                    result += LicenseKey.alphabet[n];
                }
                else
                {
                    int n1 = int.Parse(m.ToString());
                    int result1 = n1 - ms;
                    if (result1 < 0)
                    {
                        result1 += 10;
                    }
                    result += result1;
                }
            }
            return result;
        }



        /// <summary>
        /// Reflects a character where the mask holds anything other than '0': letters map to the
        /// mirror letter, so 'c' becomes 'x', and digits map to 9 minus the digit, so '2' becomes
        /// '7'. Positions marked '0' are copied unchanged, and positions beyond the mask's length
        /// are always reflected.
        /// </summary>
        private static string AndOperate(string operater, string mark)
        {
            string result = string.Empty;

            operater = operater.ToLower();

            string real_mask = mark;
            for (int i = 0; i < operater.Length; i++)
            {

                char m = operater[i];
                bool flag = true;
                if (i < real_mask.Length && real_mask[i] == '0')
                {
                    flag = false;
                }
                if (flag)
                {
                    int n = LicenseKey.alphabet.IndexOf(m);
                    if (n != -1)
                    {
                        result += LicenseKey.alphabet[25 - n];
                    }
                    else
                    {
                        int n1 = int.Parse(m.ToString());
                        int result1 = 9 - n1;
                        result += result1;
                    }
                }
                else
                {
                    result += operater[i];
                }
            }
            return result;
        }
    }

}
