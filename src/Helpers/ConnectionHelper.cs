/*
 * Checks whether the network is reachable by sending a GET to a fixed HTTPS address. Any response
 * counts as online, whatever its status code, and any exception counts as offline.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace LostAlphaConfigurator.Helpers
{
    public class ConnectionHelper
    {
        public static bool CheckInternet()
        {
            // Blocks the calling thread until the async check finishes.
            return CheckInternetAsync().GetAwaiter().GetResult();
        }

        public static async Task<bool> CheckInternetAsync()
        {
            try
            {
                using (var l_client = new HttpClient())
                {
                    using (await l_client.GetAsync("https://www.pcloud.com").ConfigureAwait(false))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
