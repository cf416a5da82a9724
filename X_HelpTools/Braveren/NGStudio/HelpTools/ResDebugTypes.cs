namespace Braveren.NGStudio.HelpTools
{
    /// <summary>
    /// The user and level under which MTBFTools writes its ResDebug lines.
    /// </summary>
    public enum AvbResDebugMessagewhen : uint
    {
        AVB_RESDEBUG_ALWAYS = 0
    }

    public enum AvbResDebugMessageType : uint
    {
        AVB_RESDEBUG_TOOLS = 0
    }
}
