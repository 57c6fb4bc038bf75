/*
 * Offers HTTP GET helpers that report a network adapter address and a fixed version string. Both
 * address actions list every adapter, keep those whose physical address has 12 hex characters,
 * format each as six dash-separated pairs, and return the one that sorts highest. Any exception,
 * including an empty list, is turned into the string "unknown".
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Web.Http;

namespace LocalService.Service.Controllers
{
    /// <summary>
    /// 通用接口
    /// </summary>
    public class UtilController : ApiController
    {
        /// <summary>
        /// Returns one formatted adapter address chosen by descending string order, or "unknown"
        /// when none can be obtained.
        /// </summary>
        [HttpGet]
        public string GetMacInfo()
        {
            //网卡信息
            try
            {
                string macAddress = "";
                List<string> macs = new List<string>();
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in adapters)
                {
                    string tempMac = adapter.GetPhysicalAddress().ToString();//取得mac地址
                    // Only addresses of exactly 12 characters are kept, which drops adapters with
                    // an empty or longer physical address. For example, "001A2B3C4D5E" becomes
                    // "00-1A-2B-3C-4D-5E".
                    if (tempMac.Length == 12)
                    {
                        string mac1, mac2, mac3, mac4, mac5, mac6;

                        mac1 = tempMac.Substring(0, 2);
                        mac2 = tempMac.Substring(2, 2);
                        mac3 = tempMac.Substring(4, 2);
                        mac4 = tempMac.Substring(6, 2);
                        mac5 = tempMac.Substring(8, 2);
                        mac6 = tempMac.Substring(10, 2);
                        macs.Add(mac1 + "-" + mac2 + "-" + mac3 + "-" + mac4 + "-" + mac5 + "-" + mac6);
                    }
                }

                // The descending sort puts the highest string first, so between
                // "00-1A-2B-3C-4D-5E" and "9C-11-22-33-44-55" the second is returned. If no
                // adapter qualified, First throws and the catch below returns "unknown".
                if (macs != null)
                {
                    //排序并获取第一个
                    macAddress = macs.OrderByDescending(a => a).First();
                }

                return macAddress;
            }
            catch
            {
                // Every failure collapses to this fixed text, so callers cannot tell an empty
                // adapter list from an enumeration error.
                return "unknown";
            }
        }

        /// <summary>
        /// 获取MAC地址，网卡设备的ID
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string GetMacAddress()
        {
            //网卡信息
            try
            {
                // Uses the same filtering, formatting, sorting and fallback steps as GetMacInfo.
                string macAddress = "";
                List<string> macs = new List<string>();
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in adapters)
                {
                    string tempMac = adapter.GetPhysicalAddress().ToString();//取得mac地址
                    if (tempMac.Length == 12)
                    {
                        string mac1, mac2, mac3, mac4, mac5, mac6;

                        mac1 = tempMac.Substring(0, 2);
                        mac2 = tempMac.Substring(2, 2);
                        mac3 = tempMac.Substring(4, 2);
                        mac4 = tempMac.Substring(6, 2);
                        mac5 = tempMac.Substring(8, 2);
                        mac6 = tempMac.Substring(10, 2);
                        macs.Add(mac1 + "-" + mac2 + "-" + mac3 + "-" + mac4 + "-" + mac5 + "-" + mac6);
                    }
                }

                if (macs != null)
                {
                    //排序并获取第一个
                    macAddress = macs.OrderByDescending(a => a).First();
                }

                return macAddress;
            }
            catch
            {
                return "unknown";
            }
        }
        /// <summary>
        /// Returns a constant version string and does not read it from the assembly.
        /// </summary>
        [HttpGet]
        public string GetVersion()
        {
            return "1.0.0.2";
        }
    }
}
