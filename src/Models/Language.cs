using System;
using LostAlphaConfigurator.Infrastructures;

namespace LostAlphaConfigurator.Models
{
    /// <summary>
    /// Defines language
    /// </summary>
    public class Language
    {
        /// <summary>
        /// Gets or sets the image source for language
        /// </summary>
        public Object Image { get; set; }

        /// <summary>
        /// Gets or sets the language name
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Gets or sets the language code
        /// </summary>
        public LostAlphaConfigurator.Infrastructures.Language Value { get; set; }
    }
}
