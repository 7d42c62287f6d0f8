/// <summary>
/// Resettable source of values; HasValue tells whether GetValue has one to give.
/// </summary>
internal interface IValueSource
{
    void Reset();

    bool HasValue();

    object GetValue();
}
