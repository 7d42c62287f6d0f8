/*
 * Contract for any control exposing a readable and writable Setting.
 */
namespace LANRERO.Generator.Model.Classes
{
    public interface IOptionControl
    {
        Setting Setting { get; set; }
    }
}
