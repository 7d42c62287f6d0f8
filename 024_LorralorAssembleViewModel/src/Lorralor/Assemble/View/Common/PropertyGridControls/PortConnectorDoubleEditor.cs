namespace Lorralor.Assemble.View.Common.PropertyGridControls
{
    /// <summary>
    /// Base type of the designer's own property grid editors (the second argument of their
    /// EditorAttribute).
    /// </summary>
    public abstract class ExtendedPorpertyValueEditor
    {
    }

    /// <summary>
    /// The property grid editor of a port connector that holds a number.
    /// </summary>
    public class PortConnectorDoubleEditor : ExtendedPorpertyValueEditor
    {
    }
}
