using System.Windows;
using Lorralor.Assemble.Model.Common;
using System.IO.Compression;
using System.Dynamic;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Windows.Threading;
using Multiserver.Core.Domain.Futus;
using Lorralor.Assemble.Model.Serializer;
using System.Reflection.Emit;

namespace Lorralor.Assemble.ViewModel.Common
{
	//
	// Zusammenfassung:
	//     Represents the version level.
	public enum AssembleVersion
	{
		//
		// Zusammenfassung:
		//     Standard mode
		Standard,
		//
		// Zusammenfassung:
		//     Advanced mode
		Advanced
	}
}
