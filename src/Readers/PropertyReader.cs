/*
 * Builds the list of editable property models for the configurator from a settings description
 * file. ReadAsync parses the file with IniReader, skips the "Info" section, and checks each other
 * section's Property key against user.ltx through UserLtxService. Sections whose property is
 * missing there are logged as warnings and skipped. A section of type "select" becomes a
 * SelectProperty with name/value items, a section of type "range" becomes a RangeProperty with
 * numeric bounds, and any other type throws. Current values are taken from user.ltx, and each
 * model starts with IsChanged false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using LostAlphaConfigurator.Extension;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Infrastructures;
using LostAlphaConfigurator.Infrastructures.Data.Rendering;
using LostAlphaConfigurator.Models.Properties;
using LostAlphaConfigurator.Models.Properties.Controls;
using static LostAlphaConfigurator.Services.IoC;

namespace LostAlphaConfigurator.Readers
{
    public class PropertyReader
    {
        /// <summary>
        /// Path handed to a new IniReader on every ReadAsync call, so each call rereads the file
        /// and builds a fresh list.
        /// </summary>
        private readonly string m_filename;

        public PropertyReader(string p_filename)
        {
            m_filename = p_filename;
        }

        /// <summary>
        /// Missing required keys such as Property, Type, Name, Description, MinValue, MaxValue or
        /// Step surface as KeyNotFoundException from IniReader.GetValue. Text that does not parse
        /// as a number throws from the Parse calls and stops the whole read.
        /// </summary>
        public async Task<List<BaseProperty>> ReadAsync()
        {
            var l_reader = new IniReader(m_filename);
            await l_reader.ReadAsync().ConfigureAwait(false);
            var l_sections = l_reader.GetSections();

            var l_properties = new List<BaseProperty>();
            foreach (var l_section in l_sections.Where(p_s => p_s != "Info"))
            {
                var l_property = l_reader.GetValue(l_section, "Property");

                // A property that user.ltx does not define has no current value to show or edit,
                // so the section is dropped rather than failing the read.
                if (!UserLtxService.Contain(l_property))
                {
                    LogFactory.Log($"Key {l_property} not found in user.ltx", logLevel: LogLevel.Warning);
                    continue;
                }

                // Optional keys fall back to defaults: FPS 0, Group General, Render 1.
                uint l_fps = 0;
                if (l_reader.Contain(l_section, "FPS"))
                {
                    l_fps = uint.Parse(l_reader.GetValue(l_section, "FPS"));
                }
                uint l_group = (uint)Groups.General;
                if (l_reader.Contain(l_section, "Group"))
                {
                    l_group = uint.Parse(l_reader.GetValue(l_section, "Group"));
                }
                int l_render = 1;
                if (l_reader.Contain(l_section, "Render"))
                {
                    l_render = int.Parse(l_reader.GetValue(l_section, "Render"));
                }

                var l_type = l_reader.GetValue(l_section, "Type");
                if (l_type.Equals("select"))
                {
                    var l_values = new string[0];
                    var l_names = new string[0];
                    if (l_reader.Contain(l_section, "Template"))
                    {
                        switch (l_reader.GetValue(l_section, "Template"))
                        {
                            // The template chooses values in the same form user.ltx already uses.
                            // For example, a current value "off" gives the values on/off. A value
                            // that is neither 1/0 nor on/off leaves the values empty, so the
                            // property ends up with no items.
                            case "OnOff":
                                {
                                    var l_value = UserLtxService.GetValue(l_reader.GetValue(l_section, "Property")).Trim();
                                    switch (l_value)
                                    {
                                        case "1":
                                        case "0":
                                            l_values = new[] { "1", "0" };
                                            break;
                                        
                                        case "on":
                                        case "off":
                                            l_values = new[] { "on", "off" };
                                            break;
                                    }

                                    l_names = new[] { LocalizationHelper.GetLocalizationString("ModsTab.Enabled"), LocalizationHelper.GetLocalizationString("ModsTab.Disabled") };

                                    break;
                                }
                            
                            // Asks WMI for the video controller's resolutions and keeps only those
                            // of at least 800x600, written as width x height, for example
                            // "1920x1080". Distinct removes repeated sizes, and the same list
                            // serves as both values and display names.
                            case "Resolution":
                                {
                                    var l_resolutions = new List<string>();
                                    using (var l_query = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM CIM_VideoControllerResolution"))
                                    using (var l_collection = l_query.Get())
                                    foreach (var l_wmi in l_collection)
                                    {
                                        var l_width = int.Parse(l_wmi["HorizontalResolution"].ToString());
                                        var l_height = int.Parse(l_wmi["VerticalResolution"].ToString());

                                        if (l_width >= 800 && l_height >= 600)
                                        {
                                            l_resolutions.Add($"{l_width}x{l_height}");
                                        }
                                    }

                                    l_values = l_resolutions.Distinct().ToArray();
                                    l_names = l_resolutions.Distinct().ToArray();
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // Without a template, SelectValues and SelectNames are bracketed comma
                        // lists such as "[0,1]" and "[Low,High]". The brackets are stripped and
                        // the text is split on commas. Names are read localized, so a key like
                        // "SelectNames" plus the current language suffix wins when present.
                        l_values = l_reader.GetValue(l_section, "SelectValues").Replace("[", string.Empty).Replace("]", string.Empty).Split(',');
                        l_names = l_reader.GetValue(l_section, "SelectNames", true).Replace("[", string.Empty).Replace("]", string.Empty).Split(',');
                    }
                    
                    // Values and names are paired by index, and extra entries in the longer list
                    // are dropped. For example, three values and two names give two items. An
                    // unknown template name leaves both arrays empty and yields no items.
                    var l_listSize = Math.Min(l_values.Length, l_names.Length);
                    var l_items = new List<SelectPropertyItem>();
                    for (var l_i = 0; l_i < l_listSize; l_i++)
                    {
                        l_items.Add(new SelectPropertyItem(l_names[l_i].Trim(), l_values[l_i].Trim()));
                    }

                    // Both strings are localized lookups; an empty or whitespace description is
                    // replaced by the name below.
                    var l_name = l_reader.GetValue(l_section, "Name", true);
                    var l_description = l_reader.GetValue(l_section, "Description", true);

                    l_properties.Add(new SelectProperty
                    {
                        Name = l_name,
                        Description = string.IsNullOrWhiteSpace(l_description) ? l_name : l_description,
                        Property = l_reader.GetValue(l_section, "Property"),
                        Fps = l_fps,
                        GroupId = l_group,
                        Render = l_render,
                        Items = l_items,
                        Value = UserLtxService.GetValue(l_property),
                        IsChanged = false
                    });
                }
                else if (l_type.Equals("range") && UserLtxService.Contain(l_reader.GetValue(l_section, "Property")))
                {
                    bool l_invert = false;
                    if (l_reader.Contain(l_section, "Invert"))
                    {
                        // Inversion is on only when the value parses to exactly 1; any other
                        // number leaves it off.
                        l_invert = int.Parse(l_reader.GetValue(l_section, "Invert")) == 1;
                    }

                    var l_name = l_reader.GetValue(l_section, "Name", true);
                    var l_description = l_reader.GetValue(l_section, "Description", true);

                    // Bounds, step and current value are parsed with the invariant culture, so
                    // "0.5" reads the same in every locale. The decimal count is derived from
                    // Step.
                    var l_prop = new RangeProperty
                    {
                        Name = l_name,
                        Description = string.IsNullOrWhiteSpace(l_description) ? l_name : l_description,
                        Property = l_reader.GetValue(l_section, "Property"),
                        Fps = l_fps,
                        GroupId = l_group,
                        Render = l_render,
                        Minimum = double.Parse(l_reader.GetValue(l_section, "MinValue"), CultureInfo.InvariantCulture),
                        Maximum = double.Parse(l_reader.GetValue(l_section, "MaxValue"), CultureInfo.InvariantCulture),
                        Step = double.Parse(l_reader.GetValue(l_section, "Step"), CultureInfo.InvariantCulture),
                        DecimalCount = double.Parse(l_reader.GetValue(l_section, "Step"), CultureInfo.InvariantCulture).GetDecimalCount(),
                        Value = double.Parse(UserLtxService.GetValue(l_property), CultureInfo.InvariantCulture),
                        IsChanged = false,
                        IsInvert = l_invert
                    };

                    // For an inverted property, Minimum and Maximum are swapped, so a range of 0
                    // to 100 becomes Minimum 100 and Maximum 0.
                    if (l_invert)
                    {
                        var l_min = l_prop.Minimum;
                        var l_max = l_prop.Maximum;

                        l_prop.Maximum = l_min;
                        l_prop.Minimum = l_max;
                        l_prop.IsInvert = true;
                    }

                    l_properties.Add(l_prop);
                }
                else
                {
                    // Reached for any Type other than "select" or "range", and it aborts the whole
                    // read.
                    throw new ArgumentOutOfRangeException("Settings section " + l_section + " has wrong syntax");
                }
            }

            return l_properties;
        }
    }
}
