/*
 * Tests ModHelper.GetModInfo on mod ini files, JsonHelper on pCloud-style JSON answers, and
 * HashHelper's MD5. Mod info is read in the current culture's language. A null, blank, missing or
 * corrupt path gives null, and only the corrupt case is checked in the log. The JSON answers must
 * map onto the cloud models, where result 0 means success. The hash test ties the MD5 expected in
 * the JSON answer to the one computed from a file.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Models.Cloud;
using Xunit;

namespace LostAlphaConfigurator.Tests
{
    public class ModAndCloudTests
    {
        [Fact]
        public void GetModInfo_ReadsTheModIniInTheCurrentLanguage()
        {
            using (var l_game = new TestGame())
            {
                // "NeedNewGame=1" must come out as true.
                var l_path = l_game.Write("mod_dark_nights.ini",
                    "[Mod]\nName=Dark nights\nName.ru=Тёмные ночи\nDescription=Darker\nDescription.ru=Темнее\nVersion=1.2\nNeedNewGame=1\n");

                TestGame.InCulture("ru-RU", () =>
                {
                    var l_mod = ModHelper.GetModInfo(l_path);

                    Assert.Equal("Тёмные ночи", l_mod.Name);
                    Assert.Equal("Темнее", l_mod.Description);
                    Assert.True(l_mod.NeedNewGame);
                });
                // The same file under en-US gives the plain Name.
                TestGame.InCulture("en-US", () => Assert.Equal("Dark nights", ModHelper.GetModInfo(l_path).Name));
            }
        }

        [Fact]
        public void GetModInfo_NoFile_MissingFile_OrCorruptFile_IsNull_AndTheCorruptOneIsLogged()
        {
            using (var l_game = new TestGame())
            {
                // Name is fine, but "yes" is not accepted for NeedNewGame, and that alone makes
                // the file count as corrupt.
                var l_corrupt = l_game.Write("mod_broken.ini", "[Mod]\nName=Broken\nNeedNewGame=yes\n");

                Assert.Null(ModHelper.GetModInfo(null));
                Assert.Null(ModHelper.GetModInfo(" "));
                Assert.Null(ModHelper.GetModInfo(Path.Combine(l_game.Root, "absent.ini")));
                Assert.Null(ModHelper.GetModInfo(l_corrupt));
                // The log line must carry the corrupt file's full path after "File is corrupted:
                // ".
                Assert.Contains("File is corrupted: " + l_corrupt, File.ReadAllText(PathHelper.LogFile));
            }
        }

        [Fact]
        public void JsonHelper_ReadsPCloudAnswers()
        {
            var l_link = JsonHelper.Deserialize<FileLinkModel>(
                "{\"result\": 0, \"path\": \"/cBZ1a/mods.ini\", \"hosts\": [\"c1.pcloud.com\", \"c2.pcloud.com\"], \"size\": 120, \"hash\": \"42\"}");
            // An error answer with only "result" and "error" still deserializes, and its non-zero
            // result makes IsSuccessful false.
            var l_denied = JsonHelper.Deserialize<FileLinkModel>("{\"result\": 2000, \"error\": \"Log in failed.\"}");
            var l_folder = JsonHelper.Deserialize<ListFolderModel>(
                "{\"result\": 0, \"metadata\": {\"contents\": [{\"name\": \"mod_a.db0\", \"path\": \"/mod_a.db0\", \"size\": 2048}, {\"name\": \"mod_a.ini\", \"path\": \"/mod_a.ini\"}]}}");
            // This is the same digest that the last test expects HashHelper to give for a file
            // holding "abc".
            var l_hash = JsonHelper.Deserialize<FileHashModel>("{\"result\": 0, \"md5\": \"900150983cd24fb0d6963f7d28e17f72\", \"sha1\": \"a9\"}");

            Assert.True(l_link.IsSuccessful);
            Assert.Equal(new[] { "c1.pcloud.com", "c2.pcloud.com" }, l_link.Hosts);
            Assert.Equal("/cBZ1a/mods.ini", l_link.Path);
            Assert.Equal(2000, l_denied.Result);
            Assert.False(l_denied.IsSuccessful);
            Assert.Equal(new[] { "/mod_a.db0", "/mod_a.ini" }, l_folder.Metadata.Contents.Select(p_c => p_c.Path));
            Assert.Equal(2048, l_folder.Metadata.Contents[0].Size);
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", l_hash.Md5);
        }

        [Fact]
        public async Task HashHelper_GivesTheMd5ThatTheDownloadsCompare()
        {
            using (var l_game = new TestGame())
            {
                var l_path = l_game.Write("mod_a.db0", "abc");

                // Lowercase hex, and the sync and async versions must agree.
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", HashHelper.GetFileHash(l_path));
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", await HashHelper.GetFileHashAsync(l_path));
            }
        }
    }
}
