/*
 * Holds per-value settings as plain mutable properties: a min/max range, decimal places, a divisor
 * and signed, readable and writeable flags. No setter validates its value or checks it against
 * another, so nothing keeps Min at or below Max.
 */
namespace Lorralor.Assemble.ViewModel.Modules.FutusSerie.ModbusControls
{
    public class MinMaxDec
    {
        private double _min;
        private double _max;
        private int _decimalPlaces;
        private int _divisor;
        private bool _signed;
        private bool _readable;
        private bool _writeable;

        /// <summary>
        /// Leaves every field at its default, so Divisor starts at zero and all three flags start
        /// false until set.
        /// </summary>
        public MinMaxDec()
        {
        }

        public double Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public double Max
        {
            get { return _max; }
            set { _max = value; }
        }

        public int DecimalPlaces
        {
            get { return _decimalPlaces; }
            set { _decimalPlaces = value; }
        }

        /// <summary>
        /// Stored as given; zero or negative values are not rejected here.
        /// </summary>
        public int Divisor
        {
            get { return _divisor; }
            set { _divisor = value; }
        }

        public bool Signed
        {
            get { return _signed; }
            set { _signed = value; }
        }

        public bool Readable
        {
            get { return _readable; }
            set { _readable = value; }
        }

        public bool Writeable
        {
            get { return _writeable; }
            set { _writeable = value; }
        }
    }
}
