/*
 * Selectable colour themes for the interface, valued 0 to 2 in declaration order.
 */
namespace LostAlphaConfigurator.Infrastructures.UI
{
    public enum Theme
    {
        Blue,
        Light,
        Dark
    }
}
