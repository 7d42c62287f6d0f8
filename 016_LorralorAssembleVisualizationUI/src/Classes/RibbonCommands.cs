/*
 * Wires the ribbon's application commands to labels, icons and handlers for the main window. One
 * shared instance is reached through GetInstance. Initialize must then run once, after
 * Application.Current.MainWindow and DisplayGlobals.FullScreenOptions exist, because it connects
 * each command to a localized label and image through RibbonCommandManager and then adds command
 * bindings to those elements. Invoking a bound command routes to a private handler: Close shuts
 * the main window, the recent-documents command resolves a shell link in the user's Recent folder
 * and opens its target as a schema, and the help commands start a web address chosen by
 * Globals.Layout.
 */
using DevComponents.WpfRibbon;
using Lorralor.Assemble.ViewModel.Common;
using IWshRuntimeLibrary;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Lorralor.Assemble.Visualization.UI.View;
using Lorralor.Assemble.Visualization.UI.Display;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.Visualization.UI.Classes
{
    /// <summary>
    /// Keeps no state besides the one-shot initialization flag; the commands live in static fields
    /// and their bindings live on the elements they are added to.
    /// </summary>
    public class RibbonCommands : IInitialized
    {
        /// <summary>
        /// Created lazily on the first GetInstance call and then returned to every later caller.
        /// </summary>
        private static RibbonCommands _instance;
        private static object _syncLock = new object();
        private bool _isInitialized;

        public static RibbonCommands GetInstance()
        {
            if (_instance == null)
            {
                // Double-checked: the outer test skips the lock once the instance exists, and the
                // inner test keeps two threads that both saw null from each creating an instance.
                lock (_syncLock)
                {
                    if (_instance == null)
                    {
                        _instance = new RibbonCommands();
                    }
                }
            }
            return _instance;
        }

        public bool IsInitialized
        {
            get { return _isInitialized; }
        }

        public void Initialize()
        {
            // Without this guard, each call would add duplicate command bindings. The flag is set
            // only after every step succeeds, so an exception part-way leaves it false and a later
            // call starts over.
            if (!_isInitialized)
            {
                // The custom Options command gets its header from the same resource key that its
                // extender below uses.
                Options.Header =
                    Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Options");
                // Each extender pairs a command with a localized label and one image, or two for
                // New and Paste, given as component paths in the Resources assembly.
                RibbonCommandManager.Connect(ApplicationCommands.Open, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.File.Open"), "/Resources;component/Images/FolderOpen16.png"));
                RibbonCommandManager.Connect(ApplicationCommands.New, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.File.New"), "/Resources;component/Images/Document32.png", "/Resources;component/Images/NewDocument.png"));
                RibbonCommandManager.Connect(ApplicationCommands.Close, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.ExitGeneral"), "/Resources;component/Images/Exit.png"));
                RibbonCommandManager.Connect(ApplicationCommands.Delete, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Edit.Delete"), "/Resources;component/Images/cross_16.png"));
                RibbonCommandManager.Connect(ApplicationCommands.Paste, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Edit.Paste"), "/Resources;component/Images/paste_32.png", "/Resources;component/Images/paste_16.png"));
                RibbonCommandManager.Connect(ApplicationCommands.Cut, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Edit.Cut"), "/Resources;component/Images/scissor_16.png"));
                RibbonCommandManager.Connect(ApplicationCommands.Copy, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Edit.Copy"), "/Resources;component/Images/copy_16.png"));
                RibbonCommandManager.Connect(ApplicationCommands.Print, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.File.Print"), "/Resources;component/Images/Print16.png"));
                RibbonCommandManager.Connect(Options, new ButtonDropDownCommandExtender(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Options"), "/Resources;component/Images/Options.png"));
                // Needs Application.Current.MainWindow and DisplayGlobals.FullScreenOptions to be
                // set, because it adds bindings to both.
                AddApplicationCommandBindings();
                _isInitialized = true;
            }
        }

        /// <summary>
        /// Gets or sets the options command.
        /// Bind key and button commands application wide.
        /// </summary>
        public static ButtonDropDownCommand Options { get; private set; } = new ButtonDropDownCommand();

        /// <summary>
        /// Closes the main window.
        /// Executes when the user invokes the command.
        /// </summary>
        /// <param name="sender">The source object.</param>
        /// <param name="e">Event data for the event.</param>
        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Both Close bindings call this method, so closing from the full-screen options
            // element also closes the main window.
            Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// Handles the options command; it currently does nothing.
        /// Executes when the user invokes the command.
        /// </summary>
        /// <param name="sender">The source object.</param>
        /// <param name="e">Event data for the event.</param>
        private void OptionsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the schema behind the selected recent document link.
        /// Executes when the user invokes the command.
        /// </summary>
        /// <param name="sender">The source object.</param>
        /// <param name="e">Event data for the event.</param>
        private void MostRecentlyUsedCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // A null Parameter throws here; the catch below logs it as an error instead of
                // letting it reach the caller.
                string strName = e.Parameter.ToString();
                string strRecentFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
                if (string.IsNullOrEmpty(strName))
                {
                    return;
                }

                // The parameter is the link's name without its extension, so a parameter of Plant
                // becomes Plant.lnk inside the Recent folder.
                string strLinkFile = Path.Combine(strRecentFilesPath, strName);
                strLinkFile += ".lnk";
                // If no such link exists, the method returns without logging anything.
                if (File.Exists(strLinkFile))
                {
                    // Creates the COM object registered under this CLSID and uses it as IWshShell
                    // to load the existing shortcut, whose TargetPath names the schema file.
                    IWshShell shell = (IWshShell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
                    IWshShortcut Shortcut = (IWshShortcut)shell.CreateShortcut(strLinkFile);

                    // If MainWindow is not a VisualizationView, the casts below throw, and the
                    // catch logs the open error.
                    if (File.Exists(Shortcut.TargetPath))
                    {
                        ((VisualizationView)Application.Current.MainWindow).OpenSchema(Shortcut.TargetPath);
                        ((ButtonDropDown)((VisualizationView)Application.Current.MainWindow).ApplicationMenue).IsPopupOpen = false;
                        // Returning here skips the warning, which is reached only when the link
                        // exists but its target file does not.
                        return;
                    }

                    Log.Warn(string.Format(
                                  Globals.GetResourceValue("Lorralor.Assemble.Messages.SchemaLinkNotFound"),
                                  Shortcut.TargetPath));
                }
            }
            catch (Exception)
            {
                // Any failure, whether from a COM call, a cast or OpenSchema, ends here with a
                // fixed message; the exception's details are not logged.
                Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Messages.OpenRecentDocError"));
            }
        }

        #region Help Commands

        /// <summary>
        /// Passes a web address to Process.Start, chosen first by which help command fired and then
        /// by Globals.Layout; a layout with no matching case opens nothing.
        /// </summary>
        private void HelpCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            ICommand command = e.Command;
            // Commands are compared by reference against the static fields below, so only those
            // instances match.
            if (command == HelpBackstage)
            {
                switch (Globals.Layout)
                {
                    case CorporateDesign.Velvodor:
                        Process.Start("http://www.brand-one.example");
                        break;
                    case CorporateDesign.OBLERIO:
                        Process.Start("http://www.brand-two.example");
                        break;
                    case CorporateDesign.MEC:
                        Process.Start("http://www.brand-three.example");
                        break;
                }
            }
            else if (command == HelpContact)
            {
                switch (Globals.Layout)
                {
                    case CorporateDesign.Velvodor:
                        Process.Start("http://www.brand-one.example");
                        break;
                    case CorporateDesign.OBLERIO:
                        Process.Start("http://www.brand-two.example/support");
                        break;
                    case CorporateDesign.MEC:
                        Process.Start("http://www.brand-three.example/contact/");
                        break;
                }
            }
            else if (command == HelpKB)
            {
                switch (Globals.Layout)
                {
                    case CorporateDesign.Velvodor:
                        Process.Start("http://www.brand-one.example");
                        break;
                    case CorporateDesign.OBLERIO:
                        Process.Start("http://www.brand-two.example/support");
                        break;
                    case CorporateDesign.MEC:
                        Process.Start("http://www.brand-three.example/contact/");
                        break;
                }
            }
        }

        /// <summary>
        /// MostRecentlyUsed has no name, while the help commands are named and owned by the Ribbon
        /// type.
        /// </summary>
        public static RoutedCommand MostRecentlyUsed = new RoutedCommand();
        public static RoutedCommand HelpBackstage = new RoutedCommand("helpBackstage", typeof(Ribbon));
        public static RoutedCommand HelpKB = new RoutedCommand("helpKB", typeof(Ribbon));
        public static RoutedCommand HelpContact = new RoutedCommand("helpContact", typeof(Ribbon));

        #endregion

        /// <summary>
        /// Each binding goes on Application.Current.MainWindow except the second Close binding.
        /// That one goes on DisplayGlobals.FullScreenOptions, so Close is also handled when it is
        /// routed through that element.
        /// </summary>
        private void AddApplicationCommandBindings()
        {
            Application.Current.MainWindow.CommandBindings.Add(
                              new CommandBinding(Options,
                                  (OptionsCommand_Executed)));
            Application.Current.MainWindow.CommandBindings.Add(
              new CommandBinding(ApplicationCommands.Close,
                  (CloseCommand_Executed)));
            DisplayGlobals.FullScreenOptions.CommandBindings.Add(
              new CommandBinding(ApplicationCommands.Close,
                  (CloseCommand_Executed)));
            Application.Current.MainWindow.CommandBindings.Add(
              new CommandBinding(MostRecentlyUsed,
                  (MostRecentlyUsedCommandExecute)));
            // The help commands share one handler, which tells them apart by e.Command.
            Application.Current.MainWindow.CommandBindings.Add(
              new CommandBinding(HelpBackstage,
                  (HelpCommandExecute)));
            Application.Current.MainWindow.CommandBindings.Add(
              new CommandBinding(HelpContact,
                  (HelpCommandExecute)));
            Application.Current.MainWindow.CommandBindings.Add(
              new CommandBinding(HelpKB,
                  (HelpCommandExecute)));
        }
    }
}
