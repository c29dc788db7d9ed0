using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using WpsGoWifi.Server;
using WpsGoWifi.Viatalk;
using static System.Net.Mime.MediaTypeNames;

namespace WpsGoWifi.Tools
{
    internal static class Uid
    {
        public static string GenerateUid()
        {
            //從網路卡取得IP
            var ipList = GetAllLocalIPv4();
            // With no usable IPv4 address the prefix is empty, so the result looks like ":004217".
            string uid = ipList.FirstOrDefault() ?? string.Empty;

            //產生亂數
            Random rd = new Random();                //實體化亂數物件
            // Next's upper bound is exclusive, so the number is 0 to 999998, and "000000" pads it
            // to six digits: 42 becomes "000042".
            string rdstr = rd.Next(0, 999999).ToString("000000");//產生6位整數亂數轉成字串

            uid = uid + ":" + rdstr;

            return uid;
        }

        /// <summary>
        /// 取得所有有效的本地IPv4地址存儲在列表中
        /// </summary>
        /// <returns>
        /// 列表中的IPv4
        /// </returns>
        public static List<string> GetAllLocalIPv4()
        {
            List<string> addressList = new List<string>();
            NetworkInterface[] nets = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface net in nets)
            {
                if ((net.NetworkInterfaceType == NetworkInterfaceType.Loopback) ||
                    (net.NetworkInterfaceType == NetworkInterfaceType.Unknown))
                {
                    continue;
                }

                // Only interfaces that are Up are read, so disconnected adapters add nothing.
                if (net.OperationalStatus == OperationalStatus.Up)
                {
                    // Retrieves the properties of the network interface.
                    IPInterfaceProperties properties = net.GetIPProperties();

                    foreach (UnicastIPAddressInformation unicast in properties.UnicastAddresses)
                    {
                        // InterNetwork keeps IPv4 only, and IPv6 unicast addresses on the same
                        // interface are dropped.
                        if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            Console.WriteLine(String.Format("Find interface={0} tpye={1} IP={2}",
                                                       net.Name, net.NetworkInterfaceType, unicast.Address.ToString()));

                            // One interface can add several addresses. An empty list means no
                            // active non-loopback IPv4 address was found.
                            addressList.Add(unicast.Address.ToString());
                        }
                    }
                }
            }

            return addressList;
        }

    }
}
