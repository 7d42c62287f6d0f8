/// <summary>
/// A value of one kind with attribute flags; subclasses read and write it boxed, convert from
/// another Variant in CopyFrom and copy themselves in Clone.
/// </summary>
internal abstract class Variant : ValueDescriptor
{
    private int attributes;

    protected Variant(int kind)
        : base(kind)
    {
    }

    public int GetAttributes()
    {
        return this.attributes;
    }

    public void SetAttributes(int value)
    {
        this.attributes = value;
    }

    public abstract object Value();

    public abstract void Value(object value);

    public abstract Variant CopyFrom(Variant source);

    public abstract Variant Clone();
}
