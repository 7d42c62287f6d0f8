/*
 * Names the designer edit modes; None is zero and every other mode has its own power-of-two value.
 */
using System.Windows;
using Lorralor.Assemble.Model.Common;
using System.IO.Compression;
using System.Dynamic;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Windows.Threading;
using Lorralor.Assemble.Model.Serializer;
using System.Reflection.Emit;

namespace Lorralor.Assemble.ViewModel.Common
{
	//
	// Zusammenfassung:
	//     Represents the current edit mode.
	public enum AssembleMode
	{
		None = 0,
		/// <summary>
		/// Numbering starts at 2, so no mode has the value 1.
		/// </summary>
		SchemaManager = 2,
		LogicDesigner = 4,
		VisualDesigner = 8,
		ReportDesigner = 16
	}
}
