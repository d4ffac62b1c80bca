/*
 * Base for view models: it raises PropertyChanged, and Set assigns a backing field only when the
 * new value differs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LostAlphaConfigurator.ViewModels.Base
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string p_propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p_propertyName));
        }

        /// <summary>
        /// Returns false with no event when the values are equal under the default comparer;
        /// CallerMemberName supplies the calling property's name.
        /// </summary>
        protected bool Set<T>(ref T p_field, T p_value, [CallerMemberName] string p_propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(p_field, p_value))
            {
                return false;
            }

            p_field = p_value;
            RaisePropertyChanged(p_propertyName);
            return true;
        }
    }
}
