/*
 * Builds a machine fingerprint by reading properties of WMI classes, joining them with separators
 * from bb.Messages, hashing the result with MD5 and formatting it as grouped uppercase hex. The
 * value is computed on first use and cached in static fields for the rest of the process. The
 * components depend on one another: GetSecondComponent may clear a shared flag that decides
 * whether GetThirdComponent contributes anything, so their order of evaluation matters.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using ZenlaTia;

namespace Security
{
    public class HardwareIdentifier
    {
        /// <summary>
        /// Cleared by GetSecondComponent and never set back, so once false it stays false for every
        /// later call.
        /// </summary>
        private static bool includeThirdComponent = true;
        private static string cachedIdentifier = String.Empty;
        private static string cachedAlternateIdentifier = String.Empty;
        public static string GetIdentifier(int productCode)
        {
            // Product code 9 has its own cache, but the string it hashes is built the same way as
            // for any other code.
            if (productCode == 9)
            {
                if (string.IsNullOrEmpty(cachedAlternateIdentifier))
                {
                    // Concatenation runs left to right, so GetSecondComponent runs, and may clear
                    // the flag, before GetThirdComponent reads it.
                    cachedAlternateIdentifier = Hash(bb.Messages.aP() + GetFirstComponent() + bb.Messages.ap() + GetSecondComponent() + bb.Messages.aQ() + GetThirdComponent());
                }
                return cachedAlternateIdentifier;
            }
            else
            {
                if (string.IsNullOrEmpty(cachedIdentifier))
                {
                    cachedIdentifier = Hash(bb.Messages.aP() + GetFirstComponent() + bb.Messages.ap() + GetSecondComponent() + bb.Messages.aQ() + GetThirdComponent());
                }
                return cachedIdentifier;
            }
        }
        private static string Hash(string text)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // ASCII encoding turns every non-ASCII character into '?' before hashing.
            byte[] bytes = new System.Text.ASCIIEncoding().GetBytes(text);
            return ToHex(md5.ComputeHash(bytes));
        }
        /// <summary>
        /// Writes each byte as two uppercase hex digits, high nibble first; for example, 0xAB gives
        /// h = 10, which becomes 'A', and i = 11, which becomes 'B'.
        /// </summary>
        private static string ToHex(byte[] data)
        {
            string hex = String.Empty;
            for (int f = 0; f < data.Length; f++)
            {
                byte b = (byte)data[f];
                int i = b & 0x0F, h = (b >> 4) & 0x0F;
                if (h > 9)
                {
                    hex += ((char)(h - 10 + 65)).ToString();
                }
                else
                {
                    hex += h.ToString();
                }
                if (i > 9)
                {
                    hex += ((char)(i - 10 + 65)).ToString();
                }
                else
                {
                    hex += i.ToString();
                }
                // A separator follows every second byte except the last, so a 16-byte MD5 digest
                // becomes 8 groups of four hex digits with 7 separators.
                if ((f + 1 != data.Length) && (((f + 1) % 2) == 0))
                {
                    hex += bb.Messages.aq();
                }
            }
            return hex;
        }
        private static string QueryWmi(string className, string propertyName)
        {
            string value = bb.Messages.z();
            ManagementClass managementClass = new ManagementClass(className);
            foreach (ManagementObject instance in managementClass.GetInstances())
            {
                if (value == bb.Messages.z())
                {
                    try
                    {
                        // A missing or null property throws here, the exception is caught, and the
                        // next instance is tried; the first value that converts wins, and the z()
                        // marker is returned if none does.
                        value = instance[propertyName].ToString();
                        break;
                    }
                    catch { }
                }
            }
            return value;
        }
        private static string GetFirstComponent()
        {
            // Tries properties of the same class in turn and keeps the first that yields something
            // other than the z() marker.
            string s = QueryWmi(bb.Messages.ar(), bb.Messages.aS());
            if (s == bb.Messages.z())
            {
                s = QueryWmi(bb.Messages.ar(), bb.Messages.@as());
                if (s == bb.Messages.z())
                {
                    s = QueryWmi(bb.Messages.ar(), bb.Messages.aT());
                    if (s == bb.Messages.z())
                    {
                        s = QueryWmi(bb.Messages.ar(), bb.Messages.at());
                    }
                    // This value is appended only when both the first and the second properties
                    // came back as the marker.
                    s += QueryWmi(bb.Messages.ar(), bb.Messages.aU());
                }
            }
            return s;
        }
        private static string GetThirdComponent()
        {
            if (includeThirdComponent)
            {
                string ss = QueryWmi(bb.Messages.av(), bb.Messages.aW());
                return ss + QueryWmi(bb.Messages.av(), bb.Messages.aV());
            }
            else
            {
                return bb.Messages.z();
            }
        }
        private static string GetSecondComponent()
        {
            string ses = QueryWmi(bb.Messages.aw(), bb.Messages.aV()).ToString();
            // If the value lacks the aX() marker, the third component is switched off and two
            // other properties are returned instead; otherwise only the marker is returned and the
            // third component supplies the data.
            if (ses.IndexOf(bb.Messages.aX()) == -1)
            {
                includeThirdComponent = false;
                string ss = QueryWmi(bb.Messages.aw(), bb.Messages.at());
                return ss + QueryWmi(bb.Messages.aw(), bb.Messages.aV());
            }
            else
            {
                return bb.Messages.z();
            }
        }
    }
}
