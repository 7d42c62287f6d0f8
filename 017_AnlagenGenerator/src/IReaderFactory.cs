/// <summary>
/// Factory contract whose CreateReader returns an IValueSource to read values from.
/// </summary>
internal interface IReaderFactory
{
    IValueSource CreateReader();
}
