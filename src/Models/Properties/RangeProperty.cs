/*
 * A double setting with bounds, step, decimal count and invert flag; nothing in this class clamps
 * Value into the range.
 */
namespace LostAlphaConfigurator.Models.Properties
{
    public class RangeProperty : BaseProperty<double>
    {
        public int DecimalCount { get; set; }

        public bool IsInvert { get; set; }

        public double Maximum { get; set; }

        public double Minimum { get; set; }

        public double Step { get; set; }
    }
}
