/*
 * Graphics settings tab view model that applies and saves presets of graphics values. Each preset
 * is a text file with one "key value" line per setting. Built-in presets and mod presets come from
 * resources embedded in the assembly, and users can also import or export their own .ltx files.
 * The three load paths all pass their stream to LoadPresetAsync, which updates the inherited
 * Properties or writes values straight to UserLtxService. It then sets HasChanges and refreshes
 * ApplyCommand so the user can apply the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Infrastructures;
using LostAlphaConfigurator.Models.Properties;
using static LostAlphaConfigurator.Services.IoC;
using LostAlphaConfigurator.ViewModels.Base;
using Microsoft.Win32;

namespace LostAlphaConfigurator.ViewModels
{
   public class GraphicsViewModel : BasePropertyViewModel
   {
      #region Constructor
      public GraphicsViewModel()
      {
         // PresetsCommand takes a Preset enum value, and ModPresetsCommand takes the middle part
         // of an embedded resource name that ModPresetsExecute expands.
         this.PresetsCommand = new RelayCommand<Preset>(this.PresetsExecute);
         this.ModPresetsCommand = new RelayCommand<string>(this.ModPresetsExecute);
         this.ImportPresetCommand = new RelayCommand(this.ImportPresetExecute);
         this.ExportPresetCommand = new RelayCommand(this.ExportPresetExecute);
      }
      #endregion

      #region Properties
      public override string Filename { get; } = "Graphics.ini";

      public ICommand ExportPresetCommand { get; }

      public ICommand ImportPresetCommand { get; }

      public ICommand ModPresetsCommand { get; }

      public ICommand PresetsCommand { get; }
      #endregion

      #region Event Handlers
      /// <summary>
      /// Any property change marks the tab as changed. When the change comes from the "renderer"
      /// select, every other property also raises its notifications, so views bound to those
      /// properties read them again after the renderer switches.
      /// </summary>
      protected override void PropertiesChanged(object p_sender, PropertyChangedEventArgs p_args)
      {
         if (p_sender is SelectProperty l_property && l_property.Property == "renderer")
         {
            foreach (BaseProperty l_others in Properties.Except(new[] { l_property }))
            {
               l_others.RaiseProperties();
            }
         }

         this.HasChanges = true;
      }
      #endregion

      #region Others
      private async void ExportPresetExecute()
      {
         // The filter is built as "<localized label>|*.ltx", so the dialog shows and saves only
         // .ltx files.
         SaveFileDialog l_dialog = new SaveFileDialog { Filter = LocalizationHelper.GetLocalizationString("GraphicsTab.Presets.Filename") + "|*.ltx", Title = LocalizationHelper.GetLocalizationString("GraphicsTab.Presets.Export.Title") };
         // ShowDialog returns a nullable bool, and only an explicit true continues. Cancelling or
         // closing the dialog exits without writing anything.
         if (l_dialog.ShowDialog() != true)
         {
            return;
         }

         // File.Create truncates an existing file, so exporting to a file that is already there
         // replaces its contents.
         using (StreamWriter l_stream = new StreamWriter(File.Create(l_dialog.FileName)))
         {
            // Lines are written in key order, one "key value" pair per line, which is the format
            // LoadPresetAsync reads. Properties that are neither select nor range properties are
            // not exported.
            foreach (BaseProperty l_property in this.Properties.OrderBy(p_property => p_property.Property))
            {
               switch (l_property)
               {
                  case SelectProperty l_select:
                     await l_stream.WriteLineAsync(l_select.Property + " " + l_select.Value).ConfigureAwait(false);
                     break;

                  case RangeProperty l_range:
                     // Formatting with the invariant culture gives a dot as the decimal separator
                     // whatever the user's locale, e.g. 1.5 is written as "key 1.5".
                     await l_stream.WriteLineAsync(l_range.Property + " " + l_range.Value.ToString(CultureInfo.InvariantCulture).Replace(",", ".")).ConfigureAwait(false);
                     break;
               }
            }
         }
      }

      private async void ImportPresetExecute()
      {
         OpenFileDialog l_dialog = new OpenFileDialog
         {
            Filter = LocalizationHelper.GetLocalizationString("GraphicsTab.Presets.Filename") + "|*.ltx",
            Multiselect = false,
            Title = LocalizationHelper.GetLocalizationString("GraphicsTab.Presets.Import.Title")
         };
         if (l_dialog.ShowDialog() != true)
         {
            return;
         }

         using (FileStream l_stream = File.OpenRead(l_dialog.FileName))
         {
            await this.LoadPresetAsync(l_stream);
         }
      }

      /// <summary>
      /// Parses the stream into key/value pairs first and applies them afterwards. Each line is
      /// split on spaces: the first token is the key, and the remaining tokens are joined again
      /// with single spaces, so "key a b" becomes ("key", "a b"). A line with no space gives an
      /// empty value.
      /// </summary>
      private async Task LoadPresetAsync(System.IO.Stream p_stream)
      {
         using (StreamReader l_stream = new StreamReader(p_stream))
         {
            List<KeyValuePair<string, string>> l_userFileContent = new List<KeyValuePair<string, string>>();
            while (!l_stream.EndOfStream)
            {
               string[] l_parameters = (await l_stream.ReadLineAsync().ConfigureAwait(false)).Split(' ');
               l_userFileContent.Add(new KeyValuePair<string, string>(l_parameters[0], String.Join(" ", l_parameters.Skip(1))));
            }

            // Pairs whose key UserLtxService.Contain rejects are ignored. A key with a matching
            // property goes through that property. A key with no matching property is written
            // directly with UserLtxService.SetValue.
            foreach (KeyValuePair<string, string> l_pair in l_userFileContent.Where(p_x => UserLtxService.Contain(p_x.Key)))
            {
               if (this.Properties.Any(p_x => p_x.Property == l_pair.Key))
               {
                  switch (this.Properties.First(p_x => p_x.Property == l_pair.Key))
                  {
                     // Range values are parsed with the invariant culture to match the export
                     // format. A range value that fails to parse does not take this case and falls
                     // through to the later cases.
                     case RangeProperty l_range when Double.TryParse(l_pair.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double l_value):
                        l_range.Value = l_value;
                        break;

                     case SelectProperty l_select:
                        l_select.Value = l_pair.Value;
                        break;

                     default:
                        UserLtxService.SetValue(l_pair.Key, l_pair.Value);
                        break;
                  }
               }
               else
               {
                  UserLtxService.SetValue(l_pair.Key, l_pair.Value);
               }
            }

            // This runs after every load, even if no pair matched, so the Apply button becomes
            // available.
            this.HasChanges = true;
            this.ApplyCommand.RaiseCanExecute();
         }
      }

      private async void ModPresetsExecute(string p_filename)
      {
         // The resource name is built from the argument, e.g. "x" gives
         // "LostAlphaConfigurator.Assets.ModPresets.x.ltx".
         string l_resourceName = "LostAlphaConfigurator.Assets.ModPresets." + p_filename + ".ltx";

         using (Stream l_resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(l_resourceName))
         {
            await this.LoadPresetAsync(l_resource).ConfigureAwait(false);
         }
      }

      private async void PresetsExecute(Preset p_preset)
      {
         string l_resourceName;
         // Each preset stores its name under "_preset" and then loads its own embedded rspec file.
         // An enum value that is not handled throws before anything is changed.
         switch (p_preset)
         {
            case Preset.Default:
               UserLtxService.SetValue("_preset", "Default");
               l_resourceName = "LostAlphaConfigurator.Assets.Presets.rspec_default.ltx";
               break;

            case Preset.Minimum:
               UserLtxService.SetValue("_preset", "Minimum");
               l_resourceName = "LostAlphaConfigurator.Assets.Presets.rspec_minimum.ltx";
               break;

            case Preset.Low:
               UserLtxService.SetValue("_preset", "Low");
               l_resourceName = "LostAlphaConfigurator.Assets.Presets.rspec_low.ltx";
               break;

            case Preset.High:
               UserLtxService.SetValue("_preset", "High");
               l_resourceName = "LostAlphaConfigurator.Assets.Presets.rspec_high.ltx";
               break;

            case Preset.Extreme:
               UserLtxService.SetValue("_preset", "Extreme");
               l_resourceName = "LostAlphaConfigurator.Assets.Presets.rspec_extreme.ltx";
               break;

            default:
               throw new System.ArgumentOutOfRangeException(nameof(p_preset), p_preset, null);
         }

         using (Stream l_resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(l_resourceName))
         {
            await this.LoadPresetAsync(l_resource).ConfigureAwait(false);
         }
      }
      #endregion
   }
}
