/*
 * Abstract base that adds an optional target Type to ValueDescriptor's kind. Subclasses must
 * provide boxed get and set through Value and an equality check against another TypedValue.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

internal abstract class TypedValue : ValueDescriptor
{
    private Type targetType;

    public abstract object Value();

    public abstract void Value(object value);

    public abstract bool IsEqualTo(TypedValue other);

    public TypedValue(int kind)
        : base(kind)
    {
    }

    public Type GetTargetType()
    {
        return this.targetType;
    }

    public void SetTargetType(Type value)
    {
        this.targetType = value;
    }

}
