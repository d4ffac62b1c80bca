/*
 * Groups BaseProperty items under a GroupId; GroupId and IsExpanded are plain auto-properties with
 * no Set call.
 */
using LostAlphaConfigurator.Collections;
using LostAlphaConfigurator.ViewModels.Base;

namespace LostAlphaConfigurator.Models.Properties
{
    public class PropertyGroup : BaseViewModel
    {
        public uint GroupId { get; set; }

        public bool IsExpanded { get; set; }

        public ItemsChangeObservableCollection<BaseProperty> Items { get; set; }
    }
}
