/*
 * Tests the shared IoC.UserLtxService on the temp user.ltx. Lookup is by first word: a repeated
 * key like "bind" gives the rest of its first line, and a missing key gives null. SetValue
 * replaces an existing line in place and appends a new key at the end. SaveAsync keeps the
 * previous file as UserFileBak. The service reads the file again when its write time moves on.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Services;
using Xunit;

namespace LostAlphaConfigurator.Tests
{
    public class UserLtxServiceTests
    {
        private static readonly string[] Original =
        {
            "unbindall",
            "bind forward kW",
            "bind back kS",
            "mouse_sens 0.12",
            "r2_sun on"
        };

        [Fact]
        public async Task SetValues_AndRepeatedBindLines_SurviveTheSave_AndTheOldFileIsBackedUp()
        {
            using (new TestGame(Original))
            {
                Assert.Equal("0.12", IoC.UserLtxService.GetValue("mouse_sens"));
                // Of the two bind lines, the first one wins.
                Assert.Equal("forward kW", IoC.UserLtxService.GetValue("bind"));
                // Contain finds a line that has a key and no value.
                Assert.True(IoC.UserLtxService.Contain("unbindall"));
                Assert.Null(IoC.UserLtxService.GetValue("vid_mode"));

                IoC.UserLtxService.SetValue("r2_sun", "off");
                IoC.UserLtxService.SetValue("_preset", "Low");
                await IoC.UserLtxService.SaveAsync();

                Assert.Equal(new[] { "unbindall", "bind forward kW", "bind back kS", "mouse_sens 0.12", "r2_sun off", "_preset Low" },
                    File.ReadAllLines(PathHelper.UserFile));
                Assert.Equal(Original, File.ReadAllLines(PathHelper.UserFileBak));
            }
        }

        [Fact]
        public void ReadsTheFileAgain_WhenTheGameChangesIt()
        {
            using (new TestGame(Original))
            {
                Assert.Equal("on", IoC.UserLtxService.GetValue("r2_sun"));

                var l_written = File.GetLastWriteTimeUtc(PathHelper.UserFile);
                File.WriteAllLines(PathHelper.UserFile, new[] { "r2_sun off" });
                // The write time is pushed 5 seconds ahead, so the rewrite counts as newer even
                // where timestamp resolution would give it the same time.
                File.SetLastWriteTimeUtc(PathHelper.UserFile, l_written.AddSeconds(5));

                Assert.Equal("off", IoC.UserLtxService.GetValue("r2_sun"));
                // After the reread, keys that were only in the old content are gone, so the cache
                // is replaced rather than merged.
                Assert.False(IoC.UserLtxService.Contain("mouse_sens"));
            }
        }
    }
}
