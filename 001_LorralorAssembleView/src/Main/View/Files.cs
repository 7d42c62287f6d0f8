/*
 * Defines four observable collections of FileItem entries that a view can bind to. Two
 * constructors fill their lists with fixed entries. Each entry is built from text looked up
 * through Globals.GetResourceValue, an image path inside the Resources assembly, and a
 * RibbonCommands value. The other two collections start empty, so any items must be added after
 * construction, and those changes raise the usual collection-change notifications.
 */
using System.Collections.ObjectModel;
using Lorralor.Assemble.View.Classes;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.ViewModel.Common;

namespace Lorralor.Assemble.View.Main.View
{
	public class SupportItems : ObservableCollection<FileItem>
	{
	    /// <summary>
	    /// Adds three entries in a fixed order, each pairing a resource key with a matching
	    /// ".Detail" key for its second string; the collection holds them in this order.
	    /// </summary>
	    public SupportItems()
	    {
            Add(new FileItem(Globals.GetResourceValue("Lorralor.Assemble.View.Help.AboutProduct"), Globals.GetResourceValue("Lorralor.Assemble.View.Help.AboutProduct.Detail"), "/Resources;component/Images/Globe.png", RibbonCommands.HelpBackstage)); 
            Add(new FileItem(Globals.GetResourceValue("Lorralor.Assemble.View.Help.SupportForum"), Globals.GetResourceValue("Lorralor.Assemble.View.Help.SupportForum.Detail"), "/Resources;component/Images/Help64.png", RibbonCommands.HelpKB)); 
            Add(new FileItem(Globals.GetResourceValue("Lorralor.Assemble.View.Help.Contact"), Globals.GetResourceValue("Lorralor.Assemble.View.Help.Contact.Detail"), "/Resources;component/Images/ContactUs2.png", RibbonCommands.HelpContact));
           
	    }
	}

    public class DocTemplates : ObservableCollection<FileItem>
    {
        /// <summary>
        /// Adds five entries whose second string is empty rather than looked up, each tied to its
        /// own RibbonCommands value.
        /// </summary>
        public DocTemplates()
        {
            Add(new FileItem(Globals.GetResourceValue("Lorralor.Assemble.View.New.Controlsystem"), "", "/Resources;component/Images/NeueRegelung.png", RibbonCommands.NewControlSystem));
            Add(new FileItem(Globals.GetResourceValue("Lorralor.Assemble.View.New.ControlsystemFromTemplate"), "", "/Resources;component/Images/NeueRegelung2.png", RibbonCommands.NewControlSystemFromTemplate));
            Add(new FileItem(Globals.GetResourceValue("Lorralor.Assemble.View.New.Template"), "", "/Resources;component/Images/NeuesTemplate.png", RibbonCommands.NewTemplate));
            Add(new FileItem(Globals.GetResourceValue("Lorralor.Assemble.View.New.Functionblock"), "", "/Resources;component/Images/NeuerFB.png", RibbonCommands.NewFunctionblock));
            Add(new FileItem(Globals.GetResourceValue("Lorralor.Assemble.View.New.Overview"), "", "/Resources;component/Images/NeueÜbersicht.png", RibbonCommands.NewOverview));
        }
    }

   

    /// <summary>
    /// Starts with no items and adds no members beyond the base collection.
    /// </summary>
    public class MruFolders : ObservableCollection<FileItem>
    {
        public MruFolders()
        {
        }

    }
    /// <summary>
    /// Starts empty, like MruFolders.
    /// </summary>
    public class MruFiles : ObservableCollection<FileItem>
    {
        public MruFiles()
        {
        }
    }
}
