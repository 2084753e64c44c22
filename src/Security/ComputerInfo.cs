/*
 * Reads machine facts through WMI: processor and disk serials, the MAC and IP address of the first
 * IP-enabled adapter, and computer-system fields. The computer name comes from the environment
 * instead. Each WMI method queries one class and takes the first or the last instance, depending
 * on whether its loop breaks. Any exception becomes a fixed fallback value instead of propagating.
 */
using System;
using System.Text;
using System.Management;
using System.Security.Cryptography;

namespace altaTec.Security
{
    public class ComputerInfo
    {
        /// <summary>
        /// The result feeds Common.Check, so when the WMI query fails that check hashes the fixed
        /// fallback string below.
        /// </summary>
        public static string GetCpuID()
        {
           try
            {
               string cpuInfo = "";
               ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = mc.GetInstances();
                // Only the first processor is read; if there are no instances, the empty string is
                // returned.
                foreach (ManagementObject mo in moc)
                {
                    cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
                    break;
                }
                moc = null;
                mc = null;
                return cpuInfo;
            }
            catch
            {
                 return "NONE123456";
            }
            finally
            {             
            }
        }

        /// <summary>
        /// With two processors the ids are joined as "A;B;", then trimmed and split back into two
        /// entries. If no processor is found, the empty string splits into one empty entry, not an
        /// empty array. An empty array comes only from an exception.
        /// </summary>
        public static string[] GetAllCpuID()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // A null ProcessorId appends nothing, which leaves an empty entry in the
                    // result.
                    sb.Append(mo.Properties["ProcessorId"].Value).Append(";");
                }
                moc = null;
                mc = null;
                return sb.ToString().TrimEnd(';').Split(';');
            }
            catch
            {
                return new string[0];
            }
            finally
            {
            }
        }

        public static string GetMacAddress()
        {
             try
            {
                string macAddress="";
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // Adapters without IP enabled are skipped, and the first enabled one wins.
                    if ((bool)mo["IPEnabled"] == true)
                    {
                        macAddress = mo["MacAddress"].ToString();
                        break;
                    }
                }
                moc = null;
                mc = null;
                return macAddress;
            }
            catch
            {
                return "unknow";
            }
            finally
            {
            }
        }

        public static string GetIPAddress()
        {
            try
            {
                string ipAddress="";
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    if ((bool)mo["IPEnabled"] == true)
                    {
                        Array ar;
                        // IpAddress holds an array per adapter; only its first element is
                        // returned.
                        ar = (Array)(mo.Properties["IpAddress"].Value);
                        ipAddress = ar.GetValue(0).ToString();
                        break;
                    }
                }
                moc = null;
                mc = null;
                return ipAddress;
            }
            catch
            {
                return "unknow";
            }
            finally
            {
            }
        }

        public static string GetDiskID()
        {
            try
            {
                string diskInfo = "";
                ManagementClass mc = new ManagementClass("Win32_DiskDrive");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // A null SerialNumber is returned as null, not as the fallback text.
                    diskInfo = (string)mo.Properties["SerialNumber"].Value;
                    break;
                }
                moc = null;
                mc = null;
                return diskInfo;
            }
            catch
            {
                return "unknow";
            }
            finally
            {
            }
        }

        public static string []  GetAllDiskID()
        {
              try
            {
                string diskInfo = "";
                ManagementClass mc = new ManagementClass("Win32_DiskDrive");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // A null serial concatenates as nothing, which leaves an empty entry between
                    // separators.
                    diskInfo += (string)mo.Properties["SerialNumber"].Value+";";
                }
                moc = null;
                mc = null;
                return diskInfo.TrimEnd(';').Split(';');
            }
            catch
            {
                return new string[0];
            }
        }

        public static string GetUserName()
        {
            try
            {
                string userName="";
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection moc = mc.GetInstances();
                // There is no break here, so with several instances the last one's value is kept.
                // A null UserName makes ToString throw, and the method then returns the fallback.
                foreach (ManagementObject mo in moc)
                {
                    userName = mo["UserName"].ToString();
                }
                moc = null;
                mc = null;
                return userName;
            }
            catch
            {
                return "unknow";
            }
            finally
            {
            }
        }

        public static string GetSystemType()
        {
            try
            {
                string systemType="";
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    systemType = mo["SystemType"].ToString();
                }
                moc = null;
                mc = null;
                return systemType;
            }
            catch
            {
                return "unknow";
            }
            finally
            {
            }
        }

        public static string GetTotalPhysicalMemory()
        {
            try
            {
                string physicalMemory="";
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    // The value is the byte count reported by WMI, returned as text.
                    physicalMemory = mo["TotalPhysicalMemory"].ToString();
                }
                moc = null;
                mc = null;
                return physicalMemory;
            }
            catch
            {
                return "unknow";
            }
            finally
            {
            }
        }

        public static string GetComputerName()
        {
            try
            {
                // Returns null when the variable is not set.
                return System.Environment.GetEnvironmentVariable("ComputerName");
            }
            catch
            {
                return "unknow";
            }
            finally
            {
            }
        }

    }
}
