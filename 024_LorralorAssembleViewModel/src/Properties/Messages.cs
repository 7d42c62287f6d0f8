namespace Lorralor.Assemble.ViewModel.Properties
{
    /// <summary>
    /// The texts of the documentation and list exports: file dialog filters and extensions, and
    /// the report headings (looked up as resource keys first, so a language's resources may
    /// translate them).
    /// </summary>
    internal static class Messages
    {
        internal static string General_Rtf_File_Filter { get { return "Rich Text Format (*.rtf)|*.rtf"; } }
        internal static string General_Pdf_File_Filter { get { return "PDF (*.pdf)|*.pdf"; } }
        internal static string Documentation_Rtf_Extension { get { return ".rtf"; } }
        internal static string Documentation_Pdf_Extension { get { return ".pdf"; } }
        internal static string Common_Documentation { get { return "Documentation"; } }
        internal static string Common_Toc { get { return "Contents"; } }
        internal static string Common_Ports { get { return "Ports"; } }
        internal static string Common_Screenshots { get { return "Screenshots"; } }
        internal static string FBData_FB_Details_Image { get { return "Description"; } }
        internal static string Functionblock_Docu_Operation_heading { get { return "Installation"; } }
        internal static string Functionblock_Docu_CmdCollection { get { return "Controller"; } }
        internal static string Functionblock_Docu_CmdHandler { get { return "Devices"; } }
        internal static string Functionblock_Docu_RefCmds { get { return "Network"; } }
        internal static string Functionblock_Docu_Params_heading { get { return "Summary"; } }
    }

    /// <summary>
    /// The view model's own texts.
    /// </summary>
    internal static class Resources
    {
        internal static string TheFileVersionIsNotSupportedErrorMessage { get { return "The file version is not supported: "; } }
        internal static string Settings_SaveConfigurationFile { get { return "XML (*.xml)|*.xml"; } }
    }
}
