namespace Lorralor.Assemble.Model.Common
{
    /// <summary>
    /// Module types with a fixed meaning: type 1 is the controller's own CPU module, which has no
    /// interface (AnyModulMfc gives it interface 65535).
    /// </summary>
    public enum ModulTypeIndex : ushort
    {
        CPU = 1
    }
}
