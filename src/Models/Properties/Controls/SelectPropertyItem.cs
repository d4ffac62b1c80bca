/*
 * One option in a SelectProperty's Items list, holding two strings given at construction that can
 * still be set afterwards.
 */
namespace LostAlphaConfigurator.Models.Properties.Controls
{
    public class SelectPropertyItem
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public SelectPropertyItem(string p_name, string p_value)
        {
            Name = p_name;
            Value = p_value;
        }
    }
}
