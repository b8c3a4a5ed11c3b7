// Stand-in for Xamarin.Essentials Connectivity: the machine's network state, switchable by the phone stand-in.
using System;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static bool on = true;

        /// <summary>
        /// This stub reports only Internet or None, whereas Xamarin.Essentials can also report
        /// Local, ConstrainedInternet or Unknown.
        /// </summary>
        public static NetworkAccess NetworkAccess =>
            on && NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static void SetNetwork(bool value)
        {
            on = value;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess));
        }
    }
}
