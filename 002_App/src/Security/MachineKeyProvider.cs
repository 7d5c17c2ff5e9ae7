/*
 * Derives a machine fingerprint. Hardware properties read through WMI are joined with separator
 * strings and hashed with MD5 into grouped uppercase hex. GetKey caches the result in one of two
 * static slots, and every WMI class and property name comes from StringTable.kd. The
 * network-configuration reading can switch off the adapter reading through the shared
 * includeAdapter flag, so the call order inside GetKey shapes the key.
 */
using System;
using System.Text;
using System.Management;

namespace Security
{
    public class MachineKeyProvider
    {
        public MachineKeyProvider() 
        {
        }

        /// <summary>
        /// Shared by the whole process. Only GetNetworkConfigId changes it, and only to false, so
        /// once it is cleared every later key leaves out the adapter readings.
        /// </summary>
        private static bool includeAdapter = true;
        /// <summary>
        /// Cache for every keyType other than 9. Empty means not yet computed, and a computed key
        /// is never empty.
        /// </summary>
        private static string normalKey = string.Empty;

        private static string extendedKey = string.Empty;

        /// <summary>
        /// 获取Hash值
        /// </summary>
        /// <param name="keyType">Hash值类型，9 与其他值分别缓存</param>
        /// <returns>Hash值</returns>
        public static string GetKey(int keyType)
        {
            // Both branches hash the same text, so keyType only chooses the cache slot. Each slot
            // does its own WMI readings the first time it is used.
            if (keyType == 9)
            {
                if (string.IsNullOrEmpty(extendedKey))
                { 
                    // Operands of + are evaluated left to right, so GetNetworkConfigId runs before
                    // GetAdapterId and may already have cleared includeAdapter when the adapter
                    // part is read.
                    extendedKey = ComputeHash(StringTable.kd(-1942466597) + GetProcessorId() + StringTable.kd(-1942466603) + GetNetworkConfigId() + StringTable.kd(-1942467035) + GetAdapterId());
                }
                return extendedKey;
            }
            else
            {
                if(string.IsNullOrEmpty(normalKey))
                {
                     normalKey = ComputeHash(StringTable.kd(-1942466597) + GetProcessorId() + StringTable.kd(-1942466603) + GetNetworkConfigId() + StringTable.kd(-1942467035) + GetAdapterId());
                }
                return normalKey;
            }
        }

        /// <summary>
        /// 对字符串进行MD5
        /// </summary>
        /// <param name="text">text</param>
        /// <returns>MD5得Hash值</returns>
        private static string ComputeHash(string text)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // ASCIIEncoding turns each non-ASCII character into '?', so readings that differ only
            // in such characters hash alike.
            byte[] bytes = new System.Text.ASCIIEncoding().GetBytes(text);
            return ToHexString(md5.ComputeHash(bytes));
        }

