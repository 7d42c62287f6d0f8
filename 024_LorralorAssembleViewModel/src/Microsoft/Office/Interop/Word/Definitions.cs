using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
	/// <summary>
	/// TypeIdentifier together with ComImport makes this interface equivalent to Word's interface
	/// with the same GUID. Changing the GUID breaks that equivalence, so it must stay as Word
	/// defines it.
	/// </summary>
	[ComImport]
	[DefaultMember("Name")]
	[TypeIdentifier]
	[Guid("00020970-0000-0000-C000-000000000046")]
	public interface _Application
	{
		/// <summary>
		/// Late-bound calls are routed by DispId, which has to match Word's type library. A member
		/// may be renamed, but its number must not change.
		/// </summary>
		[DispId(6)]
		Documents Documents
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(6)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// DispId 0 is the default member, which matches DefaultMember("Name") on the interface.
		/// </summary>
		[DispId(0)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// Setting this to false keeps Word's window out of sight while code drives it.
		/// </summary>
		[DispId(23)]
		bool Visible
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(23)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(23)]
			[param: In]
			set;
		}

		/// <summary>
		/// Each optional argument is a VARIANT passed by reference, and Type.Missing leaves an
		/// argument unspecified. SaveChanges takes a WdSaveOptions value; for example,
		/// wdDoNotSaveChanges (0) quits without asking to save.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1105)]
		void Quit([In][Optional][MarshalAs(UnmanagedType.Struct)] ref object SaveChanges, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object OriginalFormat, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object RouteDocument);

		/// <summary>
		/// Word measures page layout in points, 72 to the inch. For example, 0.5 inch gives 36
		/// points and 1 inch gives 72.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(370)]
		float InchesToPoints([In] float Inches);
	}
	/// <summary>
	/// This follows the same equivalence rule as _Application: the GUID ties it to Word's document
	/// interface.
	/// </summary>
	[ComImport]
	[DefaultMember("Name")]
	[TypeIdentifier]
	[Guid("0002096B-0000-0000-C000-000000000046")]
	public interface _Document
	{
		/// <summary>
		/// Margins and page size are read and written through this object, and every value is in
		/// points.
		/// </summary>
		[DispId(1101)]
		PageSetup PageSetup
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1101)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1101)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Interface)]
			set;
		}

		[DispId(0)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// DispId 1105 here does not clash with Quit's 1105, because dispatch IDs only need to be
		/// unique within one interface.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1105)]
		void Close([In][Optional][MarshalAs(UnmanagedType.Struct)] ref object SaveChanges, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object OriginalFormat, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object RouteDocument);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(113)]
		void Activate();

		/// <summary>
		/// Every argument is optional and marshalled as a VARIANT. Arguments that are left out are
		/// passed as Type.Missing.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(376)]
		void SaveAs([In][Optional][MarshalAs(UnmanagedType.Struct)] ref object FileName, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object FileFormat, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object LockComments, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Password, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object AddToRecentFiles, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object WritePassword, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object ReadOnlyRecommended, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object EmbedTrueTypeFonts, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object SaveNativePictureFormat, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object SaveFormsData, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object SaveAsAOCELetter, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Encoding, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object InsertLineBreaks, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object AllowSubstitutions, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object LineEnding, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object AddBiDiMarks);
	}
	/// <summary>
	/// This is the collection of open documents. IEnumerable lets foreach walk it across the COM
	/// boundary.
	/// </summary>
	[ComImport]
	[TypeIdentifier]
	[Guid("0002096C-0000-0000-C000-000000000046")]
	[DefaultMember("Item")]
	public interface Documents : IEnumerable
	{
		//
		// Zusammenfassung:
		//     Opens an existing document. Returns a Document object.
		//
		// Parameter:
		//   FileName:
		//     Required. Specify the path to the file.
		//
		//   ConfirmConversions:
		//     True to have Word check the file format before opening the file; false to have
		//     Word open the file without checking its format.
		//
		//   ReadOnly:
		//     True to open the document in read-only form.
		//
		//   AddToRecentFiles:
		//     True to add the file to the list of recently used files at the bottom of the File
		//     menu.
		//
		//   PasswordDocument:
		//     The password used to open the document.
		//
		//   PasswordTemplate:
		//     The password to use if the document being opened is a template.
		//
		//   Revert:
		//     Specifies what Word should do if the file is already open. True to revert to the
		//     saved version of the file. False to activate the open file.
		//
		//   WritePasswordDocument:
		//     The password required to save changes to the document.
		//
		//   WritePasswordTemplate:
		//     The password required to save changes to the template specified by the Template
		//     argument.
		//
		//   Format:
		//     Specifies the conversion mode or file format.
		//
		//   Encoding:
		//     Used only for encoded documents. Specifies an encoding type for the document.
		//
		//   Visible:
		//     True to display the document in a window.
		//
		//   OpenAndRepair:
		//     True to repair a document that doesn't open or print properly.
		//
		//   DocumentDirection:
		//     Specifies the text direction for the document.
		//
		//   NoEncodingDialog:
		//     True to hide the Encoding dialog box when inserting a file.
		//
		//   XMLTransform:
		//     Specifies the file path of an XSLT transform to apply to the script.
		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(19)]
		Document Open([In][MarshalAs(UnmanagedType.Struct)] ref object FileName, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object ConfirmConversions, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object ReadOnly, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object AddToRecentFiles, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object PasswordDocument, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object PasswordTemplate, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Revert, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object WritePasswordDocument, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object WritePasswordTemplate, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Format, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Encoding, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Visible, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object OpenAndRepair, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object DocumentDirection, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object NoEncodingDialog, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object XMLTransform);
	}
	/// <summary>
	/// All layout values are floats in points, so inch values are converted with InchesToPoints
	/// before they are assigned.
	/// </summary>
	[Guid("00020971-0000-0000-C000-000000000046")]
	[TypeIdentifier]
	[ComImport]
	public interface PageSetup
	{
		[DispId(100)]
		float TopMargin
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(100)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(100)]
			[param: In]
			set;
		}

		[DispId(101)]
		float BottomMargin
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(101)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(101)]
			[param: In]
			set;
		}

		[DispId(102)]
		float LeftMargin
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(102)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(102)]
			[param: In]
			set;
		}

		[DispId(103)]
		float RightMargin
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(103)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(103)]
			[param: In]
			set;
		}

		[DispId(105)]
		float PageWidth
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(105)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(105)]
			[param: In]
			set;
		}

		[DispId(106)]
		float PageHeight
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(106)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(106)]
			[param: In]
			set;
		}

		/// <summary>
		/// This takes a WdOrientation value, whose numbers (0 portrait, 1 landscape) must match
		/// Word's.
		/// </summary>
		[DispId(107)]
		WdOrientation Orientation
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(107)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(107)]
			[param: In]
			set;
		}
	}
	//
	// Zusammenfassung:
	//     Specifies the options used when saving a document.
	[TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdSaveOptions")]
	public enum WdSaveOptions
	{
		//
		// Zusammenfassung:
		//     (0). Don't save pending changes.
		wdDoNotSaveChanges = 0,
		//
		// Zusammenfassung:
		//     (-1) Save pending changes automatically without prompting the user.
		wdSaveChanges = -1,
		//
		// Zusammenfassung:
		//     (-2) Display a dialog box prompting the user to save all pending changes for all
		//     open documents.
		wdPromptToSaveChanges = -2
	}
	//
	// Zusammenfassung:
	//     Specifies the orientation of the page.
	[TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdOrientation")]
	public enum WdOrientation
	{
		//
		// Zusammenfassung:
		//     (0) Portrait orientation (lengthwise).
		wdOrientPortrait = 0,
		//
		// Zusammenfassung:
		//     (1) Landscape orientation (widthwise).
		wdOrientLandscape = 1
	}
}
