using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// The process image of a bus coupler: one value per register, filled from block reads.
    /// </summary>
    public class DoubleNEventList
    {
        private readonly DoubleN[] _values;

        public DoubleNEventList(int length)
        {
            _values = new DoubleN[length];
            for (int i = 0; i < length; i++)
            {
                _values[i] = (DoubleN)NullReasons.NoValue;
            }
        }

        public int Length
        {
            get { return _values.Length; }
        }

        public DoubleN GetValue(int index)
        {
            return _values[index];
        }

        public void SetValue(int index, DoubleN value)
        {
            _values[index] = value;
        }

        /// <summary>
        /// Stores count values of a block read that started at register start.
        /// </summary>
        public void CopyFromArray(DoubleN[] values, ushort start, ushort count)
        {
            for (int i = 0; i < count && i < values.Length && start + i < _values.Length; i++)
            {
                _values[start + i] = values[i];
            }
        }
    }
}
