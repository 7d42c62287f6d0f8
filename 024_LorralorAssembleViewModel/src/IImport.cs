using Lorralor.Assemble.ViewModel.Connect;
using System;
using System.Xml.Linq;

namespace Lorralor.Assemble.ViewModel
{
	//
	// Zusammenfassung:
	//     This interface describes the functional requierements of the assembles import
	//     service.
	public interface IImport
	{
		//
		// Zusammenfassung:
		//     Prompts a user with a open schema dialog and tries to open the users selected
		//     schema.
		//
		// Gibt zurück:
		//     A schemarss instance if a schema was selected by the user and the selected file
		//     is valid, otherwise null.
		SchemaRss OpenSchema();

		//
		// Zusammenfassung:
		//     Opens the schema.
		//
		// Parameter:
		//   fileName:
		//     Filename of the file.
		//
		// Gibt zurück:
		//     The schema.
		SchemaRss OpenSchema(string fileName);

		/// <summary>
		/// Takes a file name like OpenSchema(string), but it has its own entry point for reading
		/// only the header.
		/// </summary>
		SchemaRss OpenSchemaHeader(string fileName);

		//
		// Zusammenfassung:
		//     Prompts a user with a open schema template dialog and tries to open the users
		//     selected schema template.
		//
		// Gibt zurück:
		//     A schemarss instance if a schema template was selected by the user and the selected
		//     file is valid, otherwise null.
		SchemaRss OpenTemplate();

		//
		// Zusammenfassung:
		//     Prompts a user with a open functionblock dialog and tries to open the users selected
		//     schema.
		//
		// Gibt zurück:
		//     A schemarss instance if a functionblock was selected by the user and the selected
		//     file is valid, otherwise null.
		SchemaRss OpenFunctionblock();

		//
		// Zusammenfassung:
		//     Opens the functionblock.
		//
		// Parameter:
		//   fileName:
		//     Filename of the file.
		//
		// Gibt zurück:
		//     The functionblock.
		SchemaRss OpenFunctionblock(string fileName);

		//
		// Zusammenfassung:
		//     Prompts a user with a open visualisation dialog and tries to open the users selected
		//     schema.
		//
		// Gibt zurück:
		//     A schemarss instance if a schema was selected by the user and the selected file
		//     is valid, otherwise null.
		object OpenVisualization();

		/// <summary>
		/// Returns object, like OpenVisualization, so callers must test the runtime type before
		/// using the result.
		/// </summary>
		object OpenMultiVisualization();

		/// <summary>
		/// Returns object rather than SchemaRss, so the caller checks the runtime type.
		/// </summary>
		object OpenVisualization(string fileName);

		/// <summary>
		/// Unlike OpenVisualization, this returns a string and not an opened object.
		/// </summary>
		string OpenVisualizationDialog();

		/// <summary>
		/// Counterpart of IExport.SaveToClipboard, which also works with an XElement.
		/// </summary>
		XElement OpenFromClipboard();

		/// <summary>
		/// Plain EventHandler, so no opened schema is passed in the event arguments.
		/// </summary>
		event EventHandler SchemaOpened;
	}
}
