/// <summary>
/// Holds any object as a Variant of kind 13. CopyFrom accepts a source of any kind by storing its
/// Value() result. Clone copies the reference and the attributes into a new instance.
/// </summary>
internal sealed class ObjectValue : Variant
{
    private object value;

    public ObjectValue()
        : base(13)
    {
    }

    public object GetValue()
    {
        return this.value;
    }

    public void SetValue(object value)
    {
        this.value = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override object Value()
    {
        return this.GetValue();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override void Value(object value)
    {
        this.SetValue(value);
    }

    public override Variant CopyFrom(Variant source)
    {
        base.SetAttributes(source.GetAttributes());
        // There is no kind switch; each source's Value() is stored as it comes, so value types
        // arrive boxed.
        this.SetValue(source.Value());
        return this;
    }

    public override Variant Clone()
    {
        ObjectValue clone = new ObjectValue();
        clone.SetValue(this.value);
        clone.SetAttributes(base.GetAttributes());
        return clone;
    }

}
