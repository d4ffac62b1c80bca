/*
 * Groups of rendering options, numbered from one: General 1 through Advanced 4.
 */
namespace LostAlphaConfigurator.Infrastructures.Data.Rendering
{
    public enum Groups
    {
        General = 1,
        Styling,
        Optimization,
        Advanced
    }
}
