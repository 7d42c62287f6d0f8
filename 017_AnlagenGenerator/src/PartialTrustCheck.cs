/*
 * Decides once, in the static constructor, whether the assembly holding LicenseAnchor allows
 * partially trusted callers, and caches that for IsPartiallyTrusted. Runtimes before version 4
 * give false. Otherwise AllowPartiallyTrustedCallersAttribute on the assembly sets the result. A
 * named attribute from SecurityCriticalAttribute's assembly can force false first, and any
 * exception also yields false.
 */
using System;
using System.Reflection;
using System.Security;

internal static class PartialTrustCheck
{
    private static readonly bool isPartiallyTrusted;

    private static bool DetectPartialTrust()
    {
        bool result;
        try
        {
            if (Environment.Version.Major < 4)
            {
                result = false;
            }
            else
            {
                Assembly assembly = typeof(LicenseAnchor).Assembly;
                Assembly assembly2 = typeof(SecurityCriticalAttribute).Assembly;
                bool flag = false;
                // Only attributes declared directly on the assembly are checked, since inherit is
                // false.
                object[] customAttributes = assembly.GetCustomAttributes(false);
                for (int i = 0; i < customAttributes.Length; i++)
                {
                    object obj = customAttributes[i];
                    if (obj is AllowPartiallyTrustedCallersAttribute)
                    {
                        flag = true;
                    }
                    else
                    {
                        Type type = obj.GetType();
                        // The named property is cast to byte, and any value other than 2 ends the
                        // scan with false, even if the partial-trust attribute was already seen.
                        if (type.Assembly == assembly2 && StringDecoder.Decode(908751159).Equals(type.FullName, StringComparison.Ordinal) && 2 != (byte)type.GetProperty(StringDecoder.Decode(908751192)).GetValue(obj, null))
                        {
                            result = false;
                            return result;
                        }
                    }
                }
                result = flag;
            }
        }
        catch
        {
            result = false;
        }
        return result;
    }

    static PartialTrustCheck()
    {
        // Computed once per process, so IsPartiallyTrusted is just a field read.
        isPartiallyTrusted = PartialTrustCheck.DetectPartialTrust();
    }

    public static bool IsPartiallyTrusted()
    {
        return isPartiallyTrusted;
    }

}
