/*
 * Empty logging hook; [Conditional("DEBUG")] removes its calls from builds without DEBUG.
 */
using System.Diagnostics;

internal sealed class DebugLog
{
    [Conditional("DEBUG")]
    public static void Write(string message)
    {
    }

}
