using System;
using System.Globalization;
using System.IO;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Common;

/// <summary>
/// A nullable double of the connectors. It holds a number (NullReason HasValue), a string
/// (NullReason String, which also counts as a value) or no value with the reason why. The default
/// value is null with reason Initial.
/// Serialized as the NullReason byte, followed by the double for a number or the string for a
/// string.
/// </summary>
[Serializable]
public struct DoubleN : ISerializeMfc, IEquatable<DoubleN>
{
	private double _value;

	private NullReasons _nullReason;

	private string _string;

	public DoubleN(double value)
	{
		_value = value;
		_nullReason = NullReasons.HasValue;
		_string = null;
	}

	public DoubleN(double? value)
		: this(value ?? 0d)
	{
		if (!value.HasValue) _nullReason = NullReasons.Initial;
	}

	public DoubleN(string value)
	{
		_value = 0d;
		_nullReason = NullReasons.String;
		_string = value ?? string.Empty;
	}

	private DoubleN(NullReasons nullReason)
	{
		_value = 0d;
		_nullReason = nullReason;
		_string = null;
	}

	/// <summary>
	/// The number; 0 when there is none.
	/// </summary>
	public double Value => _value;

	public bool HasValue => _nullReason == NullReasons.HasValue || _nullReason == NullReasons.String;

	public bool HasValueGT0 => _nullReason == NullReasons.HasValue && _value > 0d;

	public bool IsString => _nullReason == NullReasons.String;

	public NullReasons NullReason => _nullReason;

	private bool IsNumber => _nullReason == NullReasons.HasValue;

	public static DoubleN GetNull(NullReasons nullReason) => new DoubleN(nullReason);

	public static DoubleN Null(NullReasons nullReason) => new DoubleN(nullReason);

	/// <summary>
	/// A number written with either decimal separator gives a number, any other text a string, null
	/// gives null.
	/// </summary>
	public static DoubleN Parse(string value)
	{
		if (value == null) return new DoubleN(NullReasons.Initial);
		double d;
		if (double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return new DoubleN(d);
		return new DoubleN(value);
	}

	public double? ToNullableDouble() => IsNumber ? _value : (double?)null;

	public double GetValueOrDefault(double defaultValue) => IsNumber ? _value : defaultValue;

	public override string ToString() => ToString(CultureInfo.CurrentCulture);

	public string ToString(IFormatProvider provider)
	{
		if (IsString) return _string;
		return IsNumber ? _value.ToString(provider) : string.Empty;
	}

	public string ToString(string format)
	{
		if (IsString) return _string;
		return IsNumber ? _value.ToString(format) : string.Empty;
	}

	public void Serialize(SerializeMfc serializer, Stream stream)
	{
		stream.WriteByte((byte)_nullReason);
		if (IsNumber)
		{
			stream.Write(serializer.SerializeDouble(_value));
		}
		else if (IsString)
		{
			stream.Write(serializer.SerializeString(_string));
		}
	}

	public byte[] Serialize(SerializeMfc serializer)
	{
		using (MemoryTributary stream = new MemoryTributary())
		{
			Serialize(serializer, stream);
			return stream.ToArray();
		}
	}

	public void DeSerialize(SerializeMfc serializer, Stream stream)
	{
		int reason = stream.ReadByte();
		if (reason < 0) throw new EndOfStreamException("DoubleN");
		_nullReason = (NullReasons)reason;
		_value = IsNumber ? serializer.DeSerializeDouble(stream) : 0d;
		_string = IsString ? serializer.DeSerializeString(stream) ?? string.Empty : null;
	}

	public void DeSerialize(SerializeMfc serializer, byte[] bytes)
	{
		using (MemoryTributary stream = new MemoryTributary(bytes))
		{
			DeSerialize(serializer, stream);
		}
	}

	public bool Equals(DoubleN other)
	{
		if (_nullReason != other._nullReason) return false;
		if (IsNumber) return _value == other._value;
		return !IsString || _string == other._string;
	}

	public override bool Equals(object obj) => obj is DoubleN other && Equals(other);

	public override int GetHashCode() => IsNumber ? _value.GetHashCode() : IsString ? _string.GetHashCode() : _nullReason.GetHashCode();

	public static implicit operator DoubleN(double value) => new DoubleN(value);

	public static implicit operator DoubleN(NullReasons nullReason) => new DoubleN(nullReason);

	/// <summary>
	/// Makes (DoubleN)null mean a null value with reason Initial.
	/// </summary>
	public static implicit operator DoubleN(DummyClass value) => new DoubleN(NullReasons.Initial);

	public static explicit operator double(DoubleN value) => value._value;

	public static explicit operator int(DoubleN value) => (int)value._value;

	public static bool operator ==(DoubleN a, DoubleN b) => a.Equals(b);

	public static bool operator !=(DoubleN a, DoubleN b) => !a.Equals(b);

	public static bool operator <(DoubleN a, DoubleN b) => a.IsNumber && b.IsNumber && a._value < b._value;

	public static bool operator >(DoubleN a, DoubleN b) => a.IsNumber && b.IsNumber && a._value > b._value;

	public static bool operator <=(DoubleN a, DoubleN b) => a.IsNumber && b.IsNumber && a._value <= b._value;

	public static bool operator >=(DoubleN a, DoubleN b) => a.IsNumber && b.IsNumber && a._value >= b._value;

	public static DoubleN operator +(DoubleN a, DoubleN b) => a.IsNumber && b.IsNumber ? new DoubleN(a._value + b._value) : NotANumber(a, b);

	public static DoubleN operator -(DoubleN a, DoubleN b) => a.IsNumber && b.IsNumber ? new DoubleN(a._value - b._value) : NotANumber(a, b);

	public static DoubleN operator *(DoubleN a, DoubleN b) => a.IsNumber && b.IsNumber ? new DoubleN(a._value * b._value) : NotANumber(a, b);

	public static DoubleN operator /(DoubleN a, DoubleN b) => a.IsNumber && b.IsNumber ? new DoubleN(a._value / b._value) : NotANumber(a, b);

	/// <summary>
	/// The weekly time range a time-range connector holds (see TimeRange); an empty one when it
	/// holds none.
	/// </summary>
	public static TimeRange ToTimeRange(DoubleN value)
	{
		if (!value.IsNumber) return new TimeRange();
		long v = (long)value._value;
		return new TimeRange((int)(v / 100000000), (int)(v / 1000000 % 100), (int)(v / 10000 % 100), (int)(v / 100 % 100), (int)(v % 100));
	}

	public static string ToTimeRangeString(double value) => ToTimeRange(value).ToString();

	public static string ToTimeRangeTimeString(double value) => ToTimeRange(value).ToTimeString();

	/// <summary>
	/// Arithmetic with a null gives that null (the left one first); with a string, a conversion
	/// error.
	/// </summary>
	private static DoubleN NotANumber(DoubleN a, DoubleN b)
	{
		if (!a.HasValue) return a;
		if (!b.HasValue) return b;
		return new DoubleN(NullReasons.ConversionError);
	}
}

/// <summary>
/// Stands for the untyped null in (DoubleN)null: a cast from it gives a null DoubleN.
/// </summary>
public sealed class DummyClass
{
	private DummyClass()
	{
	}
}
