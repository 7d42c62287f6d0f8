namespace Lorralor.Assemble.ViewModel.Connect
{
    /// <summary>
    /// The name and file of a schema as lists show it while the schema itself is not loaded.
    /// </summary>
    public class SchemaDisplayNameObject
    {
        public string DisplayName { get; set; }
        public string FileName { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
