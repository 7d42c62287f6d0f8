using System;
using System.Collections.Generic;
using System.Linq;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;


namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// enthält die nach x sortierten Skalenwerte
    /// </summary>
    public class ScaleValueList : ISerializableList
    {
        /// <summary>Scalewerte</summary>
        public ScaleValue[] Values;

        /// <summary> Für Performanceditteln nur neu bestimmen wenn notwendig</summary>
        ScaleValue oXPValIdx;
        /// <summary> Für Performanceditteln nur neu bestimmen wenn notwendig</summary>
        ScaleValue oXPValIdx1;
        /// <summary> Für Performanceditteln nur neu bestimmen wenn notwendig</summary>
        double dYValue;

        /// <summary>
        /// neue Scalevaluelist
        /// </summary>
        public ScaleValueList()
        {
            // Starts empty rather than null so Count, Contains and the searches work before any
            // value is added.
            Values = new ScaleValue[0];
        }

        /// <summary>returns this as an array of objects</summary>
        public System.Array Array
        {
            get { return Values; }
        }

        /// <summary>Gets the number of elements actually contained in the list</summary>
        public uint Count
        {
            get
            {
                return (uint)Values.Length;
            }
        }

        /// <summary>gibt true wenn der x-Wert in den Skalenwerten enthalten ist</summary>
        public bool Contains(double x)
        {
            // Linear scan with exact double equality; a value that differs only by rounding is not
            // found.
            for (int i = 0; i < Count; i++)
            {
                if (Values[i].X == x)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// fügt eine neue Skalierung nach der Sortierung ein
        /// </summary>
        public void InsertNew(ScaleValue newScaleValue)
        {
            int i;
            int iOldLength = Values.Length;
            int iNewLength = Values.Length + 1;
            ScaleValue[] newValues = new ScaleValue[Values.Length + 1];

            // Copies entries while the new X is larger, so the new value goes before the first
            // entry with equal or larger X; the list stays sorted by X and duplicates of an X are
            // kept, the new one first. Example: X 1, 3, 5 with new X 3 gives 1, 3(new), 3, 5.
            for (i = 0; (i < iOldLength) && (newScaleValue.X > Values[i].X); i++)
            {
                newValues[i] = Values[i];
            }

            newValues[i] = newScaleValue;
            i++;

            // The remaining old entries shift up by one, so index i takes Values[i - 1].
            for (; i < iNewLength; i++)
            {
                newValues[i] = Values[i - 1];
            }
            Values = newValues;

            // Für Performanceditteln nur neu bestimmen wenn notwendig 
            oXPValIdx = null;
            // The cached segment may point to values that moved or no longer bracket correctly, so
            // it is cleared and the next conversion searches again.
            oXPValIdx1 = null;
        }

        /// <summary>
        /// löscht den Skalenwert an der angegebenen Stelle
        /// </summary>
        public void RemoveAt(int iRemove)
        {
            // Out-of-range indexes are ignored silently instead of throwing.
            if (iRemove >= Values.Length || iRemove < 0)
                return;

            ScaleValue[] newValues = new ScaleValue[Values.Length - 1];

            for (int i = 0; i < iRemove; i++)
                newValues[i] = Values[i];

            for (int i = iRemove, iNewLength = newValues.Length; i < iNewLength; i++)
                newValues[i] = Values[i + 1];

            Values = newValues;

            // Für Performanceditteln nur neu bestimmen wenn notwendig 
            oXPValIdx = null;
            // Clears the cached segment because the removed value may have been one of its
            // endpoints.
            oXPValIdx1 = null;
        }

        /// <summary>Create a new ScaleValueList with the specified length. All elements are initialized with a failure value.</summary>
        public void Create(int iLength)
        {
            // Every entry holds double.MaxValue for X and Y until the caller sets real values;
            // conversions within the normal range find no segment while these remain.
            Values = new ScaleValue[iLength];
            for (int i = 0; i < iLength; i++)
                Values[i] = new ScaleValue(double.MaxValue, double.MaxValue);

            // Für Performanceditteln nur neu bestimmen wenn notwendig 
            oXPValIdx = null;
            oXPValIdx1 = null;
        }

        #region ConvertLine

        /// <summary>convert a value according to the linedescription in the scaleValue (interpolation of a line between 2 points from the scalevalue-list)</summary>
        public DoubleN ConvertLine(double dInput, byte iDecimalPlaces)
        {
            // Reuses the last found segment while the input still lies within it, inclusive at
            // both ends, avoiding a new search for repeated nearby readings.
            if (oXPValIdx == null || oXPValIdx.X > dInput || oXPValIdx1.X < dInput)
            {
                if (FindScaleValuesX(dInput) == false)
                {
                    // Input outside the table's X range, or fewer than two values, gives a
                    // ConvertError null value instead of extrapolating.
                    return NullReasons.ConversionError;
                }
            }

            // Interpolates linearly between the two bracketing points. Example: points (0, 10) and
            // (10, 30) with input 5 give 20.
            return MathMfc.ConvertLinear(dInput, oXPValIdx.X, oXPValIdx1.X, oXPValIdx.Y, oXPValIdx1.Y, iDecimalPlaces);
        }

        /// <summary>convert a value according to the linedescription in the scaleValue (interpolation of a line between 2 points from the scalevalue-list)</summary>
        public DoubleN ConvertLine(double dInput)
        {
            if (oXPValIdx == null || oXPValIdx.X > dInput || oXPValIdx1.X < dInput)
            {
                if (FindScaleValuesX(dInput) == false)
                {
                    return NullReasons.ConversionError;
                }
            }

            return MathMfc.ConvertLinear(dInput, oXPValIdx.X, oXPValIdx1.X, oXPValIdx.Y, oXPValIdx1.Y);
        }

        /// <summary>convert a value according to the table with rounding</summary>
        public DoubleN ConvertValue(double dInput, byte iDecimalPlaces)
        {
            // Uses strict comparisons, so an input exactly on a cached endpoint searches again;
            // the cached rounded Y is reused only strictly inside the segment.
            if (oXPValIdx == null || oXPValIdx.X >= dInput || oXPValIdx1.X <= dInput)
            {
                if (FindScaleValuesX(dInput) == false)
                {
                    return NullReasons.ConversionError;
                }
                // Table lookup returns the lower point's Y of the segment without interpolating,
                // rounded once and kept in dYValue for later calls in the same segment.
                dYValue = MathMfc.Round(oXPValIdx.Y, iDecimalPlaces);
            }
            return dYValue;
        }

        /// <summary>Search for the endpoints of the linear description (look into that list after the 2 scalevalue point between two x is)</summary>
        bool FindScaleValuesX(double b)
        {
            // Stops at the second-to-last index because each step compares a pair; with fewer than
            // two values the loop does not run and the search fails.
            for (int i = 0; i <= Values.Length - 2; i++)
            {
                // Takes the first segment that contains the input, ends included, so a value equal
                // to a shared point uses the lower segment.
                if (Values[i].X <= b && Values[i + 1].X >= b)
                {
                    oXPValIdx = Values[i];
                    oXPValIdx1 = Values[i + 1];
                    return true;
                }
            }
            return false;
        }

        /// <summary>convert a value according to the linedescription in the scaleValue (interpolation of a line between 2 points from the scalevalue-list)</summary>
        public double? ConvertLineY(double dInput, byte iDecimalPlaces)
        {
            // Inverse conversion from Y to X; it shares the cached segment with the X conversions,
            // so the cache test checks Y bounds here.
            if (oXPValIdx == null || oXPValIdx.Y > dInput || oXPValIdx1.Y < dInput)
            {
                if (FindScaleValuesY(dInput) == false)
                {
                    // Returns a plain null instead of a ConvertError value, unlike the X
                    // conversions.
                    return null;
                }
            }

            // Swaps the roles of X and Y to interpolate back. Example: points (0, 10) and (10, 30)
            // with input 20 give 5.
            return MathMfc.ConvertLinear(dInput, oXPValIdx.Y, oXPValIdx1.Y, oXPValIdx.X, oXPValIdx1.X, iDecimalPlaces);
        }

        /// <summary>Search for the endpoints of the linear description (look into that list after the 2 scalevalue point between two y is)</summary>
        bool FindScaleValuesY(double b)
        {
            // Finds the first pair whose Y values enclose the input in ascending order; a segment
            // with falling Y never matches.
            for (int i = 0; i <= Values.Length - 2; i++)
            {
                if (Values[i].Y <= b && Values[i + 1].Y >= b)
                {
                    oXPValIdx = Values[i];
                    oXPValIdx1 = Values[i + 1];
                    return true;
                }
            }
            return false;
        }

        /// <summary>gibt true wenn der Wert In einem beliebigen in Polygon (x,y) ist</summary>		
        public bool IsInPolygon(double pointX, double pointY)
        {
            IEnumerable<double> ncp =
                Values
                .Skip(1)
                .Select((point, i) => (point.X - Values[i].X) * (pointY - Values[i].Y) - (point.Y - Values[i].Y) * (pointX - Values[i].X))
                ;

            IEnumerator<double> direc = ncp.GetEnumerator();
            if (ncp.Any(p => p != 0))
            {
                return true;
            }
            double lastValue = direc.Current;
            int counter = ncp.Count();
            direc.MoveNext();
            do
            {
                if (direc.Current - lastValue < 0)
                    return false;
                lastValue = direc.Current;
            }
            while (direc.MoveNext());
            return true;
        }

        /// <summary>Gibt min und max in den jeweiligen out parametern heraus</summary>
        public void GetMinMax(out double dMinX, out double dMaxX, out double dMinY, out double dMaxY)
        {
            // Starts from the int range rather than the double range, so points outside about plus
            // or minus 2.1 billion on one side can leave a bound at the start value; with an empty
            // list the outputs stay at int.MaxValue and int.MinValue.
            dMinX = int.MaxValue;
            dMaxX = int.MinValue;

            dMinY = int.MaxValue;
            dMaxY = int.MinValue;

            for (int i = 0; i < Values.Length; i++)
            {
                if (Values[i].X < dMinX)
                {
                    dMinX = Values[i].X;
                }
                if (Values[i].X > dMaxX)
                {
                    dMaxX = Values[i].X;
                }
                if (Values[i].Y < dMinY)
                {
                    dMinY = Values[i].Y;
                }
                if (Values[i].Y > dMaxY)
                {
                    dMaxY = Values[i].Y;
                }
            }
        }

        #endregion
    }
}
