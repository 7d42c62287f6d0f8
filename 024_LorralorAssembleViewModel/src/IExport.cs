using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Visualization;
using System;
using System.Xml.Linq;

namespace Lorralor.Assemble.ViewModel
{
	//
	// Zusammenfassung:
	//     The functionality declaration for exporting own xml objects.
	public interface IExport
	{
		/// <summary>
		/// Overload that adds a flag after askPath; the two-argument Save below leaves that flag
		/// out.
		/// </summary>
		void Save(SchemaRss schema, bool askPath, bool ignoreOnSaveing);

		//
		// Zusammenfassung:
		//     Saved an schema object to a file client side.
		//
		// Parameter:
		//   schema:
		//     The schema object.
		//
		//   askPath:
		//     The ask path.
		void Save(SchemaRss schema, bool askPath = false);

		/// <summary>
		/// Writes schema bytes that are already serialized under a name, with no SchemaRss instance
		/// involved.
		/// </summary>
		void Save(byte[] schema, string schemaName);

		/// <summary>
		/// Like the overload above, but it also takes a numeric version together with the file
		/// name.
		/// </summary>
		void Save(byte[] schemaFiles, string fileName, int version);

		//
		// Zusammenfassung:
		//     Saves a object into the systems clipboard. When the object cannot serialized to
		//     a xml object this method will do nothing to prevent a exception in a method where
		//     it's commonly even worthless.
		//
		// Parameter:
		//   obj:
		//     Any object.
		void SaveToClipboard(XElement obj);

		//
		// Zusammenfassung:
		//     Saves a visualization schema.
		//
		// Parameter:
		//   schema:
		//     The schema object.
		void SaveVisualization(SchemaRss schema);

		//
		// Zusammenfassung:
		//     Saves a visualization schema.
		//
		// Parameter:
		//   schema:
		//     The schema object.
		void SaveVisualizationParts(SchemaRss schema, Visualization.Schema visSchema);

		//
		// Zusammenfassung:
		//     Saves a visualization schema.
		//
		// Parameter:
		//   schema:
		//     The schema object.
		void SaveVisualization(Visualization.Schema schema);

		//
		// Zusammenfassung:
		//     Saves a multi visualization schema.
		//
		// Parameter:
		//   config:
		//     The multi visualization configuration.
		void SaveMultiVisualization(MultiVisualizationConfig config);

		void SaveControlSystem(SchemaRss schema);

		void SaveSchema(SchemaRss schema);

		void SaveFunctionblock(SchemaRss schema);

		/// <summary>
		/// Uses plain EventHandler, so the event arguments carry no schema data.
		/// </summary>
		event EventHandler SchemaSaving;

		/// <summary>
		/// Also plain EventHandler; handlers receive no details about what was saved.
		/// </summary>
		event EventHandler SchemaSaved;
	}
}
