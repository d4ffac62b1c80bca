/*
 * Enumerations shared across the configurator: language choice, tab ids, log severity, detected
 * Windows version, mod view layout, graphics presets and the ids of save chunks.
 */
namespace LostAlphaConfigurator.Infrastructures
{
    public enum Language
    {
        English,
        Russian
    }

    public enum Tabs
    {
        LaunchTab,
        ModsTab,
        GameTab,
        GraphicsTab
    }

    /// <summary>
    /// Logger writes the member name in brackets, so renaming a member changes the log text.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Informative,
        Warning,
        Error
    }

    public enum WindowsVersion
    {
        Unsupported,
        Win7,
        Win8,
        Win81,
        Win10,
        Win102016
    }

    public enum ModViewType
    {
        List,
        Tiles
    }

    public enum Preset
    {
        Default,
        Minimum,
        Low,
        High,
        Extreme
    }

    /// <summary>
    /// X-Ray ALife save chunk ids
    /// </summary>
    public enum ChunkData
    {
        AlifeChunkData = 0,
        SpawnChunkData = 1,
        ObjectChunkData = 2,
        GameTimeChunkData = 5,
        RegistryChunkData = 9
    }
}
