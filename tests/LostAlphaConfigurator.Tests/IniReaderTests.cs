/*
 * Tests IniReader on small files in a temp game folder. Read and ReadAsync must agree on sections,
 * key order and values. A value may hold '=' after the first one, and a header with no keys still
 * counts as a section. Save output must read back, and bad or missing files must raise specific
 * exceptions. The last test checks localized lookup, which prefers the "key.ru" entry under
 * Russian culture and falls back to the plain key.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LostAlphaConfigurator.Readers;
using Xunit;

namespace LostAlphaConfigurator.Tests
{
    public class IniReaderTests
    {
        [Fact]
        public async Task ReadAsync_ReadsEverySection_AndKeepsEqualsInValues()
        {
            using (var l_game = new TestGame())
            {
                // "ab=cd==" keeps every '=' after the first, so a line splits only once; the blank
                // line between sections is skipped.
                var l_reader = new IniReader(l_game.Write("a.ini", "[Info]\nVersion=1.0.0.0\n\n[Channel_1]\nId=1\nKey=ab=cd==\n"));

                await l_reader.ReadAsync();

                Assert.Equal(new[] { "Info", "Channel_1" }, l_reader.GetSections());
                Assert.Equal("1.0.0.0", l_reader.GetValue("Info", "Version"));
                Assert.Equal("ab=cd==", l_reader.GetValue("Channel_1", "Key"));
                // "Key" exists in Channel_1 but not in Info, and the lookup throws instead of
                // returning null, so keys are looked up per section.
                Assert.Throws<KeyNotFoundException>(() => l_reader.GetValue("Info", "Key"));
            }
        }

        [Fact]
        public void Read_ReadsEverySection_AndKeepsEqualsInValues()
        {
            using (var l_game = new TestGame())
            {
                var l_reader = new IniReader(l_game.Write("mod.ini", "[Mod]\nName=a=b\nVersion=1.5\n\n[Extra]\nId=7\n"));

                l_reader.Read();

                Assert.Equal(new[] { "Mod", "Extra" }, l_reader.GetSections());
                // GetKeys lists keys in file order.
                Assert.Equal(new[] { "Name", "Version" }, l_reader.GetKeys("Mod"));
                Assert.Equal("a=b", l_reader.GetValue("Mod", "Name"));
                Assert.Equal("7", l_reader.GetValue("Extra", "Id"));
            }
        }

        [Fact]
        public async Task HeaderOnTheLastLine_IsKeptAsAnEmptySection()
        {
            using (var l_game = new TestGame())
            {
                // The text ends right after "[Extra]", with no newline and no keys; both readers
                // must still list that section.
                var l_path = l_game.Write("tail.ini", "[Mod]\nName=x\n[Extra]");
                var l_reader = new IniReader(l_path);
                // Two readers on one file so Read and ReadAsync are compared on the same input;
                // "single.ini" is a file that is nothing but a header.
                var l_asyncReader = new IniReader(l_path);
                var l_single = new IniReader(l_game.Write("single.ini", "[Only]"));

                l_reader.Read();
                await l_asyncReader.ReadAsync();
                await l_single.ReadAsync();

                Assert.Equal(new[] { "Mod", "Extra" }, l_reader.GetSections());
                Assert.Equal(new[] { "Mod", "Extra" }, l_asyncReader.GetSections());
                Assert.Equal(new[] { "Only" }, l_single.GetSections());
            }
        }

        [Fact]
        public async Task Save_WritesWhatReadAsyncReadsBack()
        {
            using (var l_game = new TestGame())
            {
                var l_path = Path.Combine(l_game.Root, "saved.ini");
                var l_writer = new IniReader(l_path);
                // One-argument Add makes an empty section; the "Channel" line has no Add of its
                // own, and the read-back expects Add to create it.
                l_writer.Add("Mod");
                l_writer.Add("Mod", "Name", "x=y");
                l_writer.Add("Channel", "Id", "100");
                // The file does not exist yet, so Save must create it.
                l_writer.Save();

                var l_reader = new IniReader(l_path);
                await l_reader.ReadAsync();

                Assert.Equal("x=y", l_reader.GetValue("Mod", "Name"));
                Assert.Equal("100", l_reader.GetValue("Channel", "Id"));
            }
        }

        [Fact]
        public async Task LineWithoutEquals_IsFileFormatException()
        {
            using (var l_game = new TestGame())
            {
                var l_path = l_game.Write("bad.ini", "[Mod]\nName=x\nbroken line\n");

                // A line with no '=' fails both ways with the same exception type, not a silent
                // skip.
                Assert.Throws<FileFormatException>(() => new IniReader(l_path).Read());
                await Assert.ThrowsAsync<FileFormatException>(() => new IniReader(l_path).ReadAsync());
            }
        }

        [Fact]
        public async Task MissingFile_IsFileNotFoundException()
        {
            using (var l_game = new TestGame())
            {
                var l_path = Path.Combine(l_game.Root, "absent.ini");

                // A missing file surfaces as FileNotFoundException from both methods.
                Assert.Throws<FileNotFoundException>(() => new IniReader(l_path).Read());
                await Assert.ThrowsAsync<FileNotFoundException>(() => new IniReader(l_path).ReadAsync());
            }
        }

        [Fact]
        public void GetValue_Localized_TakesTheLanguageKey_AndFallsBackToThePlainOne()
        {
            using (var l_game = new TestGame())
            {
                var l_reader = new IniReader(l_game.Write("l.ini", "[Mod]\nName=Night\nName.ru=Ночь\nDescription=Dark\n"));
                l_reader.Read();

                // With true under ru-RU, "Name.ru" wins; "Description" has no ".ru" key and falls
                // back to the plain value; false ignores the language.
                TestGame.InCulture("ru-RU", () =>
                {
                    Assert.Equal("Ночь", l_reader.GetValue("Mod", "Name", true));
                    Assert.Equal("Night", l_reader.GetValue("Mod", "Name", false));
                    Assert.Equal("Dark", l_reader.GetValue("Mod", "Description", true));
                });
                // Under en-US the same call gives the plain "Name", since only Russian uses a
                // suffixed key here.
                TestGame.InCulture("en-US", () => Assert.Equal("Night", l_reader.GetValue("Mod", "Name", true)));
            }
        }
    }
}
