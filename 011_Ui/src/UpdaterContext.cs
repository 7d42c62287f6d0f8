/*
 * Holds two process-wide AutoUpdater instances, each created when the type initializes and
 * replaceable through its setter, so every caller shares the last one set.
 */
using AutoUpdaterDotNET;

public static class UpdaterContext
{
    private static AutoUpdater primary = new AutoUpdater();
    private static AutoUpdater secondary = new AutoUpdater();

    public static AutoUpdater GetPrimary()
    {
        return primary;
    }

    public static void SetPrimary(AutoUpdater value)
    {
        primary = value;
    }

    public static AutoUpdater GetSecondary()
    {
        return secondary;
    }

    public static void SetSecondary(AutoUpdater value)
    {
        secondary = value;
    }
}
