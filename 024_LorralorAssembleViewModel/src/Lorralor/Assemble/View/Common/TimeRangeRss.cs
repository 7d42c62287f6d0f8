using System.Collections.Generic;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.View.Common
{
    /// <summary>
    /// The weekly schedule of a time-range port as the editors show it: four time ranges a weekday
    /// (Monday1 ... Sunday4), each with a flag whether it is in use. A slot not in use holds an
    /// empty range.
    /// </summary>
    public class TimeRangeRss
    {
        private readonly TimeRange[] slots = new TimeRange[28];
        private readonly bool[] active = new bool[28];

        public TimeRangeRss()
        {
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = new TimeRange();
            }
        }

        public TimeRange Monday1 { get => slots[0]; set => slots[0] = value; }
        public TimeRange Monday2 { get => slots[1]; set => slots[1] = value; }
        public TimeRange Monday3 { get => slots[2]; set => slots[2] = value; }
        public TimeRange Monday4 { get => slots[3]; set => slots[3] = value; }
        public TimeRange Tuesday1 { get => slots[4]; set => slots[4] = value; }
        public TimeRange Tuesday2 { get => slots[5]; set => slots[5] = value; }
        public TimeRange Tuesday3 { get => slots[6]; set => slots[6] = value; }
        public TimeRange Tuesday4 { get => slots[7]; set => slots[7] = value; }
        public TimeRange Wednesday1 { get => slots[8]; set => slots[8] = value; }
        public TimeRange Wednesday2 { get => slots[9]; set => slots[9] = value; }
        public TimeRange Wednesday3 { get => slots[10]; set => slots[10] = value; }
        public TimeRange Wednesday4 { get => slots[11]; set => slots[11] = value; }
        public TimeRange Thursday1 { get => slots[12]; set => slots[12] = value; }
        public TimeRange Thursday2 { get => slots[13]; set => slots[13] = value; }
        public TimeRange Thursday3 { get => slots[14]; set => slots[14] = value; }
        public TimeRange Thursday4 { get => slots[15]; set => slots[15] = value; }
        public TimeRange Friday1 { get => slots[16]; set => slots[16] = value; }
        public TimeRange Friday2 { get => slots[17]; set => slots[17] = value; }
        public TimeRange Friday3 { get => slots[18]; set => slots[18] = value; }
        public TimeRange Friday4 { get => slots[19]; set => slots[19] = value; }
        public TimeRange Saturday1 { get => slots[20]; set => slots[20] = value; }
        public TimeRange Saturday2 { get => slots[21]; set => slots[21] = value; }
        public TimeRange Saturday3 { get => slots[22]; set => slots[22] = value; }
        public TimeRange Saturday4 { get => slots[23]; set => slots[23] = value; }
        public TimeRange Sunday1 { get => slots[24]; set => slots[24] = value; }
        public TimeRange Sunday2 { get => slots[25]; set => slots[25] = value; }
        public TimeRange Sunday3 { get => slots[26]; set => slots[26] = value; }
        public TimeRange Sunday4 { get => slots[27]; set => slots[27] = value; }

        public bool IsActivMonday1 { get => active[0]; set => active[0] = value; }
        public bool IsActivMonday2 { get => active[1]; set => active[1] = value; }
        public bool IsActivMonday3 { get => active[2]; set => active[2] = value; }
        public bool IsActivMonday4 { get => active[3]; set => active[3] = value; }
        public bool IsActivTuesday1 { get => active[4]; set => active[4] = value; }
        public bool IsActivTuesday2 { get => active[5]; set => active[5] = value; }
        public bool IsActivTuesday3 { get => active[6]; set => active[6] = value; }
        public bool IsActivTuesday4 { get => active[7]; set => active[7] = value; }
        public bool IsActivWednesday1 { get => active[8]; set => active[8] = value; }
        public bool IsActivWednesday2 { get => active[9]; set => active[9] = value; }
        public bool IsActivWednesday3 { get => active[10]; set => active[10] = value; }
        public bool IsActivWednesday4 { get => active[11]; set => active[11] = value; }
        public bool IsActivThursday1 { get => active[12]; set => active[12] = value; }
        public bool IsActivThursday2 { get => active[13]; set => active[13] = value; }
        public bool IsActivThursday3 { get => active[14]; set => active[14] = value; }
        public bool IsActivThursday4 { get => active[15]; set => active[15] = value; }
        public bool IsActivFriday1 { get => active[16]; set => active[16] = value; }
        public bool IsActivFriday2 { get => active[17]; set => active[17] = value; }
        public bool IsActivFriday3 { get => active[18]; set => active[18] = value; }
        public bool IsActivFriday4 { get => active[19]; set => active[19] = value; }
        public bool IsActivSaturday1 { get => active[20]; set => active[20] = value; }
        public bool IsActivSaturday2 { get => active[21]; set => active[21] = value; }
        public bool IsActivSaturday3 { get => active[22]; set => active[22] = value; }
        public bool IsActivSaturday4 { get => active[23]; set => active[23] = value; }
        public bool IsActivSunday1 { get => active[24]; set => active[24] = value; }
        public bool IsActivSunday2 { get => active[25]; set => active[25] = value; }
        public bool IsActivSunday3 { get => active[26]; set => active[26] = value; }
        public bool IsActivSunday4 { get => active[27]; set => active[27] = value; }

        /// <summary>
        /// Takes the time ranges of the port's connectors: each value that holds a range goes into
        /// the next free slot of its weekday; values without a range are skipped.
        /// </summary>
        public void SetValues(List<DoubleN> values)
        {
            foreach (DoubleN value in values)
            {
                SetValueOld(value);
            }
        }

        /// <summary>
        /// Takes one time range (the single value of the port's older form) into the next free slot
        /// of its weekday.
        /// </summary>
        public void SetValueOld(DoubleN value)
        {
            TimeRange range = DoubleN.ToTimeRange(value);
            if (!value.HasValue || !range.IsValid())
            {
                return;
            }
            for (int i = (range.Day - 1) * 4; i < range.Day * 4; i++)
            {
                if (!active[i])
                {
                    slots[i] = range;
                    active[i] = true;
                    return;
                }
            }
        }
    }
}
