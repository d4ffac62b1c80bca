/*
 * Drives GameViewModel and GraphicsViewModel through Init, edits and commands on a temp game whose
 * settings ini and user.ltx the test writes. Apply must rewrite only the changed user.ltx line, in
 * place, and then clear HasChanges and IsChanged. A preset must set the properties to its values,
 * change user.ltx keys that no property shows, such as r2_sun, and record its name under _preset.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Infrastructures;
using LostAlphaConfigurator.Models.Properties;
using LostAlphaConfigurator.Services;
using LostAlphaConfigurator.ViewModels;
using Xunit;

namespace LostAlphaConfigurator.Tests
{
    public class SettingsViewModelTests
    {
        [Fact]
        public async Task GameViewModel_ReadsTheSettings_AndApplyWritesTheChangedValueToUserLtx()
        {
            // The bind line has no property in Game.ini and must survive Apply untouched.
            using (var l_game = new TestGame("bind forward kW", "g_game_difficulty gd_novice", "mouse_sens 0.12"))
            {
                l_game.Write("Game.ini",
                    "[Info]\nVersion=1.0.0.0\n\n" +
                    "[Difficulty]\nProperty=g_game_difficulty\nType=select\nSelectValues=[gd_novice,gd_master]\nSelectNames=[Novice,Master]\nName=Difficulty\nDescription=\n\n" +
                    "[Mouse]\nProperty=mouse_sens\nType=range\nMinValue=0.05\nMaxValue=0.6\nStep=0.01\nName=Mouse\nDescription=\n");
                // Built without arguments; it finds Game.ini under the game path that TestGame
                // set.
                var l_viewModel = new GameViewModel();

                await l_viewModel.Init();

                Assert.Equal(2, l_viewModel.Properties.Count);
                // Right after Init nothing has changed, so Apply is disabled.
                Assert.False(l_viewModel.ApplyCommand.CanExecute(null));

                ((SelectProperty)l_viewModel.Properties[0]).Value = "gd_master";

                Assert.True(l_viewModel.ApplyCommand.CanExecute(null));
                l_viewModel.ApplyCommand.Execute(null);
                // Apply finishes asynchronously, so the test polls until HasChanges turns false.
                await TestGame.WaitUntil(() => !l_viewModel.HasChanges);

                // Only the difficulty line changes, in place; order and the other lines stay as
                // they were.
                Assert.Equal(new[] { "bind forward kW", "g_game_difficulty gd_master", "mouse_sens 0.12" }, File.ReadAllLines(PathHelper.UserFile));
                Assert.False(l_viewModel.Properties[0].IsChanged);
            }
        }

        [Fact]
        public async Task GraphicsViewModel_Preset_SetsThePropertiesToThePresetValues_AndRecordsItsName()
        {
            using (var l_game = new TestGame("renderer renderer_r2", "rs_vis_distance 1", "r__tf_aniso 16", "r2_sun on", "_preset Default"))
            {
                l_game.Write("Graphics.ini",
                    "[Info]\nVersion=1.0.0.0\n\n" +
                    "[Renderer]\nProperty=renderer\nType=select\nSelectValues=[renderer_r1,renderer_r2a,renderer_r2]\nSelectNames=[R1,R2a,R2]\nName=Renderer\nDescription=\n\n" +
                    "[Aniso]\nProperty=r__tf_aniso\nType=select\nSelectValues=[1,2,4,8,16]\nSelectNames=[1,2,4,8,16]\nName=Aniso\nDescription=\n\n" +
                    "[Distance]\nProperty=rs_vis_distance\nType=range\nMinValue=0.4\nMaxValue=1.5\nStep=0.1\nName=Distance\nDescription=\n");
                var l_viewModel = new GraphicsViewModel();
                await l_viewModel.Init();

                // Low must pick renderer_r1, anisotropy "2" and a distance of 0.6, which lies
                // inside the 0.4 to 1.5 range.
                l_viewModel.PresetsCommand.Execute(Preset.Low);
                // HasChanges turning true shows the preset leaves the new values pending and does
                // not apply them.
                await TestGame.WaitUntil(() => l_viewModel.HasChanges);

                Assert.Equal("renderer_r1", ((SelectProperty)l_viewModel.Properties.First(p_p => p_p.Property == "renderer")).Value);
                Assert.Equal("2", ((SelectProperty)l_viewModel.Properties.First(p_p => p_p.Property == "r__tf_aniso")).Value);
                Assert.Equal(0.6, ((RangeProperty)l_viewModel.Properties.First(p_p => p_p.Property == "rs_vis_distance")).Value);
                // r2_sun has no section in Graphics.ini; it and _preset are checked in the
                // service's values, not in the file.
                Assert.Equal("off", IoC.UserLtxService.GetValue("r2_sun"));
                Assert.Equal("Low", IoC.UserLtxService.GetValue("_preset"));
            }
        }
    }
}
