/*
 * Base for tabs whose settings come from a property file in the game folder. Init loads the file
 * once, Refresh reloads it only after Init has run, and Apply writes the changed values into
 * user.ltx. Any change notification from the loaded collection sets HasChanges, which enables
 * ApplyCommand; a load or a finished apply clears it again.
 */
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LostAlphaConfigurator.Collections;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Models.Properties;
using LostAlphaConfigurator.Readers;
using static LostAlphaConfigurator.Services.IoC;

namespace LostAlphaConfigurator.ViewModels.Base
{
    public abstract class BasePropertyViewModel : BaseViewModel
    {
        #region Fields

        private bool m_hasChanges;
        private bool m_isInitialized;
        private PropertyCollection m_properties;

        #endregion

        #region Constructors

        protected BasePropertyViewModel()
        {
            ApplyCommand = new RelayCommand(ApplyExecute, () => HasChanges);
        }

        #endregion

        #region Properties

        public RelayCommand ApplyCommand { get; }

        public abstract string Filename { get; }

        public bool HasChanges
        {
            get => m_hasChanges;
            set
            {
                if (Set(ref m_hasChanges, value))
                {
                    // This runs only on a real change. HasChanges may be set off the UI thread
                    // after ConfigureAwait(false), and RaiseCanExecute then posts to the captured
                    // context.
                    ApplyCommand.RaiseCanExecute();
                }
            }
        }

        public PropertyCollection Properties
        {
            get => m_properties;
            private set => Set(ref m_properties, value);
        }

        #endregion

        #region Methods

        public async Task Init()
        {
            if (m_isInitialized)
            {
                return;
            }

            // Set before the await, so a second Init during the first load returns at once instead
            // of loading twice.
            m_isInitialized = true;
            await LoadAsync().ConfigureAwait(false);
        }

        public async Task Refresh()
        {
            if (m_isInitialized)
            {
                await LoadAsync().ConfigureAwait(false);
            }
        }

        protected virtual void PropertiesChanged(object p_sender, PropertyChangedEventArgs p_args)
        {
            HasChanges = true;
        }

        private async void ApplyExecute()
        {
            foreach (var l_property in Properties.Where(p_property => p_property.IsChanged))
            {
                switch (l_property)
                {
                    case SelectProperty l_select:
                        UserLtxService.SetValue(l_select.Property, l_select.Value);
                        break;
                    case RangeProperty l_range:
                        // The invariant culture keeps a dot as the decimal separator: 0.5 is
                        // written as "0.5", not "0,5" under a Russian locale.
                        UserLtxService.SetValue(l_range.Property, l_range.Value.ToString(CultureInfo.InvariantCulture));
                        break;
                }

                // Properties of other types are marked unchanged without being written.
                l_property.IsChanged = false;
            }

            await UserLtxService.SaveAsync().ConfigureAwait(false);
            HasChanges = false;
        }

        private async Task LoadAsync()
        {
            var l_properties = new PropertyCollection(await new PropertyReader(Path.Combine(PathHelper.GamePath, Filename)).ReadAsync().ConfigureAwait(false));
            // Each load builds a fresh collection and subscribes to it before publishing it, then
            // resets HasChanges because the values now match the file.
            l_properties.PropertyChanged += PropertiesChanged;
            Properties = l_properties;
            HasChanges = false;
        }

        #endregion
    }
}
