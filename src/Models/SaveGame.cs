/*
 * Holds one save's display data. Health, Date, Icon and Level store through Set, while Name and
 * FileDate are plain auto-properties. Health and Date are nullable, so a save can lack either, and
 * RaiseProperties re-raises only Level.
 */
using System;
using System.Windows.Media.Imaging;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Infrastructures;
using static LostAlphaConfigurator.Services.IoC;
using LostAlphaConfigurator.ViewModels.Base;

namespace LostAlphaConfigurator.Models
{
    public class SaveGame : BaseViewModel
    {
        private double? m_health;
        private DateTime? m_date;
        private BitmapImage m_icon;
        private string m_level;

        public double? Health
        {
            get => m_health;
            set
            {
                Set(ref m_health, value);
            }
        }

        public DateTime? Date
        {
            get => m_date;
            set
            {
                Set(ref m_date, value);
            }
        }

        /// <summary>
        /// Non-nullable, unlike Date, so it reads as DateTime.MinValue if it was never set.
        /// </summary>
        public DateTime FileDate { get; set; }

        public BitmapImage Icon
        {
            get => m_icon;
            set
            {
                Set(ref m_icon, value);
            }
        }

        public string Name { get; set; }

        public string Level
        {
            get => m_level;
            set
            {
                Set(ref m_level, value);
            }
        }

        public void RaiseProperties()
        {
            RaisePropertyChanged(nameof(Level));
        }
    }
}
