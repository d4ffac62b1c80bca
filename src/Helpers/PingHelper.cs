/*
 * Measures round-trip time in milliseconds to a URL's host by resolving it through DNS and pinging
 * the first address returned. A null reply becomes long.MaxValue, and errors from DNS resolution
 * or an empty address list propagate to the caller.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace LostAlphaConfigurator.Helpers
{
    public static class PingHelper
    {
        public static async Task<long> GetPingAsync(string p_url)
        {
            var l_uri = new Uri(p_url);
            var l_addresses = await Dns.GetHostAddressesAsync(l_uri.Host).ConfigureAwait(false);

            using (var l_sender = new Ping())
            {
                var l_reply = await l_sender.SendPingAsync(l_addresses.First()).ConfigureAwait(false);
                return l_reply?.RoundtripTime ?? long.MaxValue;
            }
        }
    }
}
