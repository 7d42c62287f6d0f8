/*
 * Shows the modules of a SchemaRss as Device rows in a grid and lets the user place function-block
 * ports onto module pins. Assigning Schema rebuilds the Devices collection and subscribes to the
 * schema's module add and remove events, so the rows follow the schema from then on. The hosting
 * view calls the public methods to highlight pins that can take a port, release assignments, focus
 * the row holding a port, and auto-assign every unassigned port in a fixed order of port
 * categories. Context-menu and row-button handlers remove, duplicate or move modules, add or
 * remove dynamic pins, and send EnOcean or SMI commands for particular module types. Schema must
 * be set before Refresh, AutoAssignPorts or any handler that reads schema, since none of them
 * check it for null.
 */
using DevComponents.WPF.Controls;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Lorralor.Assemble.Model.Applications;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Communication.EnOcean;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Communication.SMI;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Modules.Assignment;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.ViewModel.Ports.Futus;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ViewModel.Modules.Assignment;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Core;
using Lorralor.Core.Logging;
using Lorralor.Assemble.Model.Connect;
using System.Linq;
using Lorralor.Assemble.View.Controls;
using Lorralor.Assemble.ViewModel.Views;
using Lorralor.Assemble.ViewModel.Views.IView;

namespace Lorralor.Assemble.View.Controls.Hardware
{
    /// <summary>
    /// Interaction logic for AssignmentList.xaml
    /// </summary>
    public partial class AssignmentList : UserControl
    {
        /// <summary>
        /// Module address that AutoAssignPorts compares against: the Kombi pairing pass and the
        /// final catch-all pass only consider ports whose module has this address.
        /// </summary>
        private const ulong FusionAddress = 65535;

        /// <summary>
        /// Backing store for the grid rows, one Device per module. Device_Initialize rebuilds it
        /// and the ModulAdded and ModulRemoved handlers keep it in step with the schema afterwards.
        /// </summary>
        private ObservableCollection<Device> devices = new ObservableCollection<Device>();

        public AssignmentList()
        {
            InitializeComponent();
            // Making the control its own DataContext lets the XAML bind straight to Devices and
            // the other public members.
            DataContext = this;

            // Only the Ribbon layout changes the grid's visual style; every other layout keeps the
            // grid's default.
            switch (Globals.Layout)
            {
                case CorporateDesign.Ribbon:
                    SyncProcessGrid.VisualStyle = VisualStyle.Metro;
                    break;
                case CorporateDesign.RibbonFlat:
                    break;
                case CorporateDesign.Classic:
                    break;
                default:
                    break;
            }
            // The casts assume the first three context-menu items are MenuItems whose Icon is an
            // Image; if the menu order in the XAML changes, these lines throw or set the wrong
            // icon.
            if (Globals.Layout != CorporateDesign.RibbonFlat)
            {
                ((Image)((MenuItem)SyncProcessGrid.ContextMenu.Items[0]).Icon).Source = ImageLoader.LoadImage(Project.System, Globals.ImageUrl + "clear_16.png");
                ((Image)((MenuItem)SyncProcessGrid.ContextMenu.Items[1]).Icon).Source = ImageLoader.LoadImage(Project.System, Globals.ImageUrl + "delete_16.png");
                ((Image)((MenuItem)SyncProcessGrid.ContextMenu.Items[2]).Icon).Source = ImageLoader.LoadImage(Project.System, Globals.ImageUrl + "edit_16.png");
            }

            this.Loaded += new RoutedEventHandler(AssignmentList_Loaded);
        }

        void AssignmentList_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region Private Variables

        /// <summary>
        /// Null until Schema is assigned.
        /// </summary>
        private SchemaRss schema;

        #endregion

        #region Public Properties

