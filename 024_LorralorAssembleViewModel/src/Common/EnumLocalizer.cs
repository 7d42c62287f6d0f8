namespace Lorralor.Assemble.ViewModel.Common
{
    /// <summary>
    /// Keys of the texts EnumLocalizer gives.
    /// </summary>
    public enum L
    {
        ErrorVersion_Text
    }

    /// <summary>
    /// The texts of keys, from the loaded resources (the key's name where they have none).
    /// </summary>
    public class EnumLocalizer
    {
        public static readonly EnumLocalizer Localizer = new EnumLocalizer();

        public string GetString(L key)
        {
            return Globals.GetResourceValue(key.ToString());
        }
    }
}
