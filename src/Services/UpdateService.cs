/*
 * Fetches the update manifest. It resolves a link for /Update.ini through PCloud, downloads the
 * text into a temp file, parses it with IniReader and maps the Update section into an UpdateInfo.
 * Failures on that path are logged as warnings and returned as null instead of an exception.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using LostAlphaConfigurator.Cloud;
using LostAlphaConfigurator.Infrastructures;
using LostAlphaConfigurator.Models;
using LostAlphaConfigurator.Readers;

namespace LostAlphaConfigurator.Services
{
    public class UpdateService
    {
        private const string Section = "Update";

        /// <summary>
        /// Reads Update.ini from the default pCloud folder
        /// </summary>
        /// <returns>The versions and hashes offered, null when they cannot be read</returns>
        public async Task<UpdateInfo> CheckUpdateAsync()
        {
            // GetTempFileName creates an empty file on disk; the finally block deletes it whether
            // the read succeeds or throws.
            var l_tempFile = Path.GetTempFileName();

            try
            {
                using (var l_client = new HttpClient())
                {
                    var l_link = await PCloud.GetFileLinkAsync("/Update.ini").ConfigureAwait(false);
                    // Only the first host of the link is used; the text goes to disk because
                    // IniReader is constructed from a file path.
                    File.WriteAllText(l_tempFile, await l_client.GetStringAsync($"https://{l_link.Hosts[0]}{l_link.Path}").ConfigureAwait(false));
                }

                var l_reader = new IniReader(l_tempFile);
                await l_reader.ReadAsync().ConfigureAwait(false);

                // A missing key or a malformed version string makes Version.Parse throw, which
                // lands in the catch and returns null.
                return new UpdateInfo
                {
                    ConfiguratorVersion = Version.Parse(l_reader.GetValue(Section, "ConfiguratorVersion")),
                    ConfiguratorHash = l_reader.GetValue(Section, "ConfiguratorHash"),
                    GameVersion = Version.Parse(l_reader.GetValue(Section, "GameVersion")),
                    GameHash = l_reader.GetValue(Section, "GameHash"),
                    GameConfigVersion = Version.Parse(l_reader.GetValue(Section, "GameConfigVersion")),
                    GraphicsConfigVersion = Version.Parse(l_reader.GetValue(Section, "GraphicsConfigVersion"))
                };
            }
            catch (Exception l_exception)
            {
                IoC.LogFactory.Log($"Cannot read update info: {l_exception.Message}", LogLevel.Warning, nameof(CheckUpdateAsync));
                return null;
            }
            finally
            {
                File.Delete(l_tempFile);
            }
        }
    }
}
