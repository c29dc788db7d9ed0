/*
 * Reads the machine's internet connectivity through COM. Constructing NetworkListManagerClass
 * creates the Network List Manager object and casts it to the interface declared below.
 * GetConnectivity forwards to that object and returns its flag set.
 */
using System;
using System.Runtime.InteropServices;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// NLM_CONNECTIVITY flags of the Network List Manager.
    /// </summary>
    [Flags]
    public enum ConnectivityStates
    {
        /// <summary>
        /// The values can combine; 0x440, for example, means both IPv4 and IPv6 internet, so test
        /// each with a mask.
        /// </summary>
        NLM_CONNECTIVITY_IPV4_INTERNET = 0x40,
        NLM_CONNECTIVITY_IPV6_INTERNET = 0x400,
    }

    /// <summary>
    /// The Network List Manager COM object (netlistmgr.h).
    /// </summary>
    public class NetworkListManagerClass
    {
        /// <summary>
        /// Created when the class is constructed, so a failure to create the COM object throws from
        /// the constructor.
        /// </summary>
        private readonly INetworkListManager manager = (INetworkListManager)new NetworkListManagerCoClass();

        public ConnectivityStates GetConnectivity()
        {
            return manager.GetConnectivity();
        }

        [ComImport, Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")]
        private class NetworkListManagerCoClass { }

        /// <summary>
        /// The members before GetConnectivity only hold their vtable slots.
        /// </summary>
        [ComImport, Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
        private interface INetworkListManager
        {
            /// <summary>
            /// The declaration order must match the native vtable; reordering or removing these
            /// puts GetConnectivity on the wrong slot.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)] object GetNetworks(int flags);
            [return: MarshalAs(UnmanagedType.Interface)] object GetNetwork(Guid networkId);
            [return: MarshalAs(UnmanagedType.Interface)] object GetNetworkConnections();
            [return: MarshalAs(UnmanagedType.Interface)] object GetNetworkConnection(Guid connectionId);
            bool IsConnectedToInternet { [return: MarshalAs(UnmanagedType.VariantBool)] get; }
            bool IsConnected { [return: MarshalAs(UnmanagedType.VariantBool)] get; }
            /// <summary>
            /// The result can include bits that ConnectivityStates does not name.
            /// </summary>
            ConnectivityStates GetConnectivity();
        }
    }
}
