using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;

namespace TheVaultLib
{
    /// <summary>
    /// Reads the ids a profile is bound to: the network card, the drive's volume and the
    /// processor. WMI answers on Windows; elsewhere (Mono on Linux) it throws
    /// NotImplementedException and the system's own sources answer instead.
    /// </summary>
    public class GetInfo
    {
        public string GetMACAddress()
        {
            // The first card with an address that is not the loopback one.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(a => a != "" && a.Trim('0') != "")
                .OrderBy(a => a)
                .FirstOrDefault() ?? "";
        }

        public string GetVolumeSerial(string drive)
        {
            try
            {
                using (ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + drive + ":\""))
                {
                    disk.Get();
                    return disk["VolumeSerialNumber"].ToString();
                }
            }
            catch (Exception)
            {
                return File.ReadAllText("/etc/machine-id").Trim();
            }
        }

        public string GetCPUId()
        {
            try
            {
                using (ManagementClass mc = new ManagementClass("win32_processor"))
                {
                    foreach (ManagementObject mo in mc.GetInstances())
                        return mo.Properties["processorID"].Value.ToString();
                }
            }
            catch (Exception)
            {
            }
            // The processor as /proc/cpuinfo describes its first core: vendor, family, model, stepping and name.
            string[] keys = { "vendor_id", "cpu family", "model", "stepping", "model name" };
            return string.Join(";", File.ReadAllLines("/proc/cpuinfo")
                .TakeWhile(l => l.Trim() != "")
                .Where(l => keys.Contains(l.Split(':')[0].Trim()))
                .Select(l => l.Split(new[] { ':' }, 2)[1].Trim()));
        }
    }
}
