/*
 * Holds an export table for one control system: its schema and system, maps from timestamps and
 * string keys to integer indexes, and a two-level integer-keyed map of cell strings. The
 * constructor starts all three maps empty. Dispose drops the references and empties the maps.
 */
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.ViewModel.Visualization;
using System;
using System.Collections.Generic;

namespace Lorralor.Assemble.Model.Scheduler
{
	public class StatisticExportData : IDisposable
	{
		#region Private Member
		Schema _Schema;
		private ControlSystem _System;

		private Dictionary<DateTime, int> _RowIndexes;
		private Dictionary<string, int> _ColumnIndexes;

		private Dictionary<int, Dictionary<int, String>> _Values;
		#endregion

		#region CTor

		public StatisticExportData()
		{
			RowIndexes = new Dictionary<DateTime, int>();
			ColumnIndexes = new Dictionary<string, int>();
			Values = new Dictionary<int, Dictionary<int, string>>();
		}
		#endregion

		public Schema Schema {
			get {
				return _Schema;
			}
			set {
				_Schema = value;
			}
		}
		public ControlSystem System {
			get {
				return _System;
			}
			set {
				_System = value;
			}
		}

		public Dictionary<DateTime, int> RowIndexes {
			get {
				return _RowIndexes;
			}
			set {
				_RowIndexes = value;
			}
		}
		public Dictionary<string, int> ColumnIndexes {
			get {
				return _ColumnIndexes;
			}
			set {
				_ColumnIndexes = value;
			}
		}

		public Dictionary<int, Dictionary<int, string>> Values {
			get {
				return _Values;
			}
			set {
				_Values = value;
			}
		}

		/// <summary>
		/// Call Dispose at most once. It sets RowIndexes and ColumnIndexes to null, and a second
		/// call would dereference them.
		/// </summary>
		public void Dispose()
		{
			Schema = null;
			System = null;

			RowIndexes.Clear();
			RowIndexes = null;
			ColumnIndexes.Clear();
			ColumnIndexes = null;

			// Each inner map is cleared before the outer one, and Values itself stays as an empty
			// map.
			foreach (var item in Values)
			{
				item.Value.Clear();
			}
			Values.Clear();

		}

	}
}
