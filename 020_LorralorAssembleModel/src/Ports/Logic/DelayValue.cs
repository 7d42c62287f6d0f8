using System;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// One input value of a delay port: the value, the time it is due at the output (its input
    /// time plus the delay) and the smallest and largest value from it to the newest value in the
    /// queue, which the queue keeps up to date.
    /// </summary>
    public class DelayValue
    {
        public DoubleN Value;
        public long TicksIn;
        public long TicksOut;
        public DoubleN Min;
        public DoubleN Max;

        /// <summary>
        /// invokeTicks is the time of the previous input and is moved on to this input's time.
        /// </summary>
        public DelayValue(DoubleN value, long delayTicks, ref long invokeTicks, long inputTicks)
        {
            Value = value;
            TicksIn = inputTicks;
            TicksOut = inputTicks + delayTicks;
            Min = value;
            Max = value;
            invokeTicks = Math.Max(invokeTicks, DateTime.Now.Ticks);
        }
    }
}
