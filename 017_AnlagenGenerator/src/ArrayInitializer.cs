/*
 * Fills an array from a field handle's static data through RuntimeHelpers, first reading the
 * field's metadata token when DebugState is enabled.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

internal static class ArrayInitializer
{
    public static void InitializeArray(Array array, RuntimeFieldHandle fieldHandle)
    {
        if (DebugState.IsEnabled())
        {
            FieldInfo.GetFieldFromHandle(fieldHandle).MetadataToken.ToString();
        }
        RuntimeHelpers.InitializeArray(array, fieldHandle);
    }

}
