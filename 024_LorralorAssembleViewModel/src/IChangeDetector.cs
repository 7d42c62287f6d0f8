using System.Security.Cryptography;
using Ionic.Zlib;
using System.IO.Compression;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.ViewModel
{
	/// <summary>
	/// State is compared in serialized form, so HasChanges must be given the same kind of
	/// serializer that ResetChangeDetect used. Otherwise the comparison no longer measures the same
	/// object state.
	/// </summary>
	public interface IChangeDetector
	{
		//
		// Zusammenfassung:
		//     Resets the change detection of a specific object. The so called object state
		//     will be serialized.
		//
		// Parameter:
		//   serializer:
		//     The serializer which should be taken for serialization.
		//
		//   currentObject:
		//     The object who won't changed.
		void ResetChangeDetect(SerializeMfc serializer, object currentObject);

		//
		// Zusammenfassung:
		//     Checks if a object has changes compared with the last "ResetChangeDetection" call.
		//
		// Parameter:
		//   serializer:
		//     The serializer which should be taken for serialization.
		//
		//   currentObject:
		//     The currentobject, possibly with changes.
		//
		// Gibt zurück:
		//     True if the current object has any changes, otherwise false.
		bool HasChanges(SerializeMfc serializer, object currentObject);

		byte[] LoadedObject { get; }
	}
}
