internal static class DebugState
{
    /// <summary>
    /// True while a debugger is attached to the process.
    /// </summary>
    public static bool IsEnabled()
    {
        return System.Diagnostics.Debugger.IsAttached;
    }
}