        /// <summary>
        /// 对数组进行转换
        /// </summary>
        /// <param name="data">data</param>
        /// <returns></returns>
        private static string ToHexString(byte[] data)
        {
            string hex = string.Empty;
            for (int i = 0; i < data.Length; i++)
            {
                byte s = data[i];

                int s1 = s & 15;

                int s2 = (s >> 4) & 15;

                // For the byte 0xAB (171), the high nibble s2 = 10 is written first as (char)(0 +
                // 65) = 'A', then s1 = 11 as 'B'. Nibbles 0 to 9 stay decimal digits, so the
                // output is uppercase hex.
                if (s2 > 9)
                    hex += ((char)((s2 - 10) + 65)).ToString();
                else
                    hex += s2.ToString();
                if (s1 > 9)
                    hex += ((char)((s1 - 10) + 65)).ToString();
                else
                    hex += s1.ToString();
                // A separator goes after every second byte but not after the last, so a 16-byte
                // MD5 gives eight groups of four digits joined by seven separators.
                if (i + 1 != data.Length && (i + 1) % 2 == 0) hex += StringTable.kd(-1942467019);
            }
            return hex;
        }
        /// <summary>
        /// 根据2个属性、从类获取属性值
        /// </summary>
        /// <param name="className">获取属性值的类</param>
        /// <param name="propertyName">里面的属性名称</param>
        /// <param name="conditionName">判断的属性名称</param>
        /// <returns>返回的属性值</returns>
        private static string GetWmiValue(string className, string propertyName, string conditionName) 
        {
            string value = string.Empty;

            ManagementClass managementClass = new ManagementClass(className);
            foreach (ManagementObject instance in managementClass.GetInstances())
            {
                // Compares the condition property's text with a fixed string. Only the read of
                // propertyName is inside the try, so a matching instance whose value throws (for
                // example when it is null) is skipped and the search goes on.
                if (instance[conditionName].ToString() == StringTable.kd(-1942467059) && value == string.Empty)
                {
                    try
                    {
                        value = instance[propertyName].ToString();
                        // The first successful read ends the search even when its text is empty.
                        break;
                    }
                    catch
                    {
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// 根据1个属性、从类获取属性值
        /// </summary>
        /// <param name="className">获取属性值的类</param>
        /// <param name="propertyName">属性名称</param>
        /// <returns>返回的属性值</returns>
        private static string GetWmiValue(string className, string propertyName) 
        {
            string value = string.Empty;
            ManagementClass managementClass = new ManagementClass(className);
            foreach (ManagementObject instance in managementClass.GetInstances())
            {
                // Takes the first instance whose property reads without throwing. Empty is
                // returned when there are no instances or every read fails.
                if (value == string.Empty)
                {
                    try
                    {
                        value = instance[propertyName].ToString();
                        break;
                    }
                    catch
                    {
                    }
                }
            }
            return value;
        }

        private static string GetProcessorId()
        {
            // Fallback chain. A non-empty first or second reading is returned alone. Only when
            // both are empty is the third reading (or the fourth, if the third is empty) used,
            // with a fifth reading appended.
            string processorId = GetWmiValue(StringTable.kd(-1942467046), StringTable.kd(-1942466964));
            if (processorId == string.Empty)
            {
                processorId = GetWmiValue(StringTable.kd(-1942467046), StringTable.kd(-1942466947));
                if (processorId == string.Empty)
                {
                    processorId = GetWmiValue(StringTable.kd(-1942467046), StringTable.kd(-1942467005));
                    if (processorId == string.Empty)
                        processorId = GetWmiValue(StringTable.kd(-1942467046), StringTable.kd(-1942466984));
                    processorId += GetWmiValue(StringTable.kd(-1942467046), StringTable.kd(-1942466899));
                }
            }
            return processorId;
        }

        private static string GetBoardId()
        {
            return GetWmiValue(StringTable.kd(-1942466895), StringTable.kd(-1942466984)) + GetWmiValue(StringTable.kd(-1942466895), StringTable.kd(-1942466944));
        }

        private static string GetAdapterId()
        {
            if (includeAdapter)
            {
                return GetWmiValue(StringTable.kd(-1942466923), StringTable.kd(-1942466817)) + GetWmiValue(StringTable.kd(-1942466923), StringTable.kd(-1942466944));
            }
            else
            {
                return string.Empty;
            }
        }
        
        private static string GetNetworkConfigId()
        {
            // When the first reading does not contain the marker string, this part contributes two
            // readings and clears includeAdapter. When it does contain it, this part is empty and
            // the adapter part stays in the key.
            if (GetWmiValue(StringTable.kd(-1942466869), StringTable.kd(-1942466944)).ToString().IndexOf(StringTable.kd(-1942466851))==-1)
            {
                includeAdapter = false;
                return GetWmiValue(StringTable.kd(-1942466869), StringTable.kd(-1942466984)) + GetWmiValue(StringTable.kd(-1942466869), StringTable.kd(-1942466944));
            }
            else 
            {
                return string.Empty;
            }
        } 

        private static string GetBiosId() 
        {
            return GetWmiValue(StringTable.kd(-1942466859), StringTable.kd(-1942467279))+GetWmiValue(StringTable.kd(-1942466859), StringTable.kd(-1942467005));
        }

        private static string GetDiskId() 
        {
            return GetWmiValue(StringTable.kd(-1942467323), StringTable.kd(-1942467203));
        }
    }
}
