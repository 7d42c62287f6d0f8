/*
 * Builds the fixed list of help entries as FileItems. The constructor adds two items whose
 * FileName and Folder slots hold a localized title and detail text from Globals, each with an
 * image path and a RibbonCommands command.
 */
using System.Collections.ObjectModel;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.Visualization.UI.Classes;

namespace Lorralor.Assemble.Visualization.UI.View
{
    /// <summary>
    /// Gets or sets the list of FileItem's
    /// </summary>
    public class SupportItems : ObservableCollection<FileItem>
    {
        #region Public Constructors

        public SupportItems()
        {
            // The entries appear in the collection in the order of these Add calls.
            this.Add(new FileItem(Globals.GetResourceValue("Lorralor.Assemble.View.Help.AboutProduct"), Globals.GetResourceValue("Lorralor.Assemble.View.Help.AboutProduct.Detail"), "/Resources;component/Images/visualisierung_S.png", RibbonCommands.HelpBackstage));
            this.Add(new FileItem(Globals.GetResourceValue("Lorralor.Assemble.View.Help.Contact"), Globals.GetResourceValue("Lorralor.Assemble.View.Help.Contact.Detail"), "/Resources;component/Images/support_S.png", RibbonCommands.HelpContact));
        }

        #endregion Public Constructors
    }
}
