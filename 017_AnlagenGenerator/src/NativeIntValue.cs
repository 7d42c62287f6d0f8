/*
 * Holds a native-sized integer as a Variant of kind 24. CopyFrom copies the source's attributes,
 * then converts by source kind: integers are widened, floating values are truncated through long,
 * a string is parsed, and pointer and object values are taken directly. Clone returns a new
 * instance with the same value and attributes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Permissions;

internal sealed class NativeIntValue : Variant
{
    private nint value;

    public NativeIntValue()
        : base(24)
    {
    }

    public nint GetValue()
    {
        return this.value;
    }

    public void SetValue(nint value)
    {
        this.value = value;
    }

    public override Variant Clone()
    {
        NativeIntValue clone = new NativeIntValue();
        clone.SetValue(this.value);
        clone.SetAttributes(base.GetAttributes());
        return clone;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override object Value()
    {
        return this.GetValue();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override void Value(object value)
    {
        // Unboxing needs a boxed nint exactly; a boxed int or long throws InvalidCastException.
        this.SetValue((nint)value);
    }

    public override Variant CopyFrom(Variant source)
    {
        // Attributes are set before the kind switch, so they stay changed even when the kind is
        // rejected.
        base.SetAttributes(source.GetAttributes());
        switch (source.GetKind())
        {
            case 0:
                this.SetValue((IntPtr)(int)((UShortValue)source).GetValue());
                break;
            case 1:
            {
                PointerValue pointer = (PointerValue)source;
                this.SetValue(pointer.GetValue());
                break;
            }
            case 2:
                this.SetValue((IntPtr)(int)((SByteValue)source).GetValue());
                break;
            case 3:
                // The value is widened through long, so a uint above int.MaxValue, such as
                // 3000000000, keeps its positive value.
                this.SetValue((IntPtr)(long)((UIntValue)source).GetValue());
                break;
            case 4:
                this.SetValue((IntPtr)(int)((ShortValue)source).GetValue());
                break;
            case 7:
                this.SetValue((IntPtr)(int)((ByteValue)source).GetValue());
                break;
            case 12:
                // The double-to-long cast truncates toward zero: 2.9 becomes 2, and -2.9 becomes
                // -2.
                this.SetValue((IntPtr)(long)((DoubleValue)source).GetValue());
                break;
            case 13:
                // This is an unbox, so the stored object must be a boxed nint.
                this.SetValue((nint)((ObjectValue)source).GetValue());
                break;
            case 14:
                // Convert.ToInt64 parses the text, so "42" gives 42, and a null string gives 0.
                this.SetValue(new IntPtr(Convert.ToInt64(((StringValue)source).GetValue())));
                break;
            case 16:
                this.SetValue((IntPtr)(long)((ULongValue)source).GetValue());
                break;
            case 17:
                this.SetValue((IntPtr)((IntValue)source).GetValue());
                break;
            case 21:
                this.SetValue((IntPtr)(long)((FloatValue)source).GetValue());
                break;
            case 23:
                this.SetValue((IntPtr)((LongValue)source).GetValue());
                break;
            case 24:
                this.SetValue(((NativeIntValue)source).GetValue());
                break;
            default:
                // Char (19), bool (6) and unsigned native (15) are among the kinds rejected here.
                throw new ArgumentOutOfRangeException();
        }
        return this;
    }

}
