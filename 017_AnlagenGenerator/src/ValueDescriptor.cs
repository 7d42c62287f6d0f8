/// <summary>
/// Base of the value classes: holds the kind code that each subclass passes to its constructor
/// (13 object, 19 char, 24 nint, ...).
/// </summary>
internal abstract class ValueDescriptor
{
    private readonly int kind;

    protected ValueDescriptor(int kind)
    {
        this.kind = kind;
    }

    public int GetKind()
    {
        return this.kind;
    }
}
