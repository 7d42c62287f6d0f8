using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// The values a delay port holds back, oldest first. Each value's Min and Max cover it and all
    /// newer values, so the head's Min and Max are those of the whole window.
    /// </summary>
    public class DelayValueQueue : IDisposable
    {
        private readonly List<DelayValue> values = new List<DelayValue>();

        /// <summary>
        /// The delay in ticks.
        /// </summary>
        public long DelayTicks = 1;

        public DelayValueQueue(PortBaseMfc port)
        {
        }

        public int Count
        {
            get { return values.Count; }
        }

        /// <summary>
        /// The share of the held values, in percent, that are not empty; 100 for an empty queue.
        /// </summary>
        public DoubleN Quality
        {
            get
            {
                if (values.Count == 0)
                    return 100d;
                int valued = 0;
                foreach (DelayValue v in values)
                {
                    if (v.Value.HasValue)
                        valued++;
                }
                return MathMfc.Round(100d * valued / values.Count, 0);
            }
        }

        public DelayValue Peek()
        {
            return values.Count > 0 ? values[0] : null;
        }

        public void Enqueue(DelayValue value)
        {
            foreach (DelayValue v in values)
                Widen(v, value.Value);
            values.Add(value);
        }

        public DelayValue Dequeue()
        {
            if (values.Count == 0)
                return null;
            DelayValue value = values[0];
            values.RemoveAt(0);
            return value;
        }

        /// <summary>
        /// Drops the newest value and returns the output time of the one now newest (0 when the
        /// queue is empty).
        /// </summary>
        public long RemoveLast()
        {
            if (values.Count > 0)
                values.RemoveAt(values.Count - 1);
            for (int i = values.Count - 1; i >= 0; i--)
            {
                values[i].Min = values[i].Value;
                values[i].Max = values[i].Value;
                for (int j = i + 1; j < values.Count; j++)
                    Widen(values[i], values[j].Value);
            }
            return values.Count > 0 ? values[values.Count - 1].TicksOut : 0L;
        }

        private static void Widen(DelayValue v, DoubleN value)
        {
            if (!value.HasValue || value.IsString)
                return;
            if (!v.Min.HasValue || value < v.Min)
                v.Min = value;
            if (!v.Max.HasValue || value > v.Max)
                v.Max = value;
        }

        /// <summary>
        /// The mean of the held values with a value; NaN (nothing to write) for an empty queue.
        /// </summary>
        public DoubleN ComputeAvg(byte decimals)
        {
            if (values.Count == 0)
                return double.NaN;
            double sum = 0;
            int n = 0;
            foreach (DelayValue v in values)
            {
                if (v.Value.HasValue && !v.Value.IsString)
                {
                    sum += v.Value.Value;
                    n++;
                }
            }
            if (n == 0)
                return NullReasons.NoValue;
            return MathMfc.Round(sum / n, decimals);
        }

        /// <summary>
        /// The previous average moved towards the newest value by the share rst (0 to 1).
        /// </summary>
        public DoubleN ComputeAvgDamp(byte decimals, double rst, DoubleN lastAvg)
        {
            DelayValue newest = values.Count > 0 ? values[values.Count - 1] : null;
            if (newest == null || !newest.Value.HasValue || newest.Value.IsString)
                return lastAvg.HasValue ? lastAvg : (DoubleN)double.NaN;
            if (!lastAvg.HasValue || lastAvg.IsString)
                return MathMfc.Round(newest.Value.Value, decimals);
            return MathMfc.Round(lastAvg.Value + rst * (newest.Value.Value - lastAvg.Value), decimals);
        }

        public void Reset()
        {
            values.Clear();
        }

        public void Dispose()
        {
            values.Clear();
        }
    }
}
