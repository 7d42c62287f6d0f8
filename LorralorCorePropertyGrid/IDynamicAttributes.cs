namespace Lorralor.Core.PropertyGrid
{
    /// <summary>
    /// An object whose property attributes depend on its state: the grid calls SetAttributes before
    /// it reads the properties.
    /// </summary>
    public interface IDynamicAttributes
    {
        void SetAttributes();
    }
}
