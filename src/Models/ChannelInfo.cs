using System;
using LostAlphaConfigurator.Infrastructures;
using LostAlphaConfigurator.ViewModels.Base;

namespace LostAlphaConfigurator.Models
{
    /// <summary>
    /// Defines channel information about update channel
    /// </summary>
    public class ChannelInfo: BaseViewModel
    {
        #region Private property fields

        /// <summary>
        /// The more friendly name
        /// </summary>
        private String m_name;

        #endregion // Private property fields

        #region Public properties

        /// <summary>
        /// Gets or sets the id that is used by this channel
        /// </summary>
        public Int32 Id { get; set; }

        /// <summary>
        /// Gets or sets the value that indicates that channel is default
        /// </summary>
        public Boolean IsDefault { get; set; }

        /// <summary>
        /// Gets or sets value that indicates that channel is valid
        /// </summary>
        public Boolean IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets value that indicates that channel need remove
        /// </summary>
        public Boolean IsNeedRemove { get; set; }

        /// <summary>
        /// Gets or sets the key associated to this channel
        /// </summary>
        public String Key { get; set; }

        /// <summary>
        /// Gets or sets the more friendly name of channel
        /// </summary>
        public String Name
        {
            // Reads the backing field directly, so any write to m_name that skips the setter below
            // never passes through Set.
            get => m_name;
            // Name is the only property routed through the base Set helper; Id, Key and the flags
            // are plain auto-properties, so changing them bypasses whatever Set does.
            set => Set(ref m_name, value);
        }

        #endregion // Public properties
    }
}
