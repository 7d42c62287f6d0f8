/*
 * Holds one char as a Variant of kind 19, the code TypeHelper gives char. CopyFrom takes the
 * source's attributes and then converts its value by switching on the source kind. Integer kinds
 * are cast to char, bool, object and string go through Convert.ToChar, and a CharValue is copied
 * directly. Clone returns a new CharValue with the same character and attributes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Permissions;

internal sealed class CharValue : Variant
{
    private char character;

    public CharValue()
        : base(19)
    {
    }

    public char GetCharacter()
    {
        return this.character;
    }

    public void SetCharacter(char value)
    {
        this.character = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override object Value()
    {
        return this.GetCharacter();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public override void Value(object value)
    {
        // Unlike CopyFrom's casts, Convert.ToChar checks the range, so a boxed int of 70000 throws
        // OverflowException instead of wrapping.
        this.SetCharacter(Convert.ToChar(value));
    }

    public override Variant CopyFrom(Variant source)
    {
        // Attributes are copied before the kind is checked, so a source of an unsupported kind
        // still leaves its attributes here when the exception is thrown.
        base.SetAttributes(source.GetAttributes());
        switch (source.GetKind())
        {
            case 0:
                this.SetCharacter((char)((UShortValue)source).GetValue());
                break;
            case 2:
                this.SetCharacter((char)((SByteValue)source).GetValue());
                break;
            case 3:
                // In an unchecked context the cast keeps the low 16 bits, so a UIntValue of 65601
                // (0x10041) becomes 'A' (0x41).
                this.SetCharacter((char)((UIntValue)source).GetValue());
                break;
            case 4:
                this.SetCharacter((char)((ShortValue)source).GetValue());
                break;
            case 6:
                this.SetCharacter(Convert.ToChar(((BoolValue)source).GetValue()));
                break;
            case 7:
                this.SetCharacter((char)((ByteValue)source).GetValue());
                break;
            case 13:
                this.SetCharacter(Convert.ToChar(((ObjectValue)source).GetValue()));
                break;
            case 14:
                // Convert.ToChar on a string needs exactly one character; null or any other length
                // throws.
                this.SetCharacter(Convert.ToChar(((StringValue)source).GetValue()));
                break;
            case 15:
                // The unsigned native value is narrowed to uint first, then to char.
                this.SetCharacter((char)(uint)((UIntPtrValue)source).GetValue());
                break;
            case 16:
                this.SetCharacter((char)((ULongValue)source).GetValue());
                break;
            case 17:
                this.SetCharacter((char)((IntValue)source).GetValue());
                break;
            case 19:
                this.SetCharacter(((CharValue)source).GetCharacter());
                break;
            case 23:
                this.SetCharacter((char)((LongValue)source).GetValue());
                break;
            case 24:
                this.SetCharacter((char)(int)((NativeIntValue)source).GetValue());
                break;
            default:
                // Float (21) and double (12) are among the kinds not accepted here.
                throw new ArgumentOutOfRangeException();
        }
        return this;
    }

    public override Variant Clone()
    {
        CharValue clone = new CharValue();
        clone.SetCharacter(this.character);
        clone.SetAttributes(base.GetAttributes());
        return clone;
    }
}
