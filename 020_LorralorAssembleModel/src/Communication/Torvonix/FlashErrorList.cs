#region Using
using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Communication.Torvonix
{
	/// <summary>
	///  Liste der FlashError,
	///  hält interne Fehler der Flashdatei
	/// </summary>
	///
	public class FlashErrorList : ISerializableList
	{
		#region fields
		/// <summary>
		///  Liste der Fehler
		/// </summary>
		public FlashError[] Values;
		/// <summary>
		///  Änderungsmarker
		/// </summary>
		public Boolean Modified;
		private UInt32 obsolete_ptr;

		private UInt32 obsolete_ptrpos;
		private FlashError wert;
		/// <summary>
		/// Relativ im aktuellen Block auftretende Fehler
		/// wird vom Consumer gesetzt, enthält bei Füllung die letzten aufgetretenen Fehler
		/// </summary>
		public Boolean[] BlockErr;
		/// <summary>
		/// Blockgröße in Speicherstellen
		/// </summary>
		private UInt32 iBlockSize;
		/// <summary>
		///  Caches errors in Flash in sum
		/// </summary>
		 private UInt32 errorsInFlash = 0xffffffff;
		#endregion


		#region Konstruktoren

		public FlashErrorList(UInt32 iBlockSize)
		{
			this.iBlockSize = iBlockSize;
			this.BlockErr = new Boolean[iBlockSize];

			Values = new FlashError[0];
		}
		#endregion


		#region properties


		public System.Array Array
		{
		get
			{
				return this.Values;
			}
		}

		public Int32 Count
			{
			get
				{
				return Values.Length;
				}
			}

		/// <summary>
		/// Sum of flash errors in flash device
		/// </summary>
		public UInt32 Errors {
			get {
				if (errorsInFlash == 0xffffffff) {
					errorsInFlash = 0;
					for (int c = Values.Length, i = 0; i < c; i++) {
						errorsInFlash += Values[i].FlashErrCnt;
						}
					}
				return errorsInFlash;
				}
			}

		#endregion


		#region Methoden

		/// <summary>
		///  fügt einen neuen Flasherror in die Errorlist ein,
		///  prüft dabei nach Ende des Fehlers bzw. Anfang des nächsten,
		///  entfernt nach unwichtig gewordene Einträge
		/// </summary>
		/// <param name="iFlashPos">
		///  1. Adresse der Fehlers
		/// </param>
		/// <param name="bErrCnt">
		///  Anzahl aufeinander folgender
		/// </param>
		public Boolean AddError(UInt32 iFlashPos, UInt32 bErrCnt)
		{
			// Flasherror erzeugen
			Int32 iNewEntryPoint;
			Int32 i;
			FlashError feNew = new FlashError(iFlashPos, bErrCnt);
			iNewEntryPoint = this.Values.Length;

			Boolean bFinished = false;
			Int32 obsoletes = 0;
			for (Int32 c = this.Values.Length, ptr=0; ptr < c; ptr++)
			{
				FlashError feLoop = this.Values[ptr];
				FlashError.TryMerges tmTest = feLoop.TryMerge(feNew);
				switch (tmTest)
				{
						// Fehler kann nicht an FlashError angehängt werden
					case FlashError.TryMerges.Invalid:
					{
						bFinished=true;
						if (iNewEntryPoint>= 0)
						{
							iNewEntryPoint=ptr;
						}
					}
						break;


						// Fehler kann hinter tFLTablePos gemerged werden
					case FlashError.TryMerges.After:
					{
						iNewEntryPoint = -1;	// Fehler am Ende mit feLoop zusammenfügen
						feNew = feLoop;
						bFinished = true;
						break;
					}


						// Fehler kann an Ende von feLoop gemerged werden
					case FlashError.TryMerges.Ahead:
					{
						if (iNewEntryPoint >= 0)
						{
							iNewEntryPoint = -1;
							this.Modified = true;
						}
						else
						{
							feNew.IsObsolete=true;
							obsoletes++;
						}
						feNew = feLoop;
						break;
					}

				}

				if(bFinished)
					break;
			}

			if (iNewEntryPoint >= 0)
			{
				// einen Eintrag an der gefundenen Stelle einfügen
				this.Modified = true;

				// Neues, um einen Eintrag größeres Array anlegen
				FlashError[] list_new = new FlashError[this.Values.Length+1];

				// Altes Array an der Stelle kopieren, an der der neue Fehler eingefügt wird
				for(i=0;i<iNewEntryPoint;i++)
				{
					list_new[i] = this.Values[i];
				}

				// Gefundenen Fehler einfügen
				list_new[iNewEntryPoint] = feNew;

				// Altes Array hinter der Einfügestelle kopieren
				for(i=iNewEntryPoint;i<this.Values.Length;i++)
				{
					list_new[i+1] = this.Values[i];
				}

				this.Values = list_new;
				if (iNewEntryPoint < this.obsolete_ptr)
					this.obsolete_ptr = 0;
			}
			if ((iNewEntryPoint<0)&&(obsoletes>0)) { // Löschen von Fehlereinträgen
				this.Modified = true;
				FlashError[] list_new=new FlashError[this.Values.Length-obsoletes];
				int dest=0;
				for(i=0;i<list_new.Length;i++)
				{
					if (this.Values[i].IsObsolete) {
						dest++;
						if (i<=this.obsolete_ptr)
							this.obsolete_ptr = 0;
					}
					list_new[i]=this.Values[i+dest];
				}
				Values = list_new;
			}
			if (Modified) 
				errorsInFlash=0xffffffff;
			return Modified;
		}

		/// <summary>
		///  prüft, ob im Block des geg. Adresse (FlashSector) Fehler im Speicher stehen,
		///  und setzt diese dann beim Aufrufer in ein Flag-Array
		/// </summary>
		/// <param name="iBlockID">
		///  in diesem Block auf Fehler prüfen
		/// </param>
		/// 
		public void GetBlockErr(UInt32 iBlockID)
		{
			FlashError feLoop;
			for (uint i=0;i<iBlockSize;i++) {
				this.BlockErr[i] = false;
				}

			UInt32 blkStart = iBlockID*iBlockSize;
			UInt32 blkEnd = blkStart + iBlockSize-1;
			UInt32 err_pos_from;
			UInt32 err_cnt_in_block;

			feLoop = this.getError(blkStart);
			
			// hier dürfte die einzige Möglichkeit des losen Endes sein
			while(feLoop != null && feLoop.FlashPos <= blkEnd)
			{
				err_pos_from = feLoop.FlashPos;
				UInt32 err_pos_to = feLoop.FlashPosTo;
				err_cnt_in_block = feLoop.FlashErrCnt;
				if (err_pos_from < blkStart)
				{
					err_cnt_in_block -= (blkStart - err_pos_from);
					err_pos_from = blkStart;
				}
				if (err_pos_to > blkEnd)
				{
					err_cnt_in_block -= (err_pos_to -blkEnd);
					err_pos_to = blkEnd;
				}

				Int32 i = (Int32)(err_pos_from-blkStart);
				for(UInt32 j=0; j<err_cnt_in_block; j++)
				{
					this.BlockErr[i] = true;
					i++;
				}
				if(feLoop.FlashErrCnt==0)
					feLoop = null;
				else
					feLoop = this.getError(feLoop.FlashPosTo+1);
			}
		}

		private FlashError getError(UInt32 iFlashPosFrom)
		{
			if(this.Values.Length != 0)
			{
				if (iFlashPosFrom < this.obsolete_ptrpos)
					this.obsolete_ptr=0;
				this.obsolete_ptrpos=iFlashPosFrom;

				while(this.obsolete_ptr < this.Values.Length)
				{
					this.wert = this.Values[(int)this.obsolete_ptr];
					if( this.wert.FlashPos >= iFlashPosFrom )
					{
						return this.wert;
					}

					if( this.wert.FlashPosTo >= iFlashPosFrom )
					{
						return this.wert;
					}				
					this.obsolete_ptr++;
				}
			}
			return null;
		}

		public void Create (Int32 iLength)
			{
			Values = new FlashError[iLength];
			for (Int32 i = 0; i < iLength; i++) {
				Values[i] = new FlashError ();
				}
			}
		#endregion
	}
	#endregion
}
