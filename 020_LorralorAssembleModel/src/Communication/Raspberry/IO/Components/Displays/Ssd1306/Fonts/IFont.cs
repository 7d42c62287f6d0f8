namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Displays.Ssd1306.Fonts
{
    /// <summary>
    /// Represents a Font.
    /// </summary>
    public interface IFont
    {
        /// <summary>
        /// Gets the Font glyphs data.
        /// </summary>
        /// <returns>The Font glyphs.</returns>
        byte[][] GetData();
    }
}
