namespace Lorralor.Assemble.Model.Communication.EnOcean.utils
{
	/// <summary>
	/// Basic CRC calculation functionality.
	/// </summary>
	public class CRCEVC
	{

		private int _crc=0;

		/// <summary>
		/// Initializes a new instance of the <see cref="CRCEVC"/> class.
		/// </summary>
		public CRCEVC()
		{
		}

		/// <summary>
		/// Updates the bytes calculation.
		/// </summary>
		/// <param name="inByte">The in byte.</param>
		public void Update(byte inByte)
		{
			_crc=_crc+inByte;
		}

		/// <summary>
		/// Adds the byte stream to the calculation.
		/// </summary>
		/// <param name="inBytes">The in bytes.</param>
		/// <param name="off">The off.</param>
		/// <param name="len">The length.</param>
		public void Update(byte[] inBytes, int off, int len)
		{
			// Adds bytes off through off+len-1; the range must lie inside inBytes.
			for (int i=off;i<len+off;i++)
				Update(inBytes[i]);
		}

		/// <summary>
		/// Gets the CRC value.
		/// </summary>
		/// <value>The value.</value>
		public byte Value
		{
			// Only the low byte of the running sum is returned. For example, 0x80 + 0x90 = 0x110
			// gives 0x10.
			get { return ((byte) (0xFF & _crc)); }
		}

		/// <summary>
		/// Resets CRC value.
		/// </summary>
		public void Reset()
		{
			_crc=0;
		}

	}
}
