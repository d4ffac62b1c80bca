/*
 * Gives each test a fresh game folder under the temp directory, with a user.ltx of the given
 * lines, and points PathHelper at it. Dispose deletes the folder. InCulture runs an action under a
 * default thread culture and then resets it. WaitUntil polls a condition. Test parallelization is
 * off because the game path set through PathHelper and the default culture are process-wide.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using LostAlphaConfigurator.Helpers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LostAlphaConfigurator.Tests
{
    /// <summary>
    /// A game folder of the test's own in the temp directory, with its appdata/user.ltx
    /// </summary>
    internal sealed class TestGame : IDisposable
    {
        public TestGame(params string[] p_userLtx)
        {
            // "N" gives 32 hex digits without hyphens, so every folder is new.
            Root = Path.Combine(Path.GetTempPath(), "la-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            PathHelper.SetGamePath(Root);
            // Written after SetGamePath so UserFile resolves inside the new root; with no lines it
            // is an empty file.
            File.WriteAllLines(PathHelper.UserFile, p_userLtx);
        }

        public string Root { get; }

        public string Write(string p_name, string p_text)
        {
            var l_path = Path.Combine(Root, p_name);
            File.WriteAllText(l_path, p_text);
            return l_path;
        }

        public static void InCulture(string p_culture, Action p_action)
        {
            // Sets the default rather than CurrentCulture, so threads with no culture of their
            // own, thread-pool ones included, use it.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(p_culture);
            try
            {
                p_action();
            }
            finally
            {
                // null puts back the system culture even when the action throws.
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        public static async Task WaitUntil(Func<bool> p_condition)
        {
            var l_watch = Stopwatch.StartNew();
            while (!p_condition())
            {
                // Checked before each 20 ms wait, so a stuck condition fails once 10 seconds have
                // passed.
                Assert.True(l_watch.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                await Task.Delay(20);
            }
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
