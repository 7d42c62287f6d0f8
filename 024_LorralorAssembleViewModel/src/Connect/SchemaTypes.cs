/*
 * Byte-backed schema kinds, with values 1 to 3 and then Overview at 10.
 */
namespace Lorralor.Assemble.ViewModel.Connect
{
    public enum SchemaTypes : byte
    {
        ControlSystem = 1,
        Template = 2,
        FunctionBlock = 3,
        Overview = 10
    }
}
