/*
 * Drives a four-tab wizard window that walks the user through choosing an action, a controller or
 * network device, credentials or a version, and finally running an install, update, restart or log
 * recording. One Configuration object is created in each constructor and handed to every child
 * control on load, so all tabs read and write the same state. A startup option passed in from
 * outside preselects the action and skips the first tab, and optional interface types pre-tick
 * network checkboxes. All navigation goes through TabChange, which guards moves with confirmation
 * dialogs, sets tab headers and visibility, and starts or stops network searches for the tab it
 * lands on.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using LANRERO.ControllerInitialization.Model.Classes;
using Lorralor.Assemble.View.Common;
using LANRERO.ControllerInitialization.Model.BusinessLogic;
using Lorralor.Assemble.Model.Enum;
using LANRERO.Infrastructure;
using ControllerInitialization.Controls.Dialog;
using System.Linq;

namespace ControllerInitialization
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared wizard state, set only in the constructors; Window_Loaded passes this same
        /// instance to every child control, so it must exist before the window loads.
        /// </summary>
        public Configuration Configuration { get; set; }

        /// <summary>
        /// Leaves StartUp unset, so Window_Loaded shows the first tab and the user picks the action
        /// there.
        /// </summary>
        public MainWindow()
        {
            Configuration = new Configuration();
            // DataContext is set before InitializeComponent so XAML bindings already see this
            // window, and through it Configuration, when they are created.
            DataContext = this;

            InitializeComponent();
        }

        /// <summary>
        /// Preselects the action from the startup option; because StartUp is then non-null,
        /// Window_Loaded hides the first tab and jumps straight to controller or device selection.
        /// </summary>
        public MainWindow(StartUpOption startUpOption)
        {
            Configuration = new Configuration();
            SetStartUpOption(startUpOption);

            DataContext = this;
            InitializeComponent();
        }

        public MainWindow(StartUpOption startUpOption, InterfaceType[] interfaceTypes)
        {
            Configuration = new Configuration();
            SetStartUpOption(startUpOption);

            DataContext = this;
            // InitializeComponent must run before the loop below, since the checkboxes inside
            // NetworkSelection only exist once the XAML is loaded.
            InitializeComponent();

            // Each listed interface type ticks its matching checkbox; repeats just set true again,
            // unlisted enum values fall to default and are ignored, and an empty array ticks
            // nothing.
            for (int i = 0; i < interfaceTypes.Length; i++)
            {
                switch (interfaceTypes[i])
                {
                    case InterfaceType.Backnet:
                        this.NetworkSelection.BacmetCheckbox.IsChecked = true;
                        break;
                    case InterfaceType.KNX:
                        this.NetworkSelection.KnxCheckbox.IsChecked = true;
                        break;
                    case InterfaceType.Modbus:
                        this.NetworkSelection.ModbusCheckbox.IsChecked = true;
                        break;
                    case InterfaceType.Ssh:
                        this.NetworkSelection.SSHCheckbox.IsChecked = true;
                        break;
                    // Sftp shares the SSH checkbox, so passing both Ssh and Sftp leaves that
                    // single box ticked.
                    case InterfaceType.Sftp:
                        this.NetworkSelection.SSHCheckbox.IsChecked = true;
                        break;
                    case InterfaceType.Runtime:
                        this.NetworkSelection.RuntimeCheckbox.IsChecked = true;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Maps the startup option onto the action; Editor and Login both become Logon, and any
        /// value without a case leaves Action as Configuration's constructor set it.
        /// </summary>
        private void SetStartUpOption(StartUpOption startUpOption)
        {
            Configuration.StartUp = startUpOption;

            switch (Configuration.StartUp)
            {
                default:
                    break;
                case StartUpOption.Install:
                    Configuration.Action = LANREROAction.Install;
                    break;
                case StartUpOption.Update:
                    Configuration.Action = LANREROAction.Update;
                    break;
                case StartUpOption.Restart:
                    Configuration.Action = LANREROAction.Restart;
                    break;
                case StartUpOption.Editor:
                    Configuration.Action = LANREROAction.Logon;
                    break;
                case StartUpOption.Login:
                    Configuration.Action = LANREROAction.Logon;
                    break;
                case StartUpOption.Logs:
                    Configuration.Action = LANREROAction.Log;
                    break;
            }
        }

        /// <summary>
        /// Hides both navigation buttons and the last two stage headers until TabChange decides
        /// what the landing tab needs, then wires the shared Configuration into the child controls.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.buttonBack.Visibility = Visibility.Hidden;
            this.buttonNext.Visibility = Visibility.Hidden;

            this.stage3.Visibility = Visibility.Hidden;
            this.stage4.Visibility = Visibility.Hidden;

            // Every child control gets the same Configuration instance, so a choice made on one
            // tab is visible to the controls on later tabs.
            this.actionSelection.Configuration = this.Configuration;
            this.versionSelection.Configuration = this.Configuration;

            this.NetworkSelection.Configuration = this.Configuration;

            this.executeControl.Configuration = this.Configuration;
            this.restartControl.Configuration = this.Configuration;

            this.loggingControl.Configuration = this.Configuration;

            // With a startup option the action tab is skipped: TabChange(1) moves one step on from
            // the initial tab index, and stage1 stays hidden.
            if (Configuration.StartUp != null)
            {
                this.stage1.Visibility = Visibility.Hidden;

                // In logon mode a double-click on a device closes the window, and the Next button
                // is relabelled as a close button, matching buttonNext_Click, which closes for
                // Editor and Login.
                if (Configuration.Action == LANREROAction.Logon)
                {
                    this.NetworkSelection.networkDevices.MouseDoubleClick += NetworkDevices_MouseDoubleClick;

                    this.buttonNext.Content = "SCHLIESSEN";
                }

                TabChange(1);
            }
            else
            {
                this.stage1.Visibility = Visibility.Visible;
            }
        }

        private void buttonBack_Click(object sender, RoutedEventArgs e)
        {
            TabChange(-1);
        }

        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            // Editor and Login startups end the wizard on the device or controller tab instead of
            // advancing; both map to Logon, whose stages 3 and 4 are hidden.
            if (Configuration.StartUp == StartUpOption.Editor || Configuration.StartUp == StartUpOption.Login)
            {
                this.Close();
            }
            else
            {
                TabChange(1);
            }
        }

        /// <summary>
        /// Moves by step (+1 forward, -1 back) from the current tab after passing the guards below,
        /// then the case for the destination tab sets headers, visibility and background work. It
        /// calls itself with -1 when the controller dialog on tab 2 is cancelled.
        /// </summary>
        public void TabChange(int step)
        {
            //Set index of actual tab
            int tabIndex = this.mainTabControl.SelectedIndex;
            // Called on every navigation, before any guard below reads Controller or IsSshOnly.
            Configuration.CheckControllerType();

            // Leaving tab 2 forward is blocked while no controller is chosen; this guard and the
            // two dialog guards below never block a backward move.
            if (tabIndex == 2 && step > 0 && Configuration.Controller == null)
            {
                return;
            }

            // For MécV and LinuxControllerLegacy, moving forward from tab 2 first asks through
            // DeleteUSBDialog, and a false result cancels the move.
            if (tabIndex == 2 && step > 0 && (Configuration.Controller == LANRERO.Infrastructure.Controller.MécV ||
                Configuration.Controller == LANRERO.Infrastructure.Controller.MécV ||
                Configuration.Controller == LANRERO.Infrastructure.Controller.MécV ||
                Configuration.Controller == LANRERO.Infrastructure.Controller.LinuxControllerLegacy))
            {

                DeleteUSBDialog deleteUSBDialog = new DeleteUSBDialog();

                bool? deleteUSB = deleteUSBDialog.ShowDialog();

                if (deleteUSB == false)
                {
                    return;
                }
            }

            // For a non-SSH-only install on a controller outside this exclusion list,
            // DeleteSDDialog asks instead; MécMiniV and MécVKNX are excluded here but not listed
            // in the USB check, so they pass without either dialog.
            if (tabIndex == 2 && step > 0 && Configuration.Action == LANREROAction.Install && !Configuration.IsSshOnly
                && !(Configuration.Controller == LANRERO.Infrastructure.Controller.MécV||
                Configuration.Controller == LANRERO.Infrastructure.Controller.MécMiniV||
                Configuration.Controller == LANRERO.Infrastructure.Controller.MécVKNX||
                Configuration.Controller == LANRERO.Infrastructure.Controller.LinuxControllerLegacy))
            {

                DeleteSDDialog deleteSDDialog = new DeleteSDDialog();

                bool? deleteSD = deleteSDDialog.ShowDialog();

                if (deleteSD == false)
                {
                    return;
                }
            }

            //Calculate new index depending on actual index and step
            int newIndex = tabIndex + step;

            //Check if the new index corresponds with an existing tab
            if (tabIndex == 3 && step < 0)
            {
                // Going back from the last tab skips tab 2: index 3 with step -1 would give 2, but
                // it becomes 0 without a startup option and 1 with one, because tab 0 is never
                // shown in that case.
                if (Configuration.StartUp == null)
                {
                    newIndex = 0;
                }
                else
                {
                    newIndex = 1;
                }
            }

            // Switching SelectedIndex shows the new tab; both buttons are made visible by default,
            // and the case below hides them where that tab needs it.
            mainTabControl.SelectedIndex = newIndex;
            this.buttonBack.Visibility = Visibility.Visible;
            this.buttonNext.Visibility = Visibility.Visible;

            int stepMultiplier;

            //Select new tab depending of the new index
            switch (mainTabControl.SelectedIndex)
            {
                default:
                    break;
                // Back on the action tab both buttons are hidden again, and for non-install
                // actions the network search started on tab 1 is stopped.
                case 0:
                    this.stage3.Visibility = Visibility.Hidden;
                    this.stage4.Visibility = Visibility.Hidden;

                    this.stage2.Header = "... wählen Sie eine Aktion aus um zum nächsten Schritt zu gelangen";
                    this.buttonBack.Visibility = Visibility.Hidden;
                    this.buttonNext.Visibility = Visibility.Hidden;

                    if (Configuration.Action != LANREROAction.Install)
                    {
                        this.NetworkSelection.StopSearch();
                    }

                    break;

                case 1:

                    this.ControllerSelection.Visibility = Visibility.Hidden;
                    this.NetworkSelection.Visibility = Visibility.Hidden;

                    this.stage3.Visibility = Visibility.Visible;
                    this.stage4.Visibility = Visibility.Visible;

                    // The controller is cleared on every entry to tab 1, so coming back forces a
                    // fresh choice, and the tab-2 guard blocks Next until one is set.
                    Configuration.Controller = null;
                    // Offsets the header numbers: with no startup option the action tab counts as
                    // step 1, so headers read 2, 3, 4; with a startup option they read 1, 2, 3.
                    stepMultiplier = 1;

                    if(Configuration.StartUp == null)
                    {
                        stepMultiplier = 2;
                    }

                    if(Configuration.StartUp == StartUpOption.Editor)
                    {
                        this.stage2.Header = "Controller auswählen";
                    }
                    else if(Configuration.StartUp == StartUpOption.Login)
                    {
                        this.stage2.Header = "Netzwerkgerät auswählen";
                    }
                    else
                    {
                        this.stage2.Header = (stepMultiplier).ToString() + ". Controller wählen";
                    }

                    switch (Configuration.Action)
                    {
                        case LANREROAction.Restart:
                            this.stage3.Header = (stepMultiplier + 1).ToString() + ". Anmeldedaten";
                            this.stage4.Header = (stepMultiplier + 2).ToString() + ". Neustarten";
                            break;
                        case LANREROAction.Log:
                            this.stage3.Header = (stepMultiplier + 1).ToString() + ". Anmeldedaten";
                            this.stage4.Header = (stepMultiplier + 2).ToString() + ". Logs";
                            break;
                        case LANREROAction.Logon:
                            // Logon ends the wizard on this tab, so the later stage headers are
                            // hidden rather than numbered.
                            this.stage3.Visibility = Visibility.Hidden;
                            this.stage4.Visibility = Visibility.Hidden;
                            break;
                        default:
                            this.stage3.Header = (stepMultiplier + 1).ToString() + ". Version wählen";
                            this.stage4.Header = (stepMultiplier + 2).ToString() + ". Installieren";
                            break;
                    }

                    // Install chooses the controller through ControllerSelection with Next hidden;
                    // every other action scans the network for a device instead.
                    if (Configuration.Action == LANREROAction.Install)
                    {
                        this.ControllerSelection.Visibility = Visibility.Visible;
                        this.buttonNext.Visibility = Visibility.Hidden;

                        if(Configuration.IsSshOnly)
                        {
                            // A search that versionSelection started on an earlier pass through
                            // tab 2 is stopped for SSH-only installs.
                            this.versionSelection.StopSearch();
                        }
                    }
                    else
                    {
                        this.NetworkSelection.Visibility = Visibility.Visible;

                        // A new NetworkScanner is created on each entry before the search starts;
                        // the search is stopped again when leaving for tab 0 or tab 2.
                        this.NetworkSelection.Helper = new NetworkScanner(1000);

                        if(Configuration.Action == LANREROAction.Log || Configuration.Action == LANREROAction.Restart || Configuration.Action == LANREROAction.Update || Configuration.StartUp == StartUpOption.Editor)
                        {
                            // The runtime checkbox is forced on for Log, Restart, Update and the
                            // Editor startup, in addition to any boxes ticked by the constructor.
                            this.NetworkSelection.RuntimeCheckbox.IsChecked = true;
                        }

                        this.NetworkSelection.StartSearch();

                        // Next is enabled in logon mode, where it closes the window, or when a
                        // device is already selected; otherwise it waits for a selection.
                        this.buttonNext.IsEnabled = (Configuration.Action == LANREROAction.Logon) || (this.NetworkSelection.networkDevices.SelectedItem != null);
                    }

                    // Back is collapsed when a startup option was given, since tab 0 cannot be
                    // reached then.
                    this.buttonBack.Visibility = (Configuration.StartUp != null ? Visibility.Collapsed : Visibility.Visible);

                    break;

                case 2:

                    if (Configuration.Action != LANREROAction.Install)
                    {
                        this.NetworkSelection.StopSearch();
                    }

                    // If no controller was set on tab 1, the dialog asks for one; if it is still
                    // null afterwards, the wizard returns to tab 1 and the break leaves the
                    // switch, skipping EnableButtonNext.
                    if(Configuration.Controller == null)
                    {
                        ControllerSelectionDialog controllerSelectionDialog = new ControllerSelectionDialog(Configuration);
                        controllerSelectionDialog.ShowDialog();

                        if(Configuration.Controller == null)
                        {
                            TabChange(-1);
                            break;
                        }
                    }
                    
                    {
                        // Defaults for every controller, overwritten per controller group below; a
                        // controller without a matching case keeps these values.
                        Configuration.Username = "root";
                        Configuration.Password = "";

                        if (Configuration.Action == LANREROAction.Install)
                        {
                            // For installs the controller decides the extra step: the first group
                            // shows BackupDialog, the V2 and Linux group switches to admin and
                            // starts a network search on versionSelection, and the VLVM model sets
                            // its own credentials and searches as well.
                            switch (Configuration.Controller)
                            {                                
                                case LANRERO.Infrastructure.Controller.Mec6000:
                                case LANRERO.Infrastructure.Controller.MécW22:
                                case LANRERO.Infrastructure.Controller.Mec3200_v1:
                                case LANRERO.Infrastructure.Controller.MécW22_fresh_install:
                                case LANRERO.Infrastructure.Controller.Mec6000_manual:
                                case LANRERO.Infrastructure.Controller.Mec3200_v2:
                                case LANRERO.Infrastructure.Controller.Mec3200_v1_GSM:
                                case LANRERO.Infrastructure.Controller.Mec3200_v1_Ext:
                                case LANRERO.Infrastructure.Controller.Mec3200_v2_GSM:
                                case LANRERO.Infrastructure.Controller.Mec3200_v2_Ext:
                                case LANRERO.Infrastructure.Controller.Mec3200_v1_Limited:
                                case LANRERO.Infrastructure.Controller.Mec3200_v2_Limited:
                                case LANRERO.Infrastructure.Controller.Mec6000_Limited:
                                    {
                                        BackupDialog backupDialog = new BackupDialog(Configuration);
                                        backupDialog.ShowDialog();
                                        break;
                                    }
                                case LANRERO.Infrastructure.Controller.MécVV2:
                                case LANRERO.Infrastructure.Controller.MécVV2KNX:
                                case LANRERO.Infrastructure.Controller.MécMiniVV2:
                                case LANRERO.Infrastructure.Controller.LinuxController:
                                    {
                                        Configuration.Username = "admin";

                                        this.versionSelection.Helper = new NetworkScanner();
                                        this.versionSelection.StartSearch();
                                        break;
                                    }
                                case LANRERO.Infrastructure.Controller.Mec3200_v1VLVM:
                                {
                                    Configuration.Username = "root";
                                    Configuration.Password = "<VLVM_CONTROLLER_PASSWORD>";

                                    this.versionSelection.Helper = new NetworkScanner();
                                    this.versionSelection.StartSearch();
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // For non-install actions only the password is chosen per controller
                            // group, and the username stays at its default.
                            if (Configuration.Controller != null)
                            {
                                switch (Configuration.Controller)
                                {
                                    case LANRERO.Infrastructure.Controller.Mec6000_manual:
                                    case LANRERO.Infrastructure.Controller.MécW22_fresh_install:
                                        Configuration.Password = "<CONTROLLER_PASSWORD>";
                                        break;

                                    case LANRERO.Infrastructure.Controller.Mec6000:
                                    case LANRERO.Infrastructure.Controller.MécW22:
                                    case LANRERO.Infrastructure.Controller.Mec3200_v1:
                                    case LANRERO.Infrastructure.Controller.Mec3200_v2:
                                    case LANRERO.Infrastructure.Controller.Mec3200_v1_GSM:
                                    case LANRERO.Infrastructure.Controller.Mec3200_v1_Ext:
                                    case LANRERO.Infrastructure.Controller.Mec3200_v2_GSM:
                                    case LANRERO.Infrastructure.Controller.Mec3200_v2_Ext:
                                    case LANRERO.Infrastructure.Controller.Mec3200_v1_Limited:
                                    case LANRERO.Infrastructure.Controller.Mec3200_v2_Limited:
                                    case LANRERO.Infrastructure.Controller.Mec6000_Limited:
                                    case LANRERO.Infrastructure.Controller.Mec3200_v1VLVM:
                                        Configuration.Password = "<CONTROLLER_PASSWORD>";
                                        break;

                                    case LANRERO.Infrastructure.Controller.MécVV2:
                                    case LANRERO.Infrastructure.Controller.MécVV2KNX:
                                    case LANRERO.Infrastructure.Controller.MécMiniVV2:
                                    case LANRERO.Infrastructure.Controller.LinuxController:
                                        Configuration.Password = "<CONTROLLER_PASSWORD>";
                                        break;
                                }
                            }
                        }

                        // Copies the chosen password into the version tab's password box so the
                        // user sees it prefilled.
                        this.versionSelection.password.Password = Configuration.Password;

                        // Restart skips the version step: the version control is not shown and
                        // Next is not disabled here.
                        if (Configuration.Action != LANREROAction.Restart)
                        {
                            this.versionSelection.Visibility = Visibility.Visible;
                            
                            if (Configuration.Action == LANREROAction.Install && !Configuration.IsSshOnly)
                            {
                                try
                                {
                                    // Reading SD cards can throw; the message asks the user to run
                                    // as administrator, and the wizard stays on this tab either
                                    // way.
                                    Configuration.LoadSDCards();
                                }
                                catch (Exception)
                                {
                                    MessageBox.Show("Bitte starten Sie das Programm als Administrator um die SDCards auszulesen.", "SDCards nicht auslesbar");
                                }
                            }

                            if(Configuration.Action == LANREROAction.Update || Configuration.Action == LANREROAction.Install)
                            {
                                try
                                {
                                    // The version list is rebuilt from InstallationBL for the
                                    // chosen controller, and the last entry is preselected; an
                                    // empty list leaves SelectedVersion null, and any exception is
                                    // reported as a connection problem.
                                    Configuration.SelectedVersion = null;
                                    Configuration.Versions.Clear();

                                    foreach (string version in InstallationBL.GetVersions(Configuration.Controller.Value))
                                    {
                                        Configuration.Versions.Add(version);
                                    }

                                    if(Configuration.Versions.Count > 0)
                                    {
                                        Configuration.SelectedVersion = Configuration.Versions.Last();
                                    }
                                }
                                catch (Exception)
                                {
                                    MessageBox.Show("Bitte überprüfen Sie Ihre Internetverbindung.", "Keine Internetverbindung");
                                }
                            }

                            // Next is switched off at this point, before
                            // versionSelection.EnableButtonNext runs after the block.
                            this.buttonNext.IsEnabled = false;
                        }
                    }

                    this.versionSelection.EnableButtonNext();
                    break;

                case 3:

                    // All three result controls are hidden first so only the one matching the
                    // action is shown; Logon has no case here, so none appears.
                    this.executeControl.Visibility = Visibility.Hidden;
                    this.restartControl.Visibility = Visibility.Hidden;
                    this.loggingControl.Visibility = Visibility.Hidden;

                    switch (Configuration.Action)
                    {
                        case LANREROAction.Install:

                            // An SSH-only install stops the version search started on tab 2 before
                            // installation begins.
                            if (Configuration.IsSshOnly)
                            {
                                this.versionSelection.StopSearch();
                            }

                            this.executeControl.Visibility = Visibility.Visible;
                            this.executeControl.Install();

                            // Back is disabled while an install runs; Restart and Log keep it
                            // enabled, and going back from here lands on tab 1 or 0 by the rule
                            // above.
                            this.buttonBack.IsEnabled = false;
                            break;

                        case LANREROAction.Restart:

                            this.restartControl.Visibility = Visibility.Visible;
                            this.restartControl.Restart();

                            this.buttonBack.IsEnabled = true;
                            break;

                        case LANREROAction.Log:

                            this.loggingControl.Visibility = Visibility.Visible;
                            this.loggingControl.StartRecording();

                            this.buttonBack.IsEnabled = true;
                            break;

                        case LANREROAction.Update:

                            // Update runs through the same executeControl.Install call as Install
                            // and also locks Back.
                            this.executeControl.Visibility = Visibility.Visible;
                            this.executeControl.Install();

                            this.buttonBack.IsEnabled = false;
                            break;
                    }

                    // Next is hidden on the last tab, since there is no further step.
                    this.buttonNext.Visibility = Visibility.Hidden;
                    break;
            }
        }
        /// <summary>
        /// Attached only in logon mode by Window_Loaded; a double-click on a device ends the wizard
        /// like the relabelled Next button.
        /// </summary>
        private void NetworkDevices_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
