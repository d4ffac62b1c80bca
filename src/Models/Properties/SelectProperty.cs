/*
 * A string setting chosen from Items. RaiseProperties re-raises Render through the base, then
 * Items, Value and Fps, which covers Fps even though its own setter raises nothing.
 */
using System.Collections.Generic;
using LostAlphaConfigurator.Models.Properties.Controls;

namespace LostAlphaConfigurator.Models.Properties
{
    public class SelectProperty : BaseProperty<string>
    {
        public List<SelectPropertyItem> Items { get; set; }

        public override void RaiseProperties()
        {
            base.RaiseProperties();
            RaisePropertyChanged(nameof(Items));
            RaisePropertyChanged(nameof(Value));
            RaisePropertyChanged(nameof(Fps));
        }
    }
}
