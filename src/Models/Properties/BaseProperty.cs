/*
 * Base for settings exposed as bindable properties. Description, IsChanged, Name and Render store
 * through BaseViewModel.Set, while Fps, GroupId and Property are plain auto-properties with no Set
 * call. RaiseProperties re-raises only Render here, and overrides such as SelectProperty's add
 * their own members.
 */
using LostAlphaConfigurator.ViewModels.Base;

namespace LostAlphaConfigurator.Models.Properties
{
    public abstract class BaseProperty : BaseViewModel
    {
        private string m_description;
        private bool m_isChanged;
        private string m_name;
        private int m_render;

        public string Description
        {
            get => m_description;
            set
            {
                Set(ref m_description, value);
            }
        }

        public uint Fps { get; set; }

        public uint GroupId { get; set; }

        public bool IsChanged
        {
            get => m_isChanged;
            set
            {
                Set(ref m_isChanged, value);
            }
        }

        public string Name
        {
            get => m_name;
            set
            {
                Set(ref m_name, value);
            }
        }

        public string Property { get; set; }

        public int Render
        {
            get => m_render;
            set
            {
                Set(ref m_render, value);
            }
        }

        protected BaseProperty()
        {

        }

        /// <summary>
        /// Virtual so that subclasses can re-raise more members; overrides should call the base to
        /// keep Render included.
        /// </summary>
        public virtual void RaiseProperties()
        {
            RaisePropertyChanged(nameof(Render));
        }
    }
}
