using System;

namespace Lorralor.Assemble.Model.Communication.Torvonix
{
	/// <summary>
	///  Eine Folge defekter Speicherstellen der Flashdatei: ab FlashPos, FlashErrCnt Stellen
	/// </summary>
	public class FlashError
	{
		/// <summary>
		///  How an added error relates to this one in the ascending list.
		/// </summary>
		public enum TryMerges
		{
			/// <summary>It lies behind this one, apart from it.</summary>
			None,
			/// <summary>It lies ahead of this one, apart from it: it goes in before.</summary>
			Invalid,
			/// <summary>It starts within or right behind this one, which now covers it.</summary>
			After,
			/// <summary>It starts ahead of this one and reaches it; this one now covers both.</summary>
			Ahead
		}

		public UInt32 FlashPos;
		public UInt32 FlashErrCnt;

		public FlashError()
		{
		}

		public FlashError(UInt32 iFlashPos, UInt32 iErrCnt)
		{
			FlashPos = iFlashPos;
			FlashErrCnt = iErrCnt;
		}

		/// <summary>
		///  Last defective position
		/// </summary>
		public UInt32 FlashPosTo
		{
			get { return FlashErrCnt == 0 ? FlashPos : FlashPos + FlashErrCnt - 1; }
		}

		/// <summary>
		///  Set when another entry took this one over; the list then drops it.
		/// </summary>
		public Boolean IsObsolete { get; set; }

		public TryMerges TryMerge(FlashError other)
		{
			if (other.FlashPos > FlashPosTo + 1)
				return TryMerges.None;
			if (other.FlashPosTo + 1 < FlashPos)
				return TryMerges.Invalid;
			TryMerges result = other.FlashPos >= FlashPos ? TryMerges.After : TryMerges.Ahead;
			UInt32 to = Math.Max(FlashPosTo, other.FlashPosTo);
			FlashPos = Math.Min(FlashPos, other.FlashPos);
			FlashErrCnt = to - FlashPos + 1;
			return result;
		}
	}
}
