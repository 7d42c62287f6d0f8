/*
 * Holds five integer layout settings with defaults: opacity 255, font size 12, DPI 96, line
 * spacing 10 and padding 4. Each setting is read and written through a same-named method pair.
 * Equality compares all five values, and the hash folds them in the same order. Default() returns
 * one shared static instance, so a setter called on it changes the default every caller sees.
 */
using System;

internal sealed class Dimensions : IEquatable<Dimensions>
{
    private static readonly Dimensions defaultInstance = new Dimensions();

    private int opacity = 255;

    private int fontSize = 12;

    private int dpi = 96;

    private int lineSpacing = 10;

    private int padding = 4;

    public Dimensions()
    {
    }

    public int Opacity()
    {
        return this.opacity;
    }

    public void Opacity(int value)
    {
        this.opacity = value;
    }

    public int FontSize()
    {
        return this.fontSize;
    }

    public void FontSize(int value)
    {
        this.fontSize = value;
    }

    public int Dpi()
    {
        return this.dpi;
    }

    public void Dpi(int value)
    {
        this.dpi = value;
    }

    public int LineSpacing()
    {
        return this.lineSpacing;
    }

    public void LineSpacing(int value)
    {
        this.lineSpacing = value;
    }

    public int Padding()
    {
        return this.padding;
    }

    public void Padding(int value)
    {
        this.padding = value;
    }

    public static Dimensions Default()
    {
        return defaultInstance;
    }

    public override bool Equals(object other)
    {
        return AreEqual(this, other as Dimensions);
    }

    public bool Equals(Dimensions other)
    {
        return AreEqual(this, other);
    }

    public static bool AreEqual(Dimensions left, Dimensions right)
    {
        // The reference check covers both-null and same-instance cases; after it, a single null
        // means unequal.
        if ((object)left == (object)right)
        {
            return true;
        }
        if (left == null || right == null)
        {
            return false;
        }
        return left.Opacity() == right.Opacity() && left.FontSize() == right.FontSize() && left.Dpi() == right.Dpi() && left.LineSpacing() == right.LineSpacing() && left.Padding() == right.Padding();
    }

    public override int GetHashCode()
    {
        // Each field is folded in with a multiply-and-add in the order AreEqual compares them, so
        // objects equal under AreEqual get the same hash.
        return unchecked((((-8832819 + this.Opacity().GetHashCode()) * -1521134295 + this.FontSize().GetHashCode()) * -1521134295 + this.Dpi().GetHashCode()) * -1521134295 + this.LineSpacing().GetHashCode()) * -1521134295 + this.Padding().GetHashCode();
    }

}
