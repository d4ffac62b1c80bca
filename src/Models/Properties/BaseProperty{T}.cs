/*
 * Adds a typed Value to BaseProperty. When Set reports a change, the setter also marks IsChanged
 * and raises it again, while RaiseValueChanged raises Value without any assignment.
 */
using LostAlphaConfigurator.ViewModels.Base;

namespace LostAlphaConfigurator.Models.Properties
{
    public abstract class BaseProperty<T> : BaseProperty
    {
        private T m_value;

        public void RaiseValueChanged()
        {
            RaisePropertyChanged(nameof(Value));
        }

        protected BaseProperty()
        {

        }

        public T Value
        {
            get => m_value;
            set
            {
                if (Set(ref m_value, value))
                {
                    IsChanged = true;
                    RaisePropertyChanged(nameof(IsChanged));
                }
            }
        }
    }
}
