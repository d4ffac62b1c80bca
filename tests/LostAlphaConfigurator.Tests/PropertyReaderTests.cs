/*
 * Tests PropertyReader, which turns a settings ini into SelectProperty and RangeProperty objects.
 * It skips [Info] and any section whose Property key is absent from user.ltx. Current values come
 * from user.ltx, and names are localized under Russian culture. An unknown Type throws
 * ArgumentOutOfRangeException.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LostAlphaConfigurator.Models.Properties;
using LostAlphaConfigurator.Readers;
using Xunit;

namespace LostAlphaConfigurator.Tests
{
    public class PropertyReaderTests
    {
        /// <summary>
        /// "renderer_r2" follows a space after the comma and Renderer has an empty Description;
        /// Grass has no Group and sets Invert=1; the assertions below show how each is read.
        /// </summary>
        private const string Settings =
            "[Info]\nVersion=1.0.0.0\n\n" +
            "[Renderer]\nProperty=renderer\nType=select\nFPS=4\nGroup=2\nSelectValues=[renderer_r1, renderer_r2]\n" +
            "SelectNames=[Static,Dynamic]\nSelectNames.ru=[Статика,Динамика]\nName=Renderer\nName.ru=Рендер\nDescription=\n\n" +
            "[Grass]\nProperty=r__detail_density\nType=range\nMinValue=0.2\nMaxValue=1\nStep=0.02\nInvert=1\nName=Grass\nDescription=Density\n\n" +
            "[Absent]\nProperty=absent_key\nType=range\nMinValue=0\nMaxValue=1\nStep=1\nName=Absent\nDescription=\n";

        [Fact]
        public void ReadAsync_ReadsSelectAndRange_SkipsInfoAndKeysThatUserLtxLacks()
        {
            // user.ltx holds renderer and r__detail_density but not absent_key, so [Absent] is
            // dropped.
            using (var l_game = new TestGame("renderer renderer_r2", "r__detail_density 0.6"))
            {
                var l_path = l_game.Write("Graphics.ini", Settings);

                TestGame.InCulture("ru-RU", () =>
                {
                    // Blocked on with GetResult because InCulture takes a plain Action, and the
                    // culture must stay set until reading ends.
                    var l_properties = new PropertyReader(l_path).ReadAsync().GetAwaiter().GetResult();

                    Assert.Equal(new[] { "renderer", "r__detail_density" }, l_properties.Select(p_p => p_p.Property));

                    var l_select = Assert.IsType<SelectProperty>(l_properties[0]);
                    Assert.Equal("Рендер", l_select.Name);
                    // An empty Description falls back to the localized Name.
                    Assert.Equal("Рендер", l_select.Description);
                    // Item names come from SelectNames.ru and values from SelectValues, with the
                    // space before "renderer_r2" trimmed.
                    Assert.Equal(new[] { "Статика", "Динамика" }, l_select.Items.Select(p_i => p_i.Name));
                    Assert.Equal(new[] { "renderer_r1", "renderer_r2" }, l_select.Items.Select(p_i => p_i.Value));
                    Assert.Equal("renderer_r2", l_select.Value);
                    Assert.Equal(4u, l_select.Fps);
                    Assert.Equal(2u, l_select.GroupId);
                    // A value just read from user.ltx does not count as a change.
                    Assert.False(l_select.IsChanged);

                    var l_range = Assert.IsType<RangeProperty>(l_properties[1]);
                    // Invert=1 swaps the bounds: MinValue 0.2 and MaxValue 1 give Minimum 1 and
                    // Maximum 0.2; Step 0.02 has two digits after the point, hence DecimalCount 2.
                    Assert.True(l_range.IsInvert);
                    Assert.Equal(1, l_range.Minimum);
                    Assert.Equal(0.2, l_range.Maximum);
                    Assert.Equal(2, l_range.DecimalCount);
                    Assert.Equal(0.6, l_range.Value);
                    // Grass has no Group key and gets GroupId 1, while Renderer's "Group=2" gives
                    // 2.
                    Assert.Equal(1u, l_range.GroupId);
                    Assert.Equal("Density", l_range.Description);
                });
            }
        }

        [Fact]
        public async Task ReadAsync_WrongType_Throws()
        {
            using (var l_game = new TestGame("renderer renderer_r2"))
            {
                var l_path = l_game.Write("Graphics.ini", "[Renderer]\nProperty=renderer\nType=slider\nName=Renderer\nDescription=\n");

                await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => new PropertyReader(l_path).ReadAsync());
            }
        }
    }
}
