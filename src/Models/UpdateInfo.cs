using System;

namespace LostAlphaConfigurator.Models
{
    /// <summary>
    /// Defines update information available to download
    /// from remote update repository
    /// </summary>
    public class UpdateInfo
    {
        /// <summary>
        /// Gets or sets configurator hash
        /// </summary>
        public String ConfiguratorHash { get; set; }

        /// <summary>
        /// Gets or sets configurator version
        /// </summary>
        public Version ConfiguratorVersion { get; set; }

        /// <summary>
        /// Gets or sets game config version
        /// </summary>
        public Version GameConfigVersion { get; set; }

        /// <summary>
        /// Gets or sets game hash
        /// </summary>
        public String GameHash { get; set; }

        /// <summary>
        /// Gets or sets game mod version
        /// </summary>
        public Version GameVersion { get; set; }

        /// <summary>
        /// Gets or sets graphics config version
        /// </summary>
        public Version GraphicsConfigVersion { get; set; }
    }
}
