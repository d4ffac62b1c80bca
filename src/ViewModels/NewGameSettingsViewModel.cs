/*
 * Holds the language and difficulty choices for a new game as code-to-label maps with localized
 * labels, and cleans up the starting selection passed to the constructor.
 */
using System.Collections.Generic;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.ViewModels.Base;

namespace LostAlphaConfigurator.ViewModels
{
    public class NewGameSettingsViewModel : BaseViewModel
    {
        #region Fields

        private string m_difficulty;
        private string m_language;

        #endregion

        #region Constructors

        public NewGameSettingsViewModel(string p_language, string p_difficulty)
        {
            Languages = new Dictionary<string, string>
            {
                { "eng", LocalizationHelper.GetLocalizationString("Language.English") },
                { "rus", LocalizationHelper.GetLocalizationString("Language.Russian") }
            };
            Difficulties = new Dictionary<string, string>
            {
                { "gd_novice", LocalizationHelper.GetLocalizationString("Difficulty.Novice") },
                { "gd_stalker", LocalizationHelper.GetLocalizationString("Difficulty.Stalker") },
                { "gd_veteran", LocalizationHelper.GetLocalizationString("Difficulty.Veteran") },
                { "gd_master", LocalizationHelper.GetLocalizationString("Difficulty.Master") }
            };

            // An unknown code such as "ukr" is added with itself as its label, so the current
            // value still appears in the list.
            if (!string.IsNullOrWhiteSpace(p_language) && !Languages.ContainsKey(p_language))
            {
                Languages.Add(p_language, p_language);
            }

            // A null or whitespace language falls back to "eng".
            m_language = string.IsNullOrWhiteSpace(p_language) ? "eng" : p_language;
            // Difficulty is limited to the four keys, so null and "gd_easy" both become
            // "gd_stalker".
            m_difficulty = p_difficulty != null && Difficulties.ContainsKey(p_difficulty) ? p_difficulty : "gd_stalker";
        }

        #endregion

        #region Properties

        public Dictionary<string, string> Difficulties { get; }

        public string Difficulty
        {
            get => m_difficulty;
            // The setters accept any value; only the constructor checks it against the maps.
            set => Set(ref m_difficulty, value);
        }

        public string Language
        {
            get => m_language;
            set => Set(ref m_language, value);
        }

        public Dictionary<string, string> Languages { get; }

        #endregion
    }
}