        /// <summary>
        /// The old schema's handlers are detached before the field changes, so a replaced schema
        /// can no longer add or remove rows here. Setting null only detaches and leaves the current
        /// rows in place.
        /// </summary>
        public SchemaRss Schema
        {
            get { return schema; }
            set
            {
                if (schema != null)
                {
                    schema.ModulAdded -= new RssEventHandler(Schema_ModulAdded);
                    schema.ModulRemoved -= new RssEventHandler(Schema_ModulRemoved);
                }

                schema = value;

                if (schema != null)
                {
                    // The list is rebuilt before the new handlers are attached, so rows for
                    // modules that already exist come only from Device_Initialize.
                    Device_Initialize();
                    schema.ModulAdded += new RssEventHandler(Schema_ModulAdded);
                    schema.ModulRemoved += new RssEventHandler(Schema_ModulRemoved);
                }
            }
        }

        /// <summary>
        /// Unlike Device_Initialize, no sort or FarbtouchJumper filter is applied: the new row is
        /// simply appended, and address order returns only after Refresh or a new Schema.
        /// </summary>
        private void Schema_ModulAdded(object source)
        {
            Device device = new Device();
            device.Module = (ModulBase)source;
            Devices.Add(device);
        }

        private void Schema_ModulRemoved(object source)
        {
            // Rows are matched by module reference. If no row wraps the module, for example a
            // FarbtouchJumper skipped during initialization, nothing is removed.
            Device first = Devices.FirstOrDefault(e => e.Module == (ModulBase)source);
            if (first != null)
            {
                Devices.Remove(first);
            }
        }

        #endregion

        #region Clear, Remove, Init List

