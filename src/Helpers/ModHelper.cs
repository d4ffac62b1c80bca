/*
 * Builds a ModInfo from a mod's ini file, reading the Mod section's name and description in the
 * current culture's language plus the NeedNewGame flag. Blank, missing or root-only paths such as
 * C:\ return null, and so does any read or parse failure, which is logged as an error.
 */
using System;
using System.IO;
using LostAlphaConfigurator.Controls;
using LostAlphaConfigurator.Infrastructures;
using LostAlphaConfigurator.Models;
using LostAlphaConfigurator.Readers;
using static LostAlphaConfigurator.Services.IoC;

namespace LostAlphaConfigurator.Helpers
{
    public static class ModHelper
    {
        public static ModInfo GetModInfo(string p_path)
        {
            if (string.IsNullOrWhiteSpace(p_path))
            {
                return null;
            }

            if (Path.GetDirectoryName(p_path) != null)
            {
                if (!File.Exists(p_path))
                {
                    return null;
                }

                try
                {
                    var l_reader = new IniReader(p_path);
                    l_reader.Read();

                    // English uses unsuffixed keys: culture ru gives ".ru" and keys like
                    // "Name.ru", while en gives ".en", which Replace removes to leave "Name". With
                    // no default culture it falls back to en.
                    var l_lang = ("." + (System.Globalization.CultureInfo.DefaultThreadCurrentCulture?.TwoLetterISOLanguageName.ToLower() ?? "en")).Replace(".en", string.Empty);

                    // A missing or non-numeric NeedNewGame makes int.Parse throw into the catch;
                    // any nonzero number means true.
                    return new ModInfo
                    {
                        Name = l_reader.GetValue("Mod", "Name" + l_lang),
                        Description = l_reader.GetValue("Mod", "Description" + l_lang),
                        NeedNewGame = int.Parse(l_reader.GetValue("Mod", "NeedNewGame")) != 0
                    };
                }
                catch
                {
                    LogFactory.Log("File is corrupted: " + p_path, LogLevel.Error);
                }
            }

            return null;
        }
    }
}
