/*
 * Keeps a first-in-first-out queue of byte packets on disk, spread over numbered files
 * "<name>_NNNN.bin" in one folder. An admin file stores, in its first four bytes, the read offset
 * inside the oldest file. Write appends length-prefixed records to the file at index actual and
 * moves to a new index when the file grows too large or writes get slow. Read returns the record
 * at the stored offset in file first without consuming it; the public Commit then advances the
 * offset and deletes exhausted files.
 */
namespace Lorralor.Assemble.Model.Communication
	{
	using System;
	using System.IO;
	using Lorralor.Assemble.Model.Compatibility;

	public class FileHistory
		{

		/// <summary>
		/// Upper bounds for the queue: file count, bytes per file and their product. The setters
		/// below keep max_size_queue equal to max_files times max_size_file.
		/// </summary>
		private Int32 max_files = 5000;
		private Int64 max_size_file = 500*1024*1024;
		private Int64 max_size_queue=5000L*500*1024*1024;
		/// <summary>
		/// Bytes that must stay free on the drive, taken from the constructor's megabyte value.
		/// </summary>
		private Int64 clear_must_free;


		/// <summary>
		/// Computed by AdjustCountAndSize: how many indexes may lie between first and actual before
		/// the oldest file is dropped.
		/// </summary>
		private Int32 cur_max_files;
		private Int32 count;
		/// <summary>
		/// Byte size, set by AdjustCountAndSize, past which Write starts a new file.
		/// </summary>
		private Int64 lenth;
		/// <summary>
		/// first is the oldest file, consumed by Read and Commit; actual is the file Write appends
		/// to.
		/// </summary>
		private Int32 first, last, actual;
		private Int64 size;
		private DriveInfo di;
		private String folder, tpl, filename, admin_filename, mask;
		private Boolean trace;

		/// <summary>
		/// Lowest share of max_size_queue that AdjustCountAndSize budgets for, 10 MiB over the
		/// queue size. With the defaults, 10485760 / (5000 × 524288000) = 4e-06, and sqrt(4e-06) ×
		/// 5000 gives 10 files.
		/// </summary>
		private Double clear_must_factor = 4e-06;

		/// <summary>
		/// Ten-slot ring buffers of recent open times (avg_) and write times (move_), in ticks, fed
		/// by Sum and Move.
		/// </summary>
		private Int32 avg_ctr;
		private Int64 avg_sum;
		private long[] avg_arr = new Int64[10];

		private Int32 move_ctr;
		private Int64 move_sum;
		private long[] move_arr = new Int64[10];

		public FileHistory (String folderName, String fileName, Int32 mustFreeMb)
			{
			clear_must_free = mustFreeMb * 1024L * 1024;
			di = new DriveInfo (Path.GetPathRoot (folderName));
			folder = folderName;
			filename = fileName;
			tpl = filename + "_{0}.{1}";
			admin_filename = filename + "_admin.txt";
			mask = String.Format (tpl, new string ('?', 4), "bin");
			AdjustCountAndSize ();
			}

		public Boolean Trace
			{
			get
				{
				return trace;
				}
			set
				{
				trace = value;
				}
			}

		public Boolean IsOpen
			{
			get
				{
				// Open when more than one index is in use or the oldest file still exists.
				return (actual > first) || File.Exists (GetFilename (first));
				}
			}

		private void SetMaxFiles (Int32 m)
			{
			LogMfc.Debug ("FileHistory: " + filename + " SetMaxFiles:" + m.ToString ());
			max_files = m;
			max_size_queue = max_files * max_size_file;
			clear_must_factor = (1024 * 1024 * 10.0) / max_size_queue;
			}

		private void SetMaxFileSize (Int64 m)
			{
			LogMfc.Debug ("FileHistory: " + filename + " SetMaxFileSize:" + m.ToString ());
			max_size_file = m;
			max_size_queue = max_files * max_size_file;
			clear_must_factor = (1024 * 1024 * 10.0) / max_size_queue;
			}

		private String GetFilename (Int32 index)
			{
			// The index is padded to four digits, so 7 gives "<name>_0007.bin" and matches the
			// four-question-mark mask.
			return Path.Combine (folder, String.Format (tpl, index.ToString ("0000"), "bin"));
			}

		public void AdjustCountAndSize ()
			{
			first = 0;
			actual = 0;
			count = 0;
			// Append mode creates the admin file if it is absent and leaves an existing offset
			// untouched.
			using (FileStream fs = File.Open (Path.Combine (folder, admin_filename), FileMode.Append, FileAccess.Write, FileShare.None)) {
				DirectoryInfo di = new DirectoryInfo (folder);
				first = Int32.MaxValue;
				actual = Int32.MinValue;
				foreach (FileInfo fiFile in di.EnumerateFiles(mask)) {
					// Takes the four characters before ".bin", e.g. "0007".
					if (Int32.TryParse (fiFile.Name.Substring (fiFile.Name.Length - 4 - "bin".Length, 4), out Int32 n)) {
						if (n < first) {
							first = n;
						}
						if (n > actual) {
							actual = n;
						}
						size += fiFile.Length;
					}
					count++;
					}
				if (count == 0) {
					actual = 0;
					first = 0;
					}
				}

			// Space the queue could occupy: free space minus the reserve, plus what its files
			// already hold.
			Int64 availSpace = di.AvailableFreeSpace - clear_must_free + size;
			Double availPercent = (Double)availSpace / (Double)max_size_queue;
			if (availPercent > 1.0) {
				availPercent = 1.0;
				}
			else if (availPercent < clear_must_factor) {
				availPercent = clear_must_factor;
				}
			if (Trace) {
				LogMfc.Debug ("FileHistory: " + filename + " AdjustCountAndSize avail:" + ((di.AvailableFreeSpace - clear_must_free) / (1024 * 1024)).ToString () + " size:" + (size / (1024 * 1024)).ToString ());
				}
			// Example with defaults: if availSpace is a quarter of max_size_queue, sqrt(0.25) ×
			// 5000 gives 2500 files. newSize is then 1250 × 500 MiB / 2500, which is 250 MiB per
			// file.
			Int32 newFiles = (Int32)(max_files * Math.Sqrt (availPercent));
			Int32 sizeCount = actual - first;
			if (newFiles < sizeCount) {
				newFiles = sizeCount;
				}
			if (newFiles < 10) {
				newFiles = 10;
				}
			Int64 newSize = availSpace / newFiles;
			if (newSize > max_size_file) {
				newSize = max_size_file;
				}
			if (this.cur_max_files != newFiles) {
				this.cur_max_files = newFiles;
				LogMfc.Debug ("FileHistory: " + filename + " change MaxFiles to:" + cur_max_files.ToString ());
				}
			if (this.lenth != newSize) {
				this.lenth = newSize;
				LogMfc.Debug ("FileHistory: " + filename + " change size to:" + (lenth / (1024*1024)).ToString ());
				}
			}

		
		private void Reset ()
			{
			// Renumbers the remaining files so that the oldest becomes index 0.
			for (int i = first; i <= actual; i++) {
				File.Move (GetFilename (i), GetFilename (i - first));
				}
			actual -= first;
			first = 0;
			if (Trace) {
				LogMfc.Debug ("FileHistory: " + filename + " Reset actual to:" + actual.ToString ());
				}
			}

		public Boolean Write (byte[] pack)
			{
			Int64 tStart =  DateTime.Now.Ticks;
			// The admin file, held with FileShare.None, serves as the lock for each operation;
			// recreate it and rescan if it is missing.
			if (!File.Exists (Path.Combine (folder, admin_filename))) {
				AdjustCountAndSize ();
				}
			using (FileStream fs = File.Open (Path.Combine (folder, admin_filename), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) {
				// While the space above the reserve cannot take the packet and older files exist,
				// advance to a new index. This drops the oldest file once the span exceeds
				// cur_max_files.
				Int64 avail_nclm = di.AvailableFreeSpace - clear_must_free;
				while (avail_nclm < pack.Length && first < actual) {
					LogMfc.Debug ("FileHistory: " + filename + " Reset SpaceFree=" + avail_nclm.ToString () + " pack.Length=" + pack.Length.ToString ());
					AddFile (fs);
					avail_nclm = di.AvailableFreeSpace - clear_must_free;
					}
				// If there is still no room, the packet is not written, yet true is returned.
				if (avail_nclm < pack.Length) {
					return true;
					}
				Int64 tOpen = DateTime.Now.Ticks;
				tStart = tOpen - tStart;
				using (FileStream fw = File.Open(GetFilename(actual),FileMode.Append,FileAccess.Write,FileShare.None)) {
					Int64 tEnd = DateTime.Now.Ticks ;
					tOpen = tEnd - tOpen;
					Boolean retOk = WritePack(pack, fw);
					while (!retOk && first < actual) {
						AddFile (fs);
						tEnd = DateTime.Now.Ticks ;
						retOk = WritePack (pack, fw);
						}
					tEnd = DateTime.Now.Ticks - tEnd + tOpen;
					// Ticks are 100 ns, so 30 × 10000 is 30 ms.
					if (Trace &&  (tEnd + tStart > 30 * 10000)) {
						LogMfc.Debug ("FileHistory: " + filename + " Write actual=" + actual.ToString () + (retOk ? " " : " NOT ") + "OK first=" + (tStart/10000).ToString() + "ms p2=" + (tEnd/10000).ToString() +"ms");
						}
					if (retOk) {
						// Counts the 4-byte length header as well as the payload.
						size += pack.Length+4;
						// If the last ten writes average over 5000000 ticks (0.5 s), the size
						// limit drops to this packet's length and a new file starts. Otherwise a
						// file past lenth is closed off.
						if(Move(tEnd)>5000000) {
							SetMaxFileSize (pack.Length);
							AddFile(fs);
							}
						else if (fw.Length > lenth) {
							AddFile(fs);
							}
						}
					}
				Int64 avg_open = Sum(tOpen);
				// Slow opens, averaging over 0.5 s, cap max_files at the current span when that
				// span lies strictly between 10 and max_files.
				if (avg_open > (Int64)(5*1000*1000)) {
					Int32 ctr = actual - first;
					if (ctr > 10 && ctr < max_files) {
						SetMaxFiles (ctr);
						}
					}
				}
			return true;
			}

		private Int64 Sum(Int64 val) {
			// Swaps the oldest slot in the running sum. The total is always divided by 10, so
			// until ten values arrive the mean is understated; e.g. a first value of 100 returns
			// 10.
			avg_sum = avg_sum - avg_arr [avg_ctr] + val;
			avg_arr [avg_ctr] = val;
			if (avg_ctr < 9) {
				avg_ctr++;
				}
			else {
				avg_ctr = 0;
				}
			return avg_sum/10;
			}
		private Int64 Move(Int64 val) {
			move_sum = move_sum - move_arr [move_ctr] + val;
			move_arr [move_ctr] = val;
			if (move_ctr < 9) {
				move_ctr++;
				}
			else {
				move_ctr = 0;
				}
			return move_sum/10;
			}
		
		private void AddFile (FileStream fs)
			{
			actual++;
			if (Trace) {
				LogMfc.Debug ("FileHistory: " + filename + " AddFile actual=" + actual.ToString ());
				}
			// Past cur_max_files, the oldest file is deleted with any unread records, and the read
			// offset returns to 0.
			if (actual - first > cur_max_files) {
				Commit (fs);
				}
			}
		

		private Boolean WritePack (byte[] b, FileStream f)
			{
			try {
				// Record layout: a 4-byte little-endian length, then the payload. Any exception is
				// logged and reported as false.
				f.Write (Int2bytes (b.Length), 0, 4);
				f.Write (b, 0, b.Length);
				f.Flush ();
				return true;
				}
			catch (Exception exc) {
				LogMfc.DebugExc ("FileHistory: " + filename + " Write actual=", exc);
				}
			return false;
			}

		private void Commit (FileStream fsAdmin)
			{
			LogMfc.Debug ("FileHistory: " + filename + " Commit first=" + first.ToString ());
			Delete ();
			WriteAdmin (fsAdmin, 0);
			}

		private void Delete ()
			{
			String s = GetFilename (first);
			LogMfc.Debug ("FileHistory: " + filename + " Delete " + s);
			File.Delete (s);
			// The last remaining file is deleted without first passing actual.
			if (first < actual) {
				first++;
				}
			}

		public byte[] Read ()
			{
			if (!File.Exists (Path.Combine (folder, admin_filename))) {
				AdjustCountAndSize ();
				}
			using (FileStream fs= File.Open (Path.Combine (folder, admin_filename), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) {
				byte[] temp = new byte[4];
				// Reading the file being written moves writes to a new index, so the reader's file
				// is no longer appended to.
				if (first == actual) {
					actual++;
					}
				Int32 n = 0;
				// An admin file shorter than four bytes, as when freshly created, means offset 0.
				if (fs.Read (temp, 0, 4) == 4) {
					n = Bytes2Wert (temp);
					}
				using (FileStream f = File.Open(GetFilename(first),FileMode.Open,FileAccess.Read,FileShare.None)) {
					f.Position = (Int64)n;
					// A short header or payload means the file is used up or damaged; Next deletes
					// it and null is returned.
					if (f.Read(temp,0,4) < 4) {
						LogMfc.Debug ("FileHistory: " + filename + " Error reading file " + first.ToString ());
						Next(fs,f);
						return null;
						}
					Int32 len = Bytes2Wert (temp);
					Byte[] pack = new byte[len];
					if (f.Read (pack, 0, len) < len) {
						LogMfc.Debug ("FileHistory: " + filename + " Error reading" + first.ToString ());
						Next (fs, f);
						return null;
						}
					// The offset is not advanced here; the public Commit must follow to consume
					// this record.
					return pack;
					}
				}
			}

		public void Commit ()
			{
			if (!File.Exists (Path.Combine (folder, admin_filename))) {
				AdjustCountAndSize ();
				}
			using (FileStream fs= File.Open (Path.Combine (folder, admin_filename), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) {
				byte[] temp = new byte[4];
				Int32 n = 0;
				if (fs.Read (temp, 0, 4) == 4) {
					n = Bytes2Wert (temp);
					}
				using (FileStream f = File.Open(GetFilename(first),FileMode.Open,FileAccess.Read,FileShare.None)) {
					f.Position = (Int64)n;
					if (f.Read (temp, 0, 4) < 4) {
						LogMfc.Debug ("FileHistory: " + filename + " Error reading element head, skip to next file " + first.ToString ());
						Next (fs, f);
						return;
						}
					Int32 len = Bytes2Wert (temp);
					// Example: a record at 0 with length 10 ends at 14. After the next header is
					// read, the position is 18, and 18 − 4 = 14 is stored.
					f.Position = f.Position + len;
					size -= (len-4);
					// No further header means the file is finished, so Next deletes it and resets
					// the offset.
					if (f.Read (temp, 0, 4) < 4) {
						if (Trace) {
							LogMfc.Debug ("FileHistory: " + filename + " move to next file " + first.ToString ());
							}
						Next (fs, f);
						return;
						}
					WriteAdmin (fs, (Int32)f.Position - 4);
					}
				}
			}

		private void Next (FileStream fsAdmin, FileStream fsElements)
			{
			// Closed first because this stream is still open on the file about to be deleted.
			fsElements.Close ();
			Delete ();
			WriteAdmin (fsAdmin, 0);
			// Once the oldest index climbs past cur_max_files, the files are renumbered from 0.
			if (first > cur_max_files) {
				this.Reset ();
				}
			}

		private void WriteAdmin (FileStream fs, Int32 val)
			{
			fs.Position = 0;
			fs.Write (Int2bytes (val), 0, 4);
			fs.Flush ();
			}

		public byte[] Int2bytes (Int32 wert)
			{
			Byte b1, b2, b3, b4;
			// Little-endian split by repeated division, e.g. 300 gives {44, 1, 0, 0}; Bytes2Wert
			// reverses it.
			b1 = (Byte)(wert % 256);
			wert /= 256;
			b2 = (byte)(wert % 256);
			wert /= 256;
			b3 = (byte)(wert % 256);
			wert /= 256;
			b4 = (byte)wert;
			Byte[] b = { b1, b2, b3, b4 };
			return b;
			}

		public Int32 Bytes2Wert (Byte[] bytes)
			{
			return bytes[0] + bytes[1] * 256 + bytes[2] * 256 * 256 + bytes[3] * 256 * 256 * 256;
			}
		}

	}