        private void OnDeleteRow(object sender, RoutedEventArgs e)
        {
            // Rows vanish through Schema_ModulRemoved when the schema raises ModulRemoved, not
            // here. Unlike OnClear, this asks for confirmation even when nothing is selected.
            if (MessageBox.Show(Globals.GetResourceValue("ModulClear"), Globals.GetResourceValue("Confirm_Title"), MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
            {
                foreach (Device device in this.SyncProcessGrid.SelectedItems)
                {
                    this.schema.RemoveModul(device.Module);
                }
            }
            // Marking the routed event handled stops it from bubbling to parent elements.
            e.Handled = true;
        }

        public ObservableCollection<Device> Devices
        {
            get { return devices; }
        }

        /// <summary>
        /// Rebuilds every row from the current schema. Device_Initialize dereferences schema, so
        /// this throws a NullReferenceException if Schema was never set.
        /// </summary>
        public void Refresh()
        {
            Device_Initialize();
        }

        private void Device_Initialize()
        {
            Device_Clear();
            // Rows are ordered by DisplayAddress using SemiNumericComparerString. Null entries and
            // FarbtouchJumper modules get no row.
            foreach (ModulBase modul in schema.ModulesRss.Values.OrderBy(e => e.DisplayAddress, new SemiNumericComparerString()))
            {
                if (modul != null && modul.ModulType != Lorralor.Assemble.Model.Modules.ModulTypes.FarbtouchJumper)
                {
                    Device device = new Device();
                    device.Module = modul;
                    Devices.Add(device);
                }
            }
        }

        /// <summary>
        /// Every row is disposed before the collection is emptied, so no row is dropped without
        /// Dispose being called on it.
        /// </summary>
        private void Device_Clear()
        {
            foreach (Device device in Devices)
            {
                device.Dispose();
            }
            Devices.Clear();
        }

        #endregion

        #region Dynamic Pins

        /// <summary>
        /// The button's Tag carries its Device row. Pins can only be added for modules that
        /// implement IDynamicPins with CanAddAndRemovePins set, and only when the dialog returns
        /// true.
        /// </summary>
        private void OnAddPins(object sender, RoutedEventArgs e)
        {
            bool ok = true;
            Device device = (Device)((Button)sender).Tag;
            IDynamicPins dynmod = device.Module as IDynamicPins;
            if (dynmod != null && dynmod.CanAddAndRemovePins)
            {
                InsertPinDialog insDialog = new InsertPinDialog(device.Module.Schema, null, device);
                if (insDialog.ShowDialog() == ok)
                {
                    // Dynamic pins are keyed after the fixed pins: with PinCount 8 and two
                    // existing assignments, the new key is 8 + 2 = 10.
                    var index = device.Module.PinCount + dynmod.AddressAssignment.Count;
                    dynmod.AddressAssignment.Add(index, insDialog.TextAddress);
                    // Pin names and the free count are refreshed before the new row is created, so
                    // the ModulPortItem is built against the updated module.
                    device.Module.InitializePinNames();
                    device.Module.RefreshFreeCount();
                    var item = new ModulPortItem(insDialog.MAddress, device, insDialog.TextAddress);
                    device.PortItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Removes the newest dynamic pin: the last PortItems row and the last AddressAssignment
        /// entry, matching how OnAddPins appends both.
        /// </summary>
        private void OnRemovePins(object sender, RoutedEventArgs e)
        {
            Device device = (Device)((Button)sender).Tag;
            if (device.PortItems.Count > 0)
            {
                ModulPortItem item = device.PortItems[device.PortItems.Count - 1];
                IDynamicPins dynmod = device.Module as IDynamicPins;
                // Requiring a non-empty AddressAssignment keeps fixed pins from being removed:
                // with no dynamic entries, nothing happens even though PortItems still has rows.
                if (dynmod != null && dynmod.CanAddAndRemovePins && ((IDynamicPins)device.Module).AddressAssignment.Count > 0)
                {
                    // The row's port is released before the row leaves the collection, so the port
                    // does not stay attached to a pin that no longer exists.
                    item.RemovePort();
                    device.PortItems.Remove(item);

                    ((IDynamicPins)device.Module).AddressAssignment.Remove(((IDynamicPins)device.Module).AddressAssignment.Last().Key);

                    device.Module.InitializePinNames();
                    device.Module.RefreshFreeCount();
                }
            }
        }

        #endregion  Dynamic Pins

        #region Set Highlight

        /// <summary>
        /// Called with the port the user is about to place. Rows that already hold a port are
        /// skipped. If the port itself is still free, SetHighlight decides for each free row; if it
        /// is already assigned, every free row is marked unable to take it.
        /// </summary>
        public void HighlightFreeItems(BasicPortBase port)
        {
            foreach (Device device in this.Devices)
            {
                foreach (ModulPortItem row in device.PortItems)
                {
                    if (!row.IsPortAssigned)
                    {
                        if (!port.IsAssigned)
                        {
                            row.SetHighlight(port);
                        }
                        else
                        {
                            row.CanSetPort = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets CanSetPort on every row, including rows that HighlightFreeItems never
        /// highlighted.
        /// </summary>
        public void ClearHighlight()
        {
            foreach (Device device in Devices)
            {
                foreach (ModulPortItem item in device.PortItems)
                {
                    item.CanSetPort = false;
                }
            }
        }

        #endregion

        #region Remove Assigned Ports

        /// <summary>
        /// Releases the port on every row of every device; the Device overload does the same for
        /// one row.
        /// </summary>
        public void RemoveAssignments()
        {
            foreach (Device device in Devices)
            {
                RemoveAssignments(device);
            }
        }

        public void RemoveAssignments(Device device)
        {
            foreach (ModulPortItem item in device.PortItems)
            {
                item.RemovePort();
            }
        }

        /// <summary>
        /// Two kinds of port are released: ports whose function block has the deleted block's Guid,
        /// and ports with no function block at all. Ports belonging to other blocks stay assigned.
        /// </summary>
        public void RemoveAssignedFB(FunctionBlockRss toDeleteFB)
        {
            foreach (Device device in Devices)
            {
                foreach (ModulPortItem item in device.PortItems)
                {
                    if (item.Port != null && item.Port.FunctionBlock != null && item.Port.FunctionBlock.Guid == toDeleteFB.Guid)
                    {
                        item.RemovePort();
                    }
                    else if (item.Port != null && item.Port.FunctionBlock == null)
                    {
                        item.RemovePort();
                    }
                }
            }
        }

        public void RemoveAssignedPort(BasicPortBase port)
        {
            // The row is found by module ID, and only the first item holding this exact port
            // instance is released before returning. If no row has a matching ID, nothing happens.
            Device device = Devices.FirstOrDefault(x => x.Module.ID == port.Modul.ID);
            if (device != null)
            {
                foreach (ModulPortItem item in device.PortItems)
                {
                    if (item.Port != null && item.Port == port)
                    {
                        item.RemovePort();
                        return;
                    }
                }
            }
        }
        #endregion

        #region Auto Assign

        /// <summary>
        /// Works in passes over one category at a time: FN inputs and outputs, basic FB inputs and
        /// outputs, program inputs and outputs, standard FB inputs and outputs, Kombi inputs
        /// (paired), Kombi outputs, then a catch-all. In each pass a port goes to the first device,
        /// in Devices order, whose AssignPortToModul returns true.
        /// </summary>
        public void AutoAssignPorts()
        {
            // This list is taken once and not refreshed between passes. A port placed in an
            // earlier pass is still offered again in any later pass whose filter matches it, and
            // whether that second offer is refused is up to AssignPortToModul.
            List<BasicPortBase> unassignedPorts = schema.GetUnAssignedPorts();

            foreach (BasicPortBase port in unassignedPorts.Where(x => x.IsFNInput))
            {
                foreach (Device device in Devices)
                {
                    if (device.AssignPortToModul(port))
                    {
                        break;
                    }
                }
            }

            foreach (BasicPortBase port in unassignedPorts.Where(x => x.IsFNOutput))
            {
                foreach (Device device in Devices)
                {
                    if (device.AssignPortToModul(port))
                    {
                        break;
                    }
                }
            }

            foreach (BasicPortBase port in unassignedPorts.Where(x => x.IsBasicFBInput))
            {
                foreach (Device device in Devices)
                {
                    if (device.AssignPortToModul(port))
                    {
                        break;
                    }
                }
            }

            foreach (BasicPortBase port in unassignedPorts.Where(x => x.IsBasicFBOutput))
            {
                foreach (Device device in Devices)
                {
                    if (device.AssignPortToModul(port))
                    {
                        break;
                    }
                }
            }

            foreach (BasicPortBase port in unassignedPorts.Where(x => x.IsProgrammInput))
            {
                foreach (Device device in Devices)
                {
                    if (device.AssignPortToModul(port))
                    {
                        break;
                    }
                }
            }

            foreach (BasicPortBase port in unassignedPorts.Where(x => x.IsProgrammOutput))
            {
                foreach (Device device in Devices)
                {
                    if (device.AssignPortToModul(port))
                    {
                        break;
                    }
                }
            }

            foreach (BasicPortBase port in unassignedPorts.Where(x => x.IsStandardFBInput))
            {
                foreach (Device device in Devices)
                {
                    if (device.AssignPortToModul(port))
                    {
                        break;
                    }
                }
            }

            foreach (BasicPortBase port in unassignedPorts.Where(x => x.IsStandardFBOutput))
            {
                foreach (Device device in Devices)
                {
                    if (device.AssignPortToModul(port))
                    {
                        break;
                    }
                }
            }

            // Auto-assign FF/PP to Kombi Ports
            foreach (BasicPortBase port in unassignedPorts.Where(x => x.IsKombiInput))
            {
                // Only Kombi inputs on the module with FusionAddress are paired. partner is found
                // in the schema's function-block tree from the address and Guid of the
                // counterpart's function block.
                if (port.Modul.Address == FusionAddress)
                {
                    KombiPortBase kom = (KombiPortBase)port;
                    BasicPortBase partner = (BasicPortBase)schema.FunctionBlock.FindPortRecursive(kom.PortMfc.KombiPort.FBAddress, kom.PortMfc.KombiPort.FunctionBlock.Guid);
                    // When the counterpart sits on a module with a different address, the input is
                    // sent to that module's row so both halves share a module. If that row is
                    // missing or has no free ports, a warning is logged instead, with an empty
                    // address when no row exists.
                    if (kom.PortMfc.KombiPort.Modul.Address != FusionAddress)
                    {
                        Device device = Devices.FirstOrDefault(x => x.Module.ID == kom.PortMfc.KombiPort.Modul.ID);
                        if (device != null && device.Module.FreePorts > 0)
                        {
                            if (!device.AssignPortToModul(port))
                            {
                                Log.Warn(string.Format(Globals.GetResourceValue("CouldNotAutoAssignPort"), port.DisplayCustomPortNameFB, device.Module.DisplayAddress, partner.DisplayCustomPortNameFB));
                            }
                        }
                        else
                        {
                            Log.Warn(string.Format(Globals.GetResourceValue("CouldNotAutoAssignPort"), port.DisplayCustomPortNameFB, device != null ? device.Module.DisplayAddress : string.Empty, partner.DisplayCustomPortNameFB));
                        }
                    }
                    else
                    {
                        // Both halves are on the FusionAddress module, so a device with two empty
                        // pins that suit the port kind is needed. Relay-type ports need
                        // OpenModeAllowed pins and phase-type ports need CommunicationCapable
                        // pins. Other Kombi port types are not handled by this loop.
                        foreach (Device device in Devices)
                        {
                            if (port is RelaisPort || port is TimeRelaisPort)
                            {
                                int portA = -1, portB = -1;
                                // Only pins 0 to PinCount-1 are scanned, and PortItems is indexed
                                // by pin number, so the first PinCount rows must be in pin order.
                                // Example: if pins 0 and 3 qualify while pins 1 and 2 are taken,
                                // portA is 0 and portB is 3.
                                for (int i = 0; i < device.Module.PinCount; i++)
                                {
                                    if (device.PortItems[i].Port == null && device.Module.GetPortTypesForPin(i).HasFlag(AssignablePortTypes.OpenModeAllowed))
                                    {
                                        if (portA == -1)
                                        {
                                            portA = i;
                                        }
                                        else
                                        {
                                            portB = i;
                                            break;
                                        }
                                    }
                                }
                                // portB stays -1 unless two qualifying pins were found, so a
                                // device with only one is skipped.
                                if (portB > -1)
                                {
                                    // Because of &&, the partner is only tried after the port
                                    // itself was placed. The device loop stops only when both
                                    // placements succeed.
                                    if (device.AssignPortToModul(port, portA) && device.AssignPortToModul(partner, portB))
                                    {
                                        break;
                                    }
                                }
                            }
                            else if (port is PhasePort || port is TimePhasePort)
                            {
                                int portA = -1, portB = -1;
                                for (int i = 0; i < device.Module.PinCount; i++)
                                {
                                    if (device.PortItems[i].Port == null && device.Module.GetPortTypesForPin(i).HasFlag(AssignablePortTypes.CommunicationCapable))
                                    {
                                        if (portA == -1)
                                        {
                                            portA = i;
                                        }
                                        else
                                        {
                                            portB = i;
                                            break;
                                        }
                                    }
                                }
                                // Same two-pin rule as the relay branch, but with
                                // CommunicationCapable pins.
                                if (portB > -1)
                                {
                                    if (device.AssignPortToModul(port, portA) && device.AssignPortToModul(partner, portB))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Kombi outputs get no pairing; they go to the first device that accepts them.
            foreach (BasicPortBase port in unassignedPorts.Where(x => x.IsKombiOutput))
            {
                foreach (Device device in Devices)
                {
                    if (device.AssignPortToModul(port))
                    {
                        break;
                    }
                }
            }

            // Worst case just assign whatever we have left
            foreach (BasicPortBase port in unassignedPorts)
            {
                // Only ports on the FusionAddress module reach this pass. Kombi ports whose mode
                // is Disabled are left out; every other port is offered to the devices in order.
                if (port.Modul.Address == FusionAddress)
                {
                    if (!(port is KombiPortBase) || ((KombiPortBase)port).CurrentPortMode != KombiPortModes.Disabled)
                    {
                        foreach (Device device in Devices)
                        {
                            if (device.AssignPortToModul(port))
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Rows with no container from ContainerFromItem are skipped. The row of the port's module
        /// is selected and expanded only if one of its items holds that exact port. Rows of other
        /// modules are deselected and collapsed. Keyboard focus then moves to the grid.
        /// </summary>
        public void FocusPort(BasicPortBase port)
        {
            foreach (Device device in this.Devices)
            {
                AdvGridRow row = this.SyncProcessGrid.ContainerFromItem(device, false) as AdvGridRow;
                if (row != null)
                {
                    if (device.Module.ID == port.Modul.ID)
                    {
                        foreach (ModulPortItem item in device.PortItems)
                        {
                            if (item.Port != null && item.Port == port)
                            {
                                row.IsDetailsSectionOpen = true;
                                this.SyncProcessGrid.SelectedItem = device;
                                break;
                            }
                        }
                    }
                    else
                    {
                        row.IsSelected = false;
                        row.IsDetailsSectionOpen = false;
                    }
                }
            }
            this.SyncProcessGrid.Focus();
        }

        private void SyncProcessGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolls by a tenth of the wheel delta, using integer division: a delta of 120 moves
            // the offset up by 12, and -120 moves it down by 12.
            this.SyncProcessGrid.ScrollViewer.ScrollToVerticalOffset(this.SyncProcessGrid.ScrollViewer.VerticalOffset - (e.Delta / 10));
        }

        private void OnClear(object sender, RoutedEventArgs e)
        {
            // Prompts only when something is selected. Rows are removed through
            // Schema_ModulRemoved as the schema drops each module. The event is not marked
            // handled.
            if (this.SyncProcessGrid.SelectedItems.Count > 0 && MessageBox.Show(Globals.GetResourceValue("ModulClear"), Globals.GetResourceValue("Confirm_Title"), MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
            {
                foreach (Device device in this.SyncProcessGrid.SelectedItems)
                {
                    this.schema.RemoveModul(device.Module);
                }
            }
        }

        private void OnDuplicate(object sender, RoutedEventArgs e)
        {
            // Only the primary SelectedItem is used; its module is passed to InsertDeviceDialog
            // along with the schema.
            if (this.SyncProcessGrid.SelectedItem != null)
            {
                Device device = (Device)SyncProcessGrid.SelectedItem;
                InsertDeviceDialog dialog = new InsertDeviceDialog(this.Schema, device.Module);
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Moves the selected modules to another communication interface. The interfaces offered
        /// come from the primary selection's CompatibleInterfaces.
        /// </summary>
        private void OnEdit(object sender, RoutedEventArgs e)
        {
            if (this.SyncProcessGrid.SelectedItems.Count > 0)
            {
                Device selDevice = (Device)SyncProcessGrid.SelectedItem;
                CommunicationInterfaceTypeFlags compatInterfaces = selDevice.Module.CompatibleInterfaces;

                foreach (Device device in this.SyncProcessGrid.SelectedItems)
                {
                    // Each selected module must share at least one interface flag with the primary
                    // selection, or the edit is cancelled. Example: primary A|B and another module
                    // B overlap on B and pass; a module with only C gives None and aborts.
                    if ((device.Module.CompatibleInterfaces & compatInterfaces) == CommunicationInterfaceTypeFlags.None)
                    {
                        MessageBox.Show(Globals.GetResourceValue("ModulEdit1"), Globals.GetResourceValue("Error_Caption"), MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }

                List<String> addrRequests = this.SyncProcessGrid.SelectedItems.OfType<Device>().Select(i => i.Module.DisplayAddress).ToList();
                // Two selected modules with the same DisplayAddress stop the edit, since moving
                // both would give them the same address on one interface.
                if (addrRequests.Count != addrRequests.Distinct().Count())
                {
                    MessageBox.Show(Globals.GetResourceValue("ModulEdit3"), Globals.GetResourceValue("Error_Caption"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                SelectInterfaceDialog dialog = new SelectInterfaceDialog(this.Schema, compatInterfaces);
                dialog.ShowDialog();
                // A null SelectedInterface means the dialog closed without a choice, and nothing
                // changes.
                if (dialog.SelectedInterface != null)
                {
                    List<String> errorList = new List<String>();
                    foreach (Device device in SyncProcessGrid.SelectedItems)
                    {
                        // Modules that would clash on the chosen interface are collected for the
                        // warning. All others are moved through UpdateModulAddress, keeping their
                        // current Address and passing the old display address.
                        if (ModulDummy.CheckExistingDuplicates(this.schema, dialog.SelectedInterface.ID, device.Module))
                        {
                            errorList.Add(device.Module.DisplayAddress);
                        }
                        else
                        {
                            string oldAddress = device.Module.DisplayAddress;
                            this.schema.UpdateModulAddress(device.Module, dialog.SelectedInterface, device.Module.Address, oldAddress);
                        }
                    }

                    if (errorList.Count > 0)
                    {
                        // Joins the failed addresses with ", " and trims the trailing two
                        // characters: ["1.2", "3"] becomes "1.2, 3".
                        string errorAddresses = string.Empty;
                        foreach (string x in errorList)
                        {
                            errorAddresses += x.ToString() + ", ";
                        }
                        if (errorAddresses.Length > 0)
                        {
                            errorAddresses = errorAddresses.Remove(errorAddresses.Length - 2);
                        }
                        MessageBox.Show(string.Format(Globals.GetResourceValue("ModulEdit2"), errorAddresses), Globals.GetResourceValue("Error_Caption"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on EasyEclNebenstelle and EasyEclSensor modules and uses the first
        /// EnoceanComPort in the schema. Any exception is logged and not rethrown, so the UI keeps
        /// running.
        /// </summary>
        private void OnTeachIn(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.SyncProcessGrid.SelectedItem != null)
                {
                    Device device = (Device)SyncProcessGrid.SelectedItem;
                    {
                        if (device.Module != null)
                        {
                            if (device.Module.ModulType == (ModulTypes.EasyEclNebenstelle) || device.Module.ModulType == (ModulTypes.EasyEclSensor))
                            {
                                IComPortMfc comPort = device.Module.Schema.ComPorts.FirstOrDefault(c => c is EnoceanComPort);
                                if (comPort != null && comPort is EnoceanComPort)
                                {
                                    (comPort as EnoceanComPort).SmackTeachInAny((byte)device.Module.Address);
                                }
                                else
                                {
                                    Lorralor.Core.Logging.Log.Error("Teach In Teach Out can't be executed.");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Log.Error("Teach In Teach Out", x);
            }
        }

        private void OnTeachOut(object sender, RoutedEventArgs e)
        {
            try
            {
                // The confirmation comes before the selection and type checks, so the user is
                // asked even when the command then does nothing.
                if (MessageBox.Show(Globals.GetResourceValue("ModulClear"), Globals.GetResourceValue("Confirm_Title"), MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
                {
                    if (this.SyncProcessGrid.SelectedItem != null)
                    {
                        Device device = (Device)SyncProcessGrid.SelectedItem;
                        {
                            if (device.Module != null)
                            {
                                // Only EasyEclNebenstelle modules proceed here; EasyEclSensor is
                                // accepted by teach-in but not by this command.
                                if (device.Module.ModulType == (ModulTypes.EasyEclNebenstelle))
                                {
                                    IComPortMfc comPort = device.Module.Schema.ComPorts.FirstOrDefault(c => c is EnoceanComPort);
                                    if (comPort != null && comPort is EnoceanComPort)
                                    {
                                        (comPort as EnoceanComPort).SmackTeachOutAllEVC((byte)device.Module.Address);
                                    }
                                    else
                                    {
                                        Lorralor.Core.Logging.Log.Error("Teach In Teach Out can't be executed.");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Log.Error("Teach In Teach Out", x);
            }
        }

        /// <summary>
        /// Runs only for EasyEcl modules that have an SmiComPort in their schema. Any exception is
        /// logged.
        /// </summary>
        private async void OnAutoaddressDevice(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.SyncProcessGrid.SelectedItem != null)
                {
                    Device device = (Device)SyncProcessGrid.SelectedItem;
                    {
                        if (device.Module != null)
                        {
                            if (device.Module.ModulType == ModulTypes.EasyEcl)
                            {
                                IComPortMfc comPort = device.Module.Schema.ComPorts.FirstOrDefault(c => c is SmiComPort);
                                if (comPort != null && comPort is SmiComPort)
                                {
                                    SmiComPort sComPort = (comPort as SmiComPort);
                                    // The topmost wait window is shown around AutoAddressModul.
                                    // That call is not awaited, so it runs to completion before
                                    // the window closes.
                                    var dlg = new WaitWindow();
                                    dlg.Topmost = true;
                                    dlg.Show();
                                    ResultInfo result = sComPort.AutoAddressModul(device.Module.ModulMfc);
                                    dlg.Close();

                                    // The insert dialog for the module opens only when the result
                                    // reports CanContinue.
                                    if (result.CanContinue)
                                    {
                                        InsertDeviceDialog dialog = new InsertDeviceDialog(this.Schema, device.Module);
                                        dialog.ShowDialog();
                                    }
                                }
                                else
                                {
                                    Lorralor.Core.Logging.Log.Error("Lonworks Autoaddress can't be performed.");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Log.Error("Autoaddressing: ", x);
            }
        }

        /// <summary>
        /// Follows the same pattern as OnAutoaddressDevice, but calls LoadSettings and shows no
        /// wait window. The insert dialog opens only when CanContinue is true.
        /// </summary>
        private void OnStartBasisAuto(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.SyncProcessGrid.SelectedItem != null)
                {
                    Device device = (Device)SyncProcessGrid.SelectedItem;
                    if (device.Module != null && device.Module.ModulType == ModulTypes.EasyEcl)
                    {
                        IComPortMfc comPort = device.Module.Schema.ComPorts.FirstOrDefault(c => c is SmiComPort);
                        if (comPort != null && comPort is SmiComPort)
                        {
                            if ((comPort as SmiComPort).LoadSettings(device.Module.ModulMfc).CanContinue)
                            {
                                InsertDeviceDialog dialog = new InsertDeviceDialog(this.Schema, device.Module);
                                dialog.ShowDialog();
                            }
                        }
                        else
                        {
                            Lorralor.Core.Logging.Log.Error("Loading the base settings can't be performed.");
                        }
                    }
                }
            }
            catch (Exception x)
            {
                Log.Error("Loading base settings: ", x);
            }
        }

        #endregion

        #region Sorting

        void SyncProcessGrid_SortByColumnRequested(object sender, SortByColumnRequestedEventArgs e)
        {
            // Only the address column is handled here; other columns fall through to the grid's
            // own sorting.
            if ((e.Column.Name == "ColumnAddress"))
            {
                // The cast works because the default view WPF creates over an ObservableCollection
                // is a ListCollectionView.
                ListCollectionView lv = (ListCollectionView)CollectionViewSource.GetDefaultView(this.SyncProcessGrid.ItemsSource);
                // The first request installs an ascending SemiNumericComparer. Later requests only
                // mark the event handled, so the address column stays ascending and does not
                // toggle.
                if ((lv.CustomSort is SemiNumericComparer) == false)
                {
                    System.Collections.IComparer cp = new SemiNumericComparer(System.ComponentModel.ListSortDirection.Ascending);
                    lv.CustomSort = cp;
                    e.Handled = true;
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        #endregion

        private void SyncProcessGrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            try
            {
                // All four special items are hidden first, so an item stays visible only if the
                // selected module's type calls for it.
                this.teachInOut.Visibility = Visibility.Collapsed;
                this.teachIn.Visibility = Visibility.Collapsed;
                this.startBasisAuto.Visibility = Visibility.Collapsed;
                this.autoAddress.Visibility = Visibility.Collapsed;

                if (this.SyncProcessGrid.SelectedItem != null)
                {
                    Device device = (Device)SyncProcessGrid.SelectedItem;
                    {
                        if (device.Module != null)
                        {
                            // EasyEclNebenstelle shows teachIn and teachInOut, while EasyEcl shows
                            // autoAddress, startBasisAuto and teachInOut. With no selection, or a
                            // module of any other type, all four stay hidden.
                            if (device.Module.ModulType == (ModulTypes.EasyEclNebenstelle))
                            {
                                teachIn.Visibility = Visibility.Visible;
                                teachInOut.Visibility = Visibility.Visible;
                            }
                            if (device.Module.ModulType == (ModulTypes.EasyEcl))
                            {
                                autoAddress.Visibility = Visibility.Visible;
                                startBasisAuto.Visibility = Visibility.Visible;
                                teachInOut.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
