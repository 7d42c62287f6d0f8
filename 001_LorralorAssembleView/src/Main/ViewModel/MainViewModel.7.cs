/*
 * Command handlers and save hooks of the main view model. Most handlers open a modal window or
 * dialog for the current schema and log any exception instead of letting it escape. The Dali and
 * KNX import handlers share one path: find or create a module per bus address, clear that module's
 * assignments, add one port item per chosen config to the current logic designer canvas in a grid,
 * then refresh each module's port items. SchemaSaving writes designer and visualization state into
 * the schema. SaveAndContinue lets the user save, discard or cancel before OpenSchema loads
 * another file.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.View.Main.Model;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Core.Logging;
using Lorralor.Assemble.View.Controls;
using Lorralor.Assemble.View.Controls.Bussystems;
using Lorralor.Assemble.View.Controls.Hardware;
using Lorralor.Assemble.View.LogicDesigner.Designer;
using Lorralor.Assemble.View.LogicDesigner.ViewModel;
using Lorralor.Assemble.View.ModulManager.View;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.ViewModel.ExportImport;
using Lorralor.Assemble.View.VisualDesigner.ViewModel;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Location;
using Lorralor.Assemble.Model.Communication.KNX;
using System.Linq;
using Lorralor.Assemble.Model.Ports.Extensions.KNX;
using Lorralor.Assemble.Model.Communication.Wago;

namespace Lorralor.Assemble.View.Main.ViewModel
{
  public partial class MainViewModel : Lorralor.Assemble.ViewModel.ViewModelBase, Lorralor.Assemble.ViewModel.Common.IInitialized
  {
    #region ManualAssignPorts
    /// <summary>
    /// Shows the manual assignment window modally; a failure while creating or showing it is only
    /// logged.
    /// </summary>
    private void ManualAssignPorts_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        ManualAssignModuls win = new ManualAssignModuls();
        win.ShowDialog();
      }
      catch (Exception ex)
      {
        Log.Error("Error at ManualAssignPorts_Executed: ", ex);
      }
    }
    #endregion

    #region RemoveAssignment
    private void RemoveAssignment_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        // Calls the parameterless RemoveAssignments overload, unlike the Dali and KNX imports
        // below, which pass a single device.
        DesignerGlobals.AssignmentList.RemoveAssignments();
      }
      catch (Exception ex)
      {
        Log.Error("Error at RemoveAssignment_Executed: ", ex);
      }
    }
    private void RemoveAssignmentPort_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        // A null result is tolerated. Only items whose Port is a BasicPortBase are released from
        // the assignment list; any other port type is skipped.
        List<RssDesignerItem> items = Lorralor.Assemble.View.LogicDesigner.ViewModel.LogicDesignerViewModel.ChangeAllList<RssDesignerItem>(true);
        if (items != null)
          foreach (RssDesignerItem item in items)
            if ((item.Port as BasicPortBase) != null)
              DesignerGlobals.AssignmentList.RemoveAssignedPort((item.Port as BasicPortBase));
      }
      catch (Exception ex)
      {
        Log.Error("Error at RemoveAssignment_Executed: ", ex);
      }
    }
    #endregion

    #region ConfigModules
    private void ConfigModules_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        // The cast throws InvalidCastException when the current schema is not a SchemaMfc; the
        // catch below logs it and no window opens.
        var currentSchema = ((Lorralor.Assemble.Model.Connect.SchemaMfc)Globals.CurrentSchema);
        // COM ports are disconnected before the module manager view is created and shown.
        currentSchema.DisconnectComPorts();
        ModulManagerView view = new ModulManagerView();
        Window win = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.HardwareAddressing.EAModuleTest"));
        win.ResizeMode = ResizeMode.CanResizeWithGrip;
        win.SizeToContent = SizeToContent.Manual;
        win.MinHeight = 650;
        win.MinWidth = 600;
        win.Content = view;
        win.ShowDialog();
        // Close is called on the view once the modal window has returned, whatever the dialog
        // result.
        view.Close();
      }
      catch (Exception ex)
      {
        Log.Error("Error at ConfigModules_Executed: ", ex);
      }
    }
    #endregion

    #region ConfigModulesModbus
    private void ConfigModulesModbus_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        // Same sequence as ConfigModules_Executed with the Modbus view. It reuses the same window
        // title resource and minimum size of 600 by 650.
        var currentSchema = ((Lorralor.Assemble.Model.Connect.SchemaMfc)Globals.CurrentSchema);
        currentSchema.DisconnectComPorts();
        ModulManagerModbusView view = new ModulManagerModbusView();
        Window win = Helper.GetApplicationWindow(Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.HardwareAddressing.EAModuleTest"));
        win.ResizeMode = ResizeMode.CanResizeWithGrip;
        win.SizeToContent = SizeToContent.Manual;
        win.MinHeight = 650;
        win.MinWidth = 600;
        win.Content = view;
        win.ShowDialog();
        view.Close();
      }
      catch (Exception ex)
      {
        Log.Error("Error at ConfigModulesModbus_Executed: ", ex);
      }
    }
    #endregion

    #region PrintModulAssignment
    private void PrintModulAssignment_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        // The print preview shows whatever document the schema builds for the module assignment.
        PrintPreview win = new PrintPreview(Globals.CurrentSchema.PrintModulAssignment());
        win.ShowDialog();
      }
      catch (Exception ex)
      {
        Log.Error("Error at PrintModulAssignment_Executed: ", ex);
      }
    }
    #endregion

    #region PrintZallavoPlan
    private void PrintZallavoPlan_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        // The title is the resource text followed by one space and the schema's display name; it
        // is used both on the plan and on the host window.
        String title = String.Format("{0} {1}", Globals.GetResourceValue("Lorralor.Assemble.Print.ZallavoPlan"), Globals.CurrentSchema.DisplayName);
        ZallavoPlan zallavoPlan = new ZallavoPlan();
        zallavoPlan.Title = title;

        // Load runs before the plan is placed in the window, so the window sizes itself to the
        // loaded content and cannot be resized.
        zallavoPlan.Load(Globals.CurrentSchema);

        Window win = Lorralor.Assemble.View.Common.Helper.GetApplicationWindow(title);
        win.ResizeMode = ResizeMode.NoResize;
        win.SizeToContent = SizeToContent.WidthAndHeight;
        win.Content = zallavoPlan;
        win.ShowDialog();
      }
      catch (Exception ex)
      {
        Log.Error("Error at PrintModulAssignment_Executed: ", ex);
      }
    }
    #endregion

    #region PrintModulOrder
    private void PrintModulOrder_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        PrintPreview win = new PrintPreview(Globals.CurrentSchema.PrintModulOrder());
        win.ShowDialog();
      }
      catch (Exception ex)
      {
        Log.Error("Error at PrintModulOrder_Executed: ", ex);
      }
    }
    #endregion

    #region PrintModulLabel
    private void PrintModulLabel_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        // CreateDataHardwareAssignmentPhoenixPrint must run before
        // GetExportDataHardwareAssignmentPhoenixPrint, which returns the rows it built.
        GroupingDataProvider provider = new GroupingDataProvider();
        provider.CreateDataHardwareAssignmentPhoenixPrint(Globals.CurrentSchema);
        List<List<string>> listData = provider.GetExportDataHardwareAssignmentPhoenixPrint();
        // The CSV name is "<display name> - <hardware assignment text>".
        ExcelExport.ExportCSV(Globals.CurrentSchema.DisplayName + " - " + Globals.GetResourceValue("Lorralor.Assemble.Toolbar.Lists.HardwareAssignment"), listData);
      }
      catch (Exception ex)
      {
        Log.Error("Error at PrintModulLabel_Executed: ", ex);
      }
    }
    #endregion

    #region ImportConfig (Dali)
    private void ImportConfigDali_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        // GetValueOrDefault treats a null dialog result as false, so closing the dialog without
        // confirming imports nothing.
        var dialogue = new ImportConfigDialog(Globals.CurrentSchema, Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.BuildingTechnologyDali);
        if(dialogue.ShowDialog().GetValueOrDefault())
        {
          // Clears the canvas selection before any new items are added.
          Lorralor.Assemble.View.LogicDesigner.Designer.DesignerGlobals.LogicDesignerViewModel.CurrentRssDesingerCanvas.SelectionService.ClearSelection();

          int x = 10;
          int y = 10;
          // Abstand zwischen den einzelnen Items in y richtung
          int yStep = 100;
          // Horizontal distance between items on the same line; the vertical spacing below uses
          // yStep plus 10.
          int xStep = 120;

          // Keeps only entries marked LoadConfig whose item is a DaliDevice; other config types
          // are dropped silently.
          var configObjects = dialogue.Configs.Where(i => i.LoadConfig).Select(i => i.ConfigItem).OfType<DaliDevice>().ToList();
          var ComInterface = dialogue.SelectedInterface;
          Dictionary<uint, Lorralor.Assemble.ViewModel.Modules.ModulBase> modules = new Dictionary<uint, Lorralor.Assemble.ViewModel.Modules.ModulBase>();
          foreach(var lineCount in configObjects.Select(i => i.Line).Distinct().ToList())
          {
            var module = Globals.CurrentSchema.FindModul(((ulong)lineCount) * 100000 + ComInterface.ComInterface.ID);
            if(module == null)
            {
              // A missing module is created with the line number as its address, bound to the
              // selected interface and added to the schema before it is used.
              var newModule = Lorralor.Assemble.ViewModel.Modules.ModulFactory.CreateModul(Globals.CurrentSchema, lineCount, Lorralor.Assemble.Model.Modules.ModulTypes.BuildingTechnologyDali);
              newModule.ConnectionObject = ComInterface.ComInterface;
              Globals.CurrentSchema.AddModul(newModule);
              module = newModule;
            }
            modules.Add(lineCount, module);
          }

          //Reset assigments
          foreach(var line in modules)
          {
            // First throws InvalidOperationException when no assignment device holds the module.
            // The outer catch then logs the error and ends the import at that point.
            var device = DesignerGlobals.AssignmentList.Devices.First(i => i.Module == line.Value);
            DesignerGlobals.AssignmentList.RemoveAssignments(device);
          }

          uint lastLineCount = 0;
          foreach(var port in configObjects)
          {
            var module = modules[port.Line];
            // x returns to the left margin whenever the line differs from the previous device's
            // line, so each line starts a new row.
            if(lastLineCount != port.Line)
            {
              lastLineCount = port.Line;
              x = 10;
            }
            y = (int)(10 + (long)port.Line * (yStep + 10));
            ushort address = (ushort)port.Address;

            // An address of 0xFFFF keeps its value. Any other address is offset by port type: Bit
            // +0, Byte and Float +2, Dword +66, Word +82. For example, a Word at address 5 becomes
            // 87.
            if(address != 0xFFFF)
            {
              switch(port.Type)
              {
                case Lorralor.Assemble.Model.Ports.Wago.DaliPortType.Bit: break;
                case Lorralor.Assemble.Model.Ports.Wago.DaliPortType.Byte: address += 2; break;
                case Lorralor.Assemble.Model.Ports.Wago.DaliPortType.Float: address += 2; break;
                case Lorralor.Assemble.Model.Ports.Wago.DaliPortType.Dword: address += 66; break;
                case Lorralor.Assemble.Model.Ports.Wago.DaliPortType.Word: address += 82; break;
              }
            }
            // AddNewItem receives the Dali port type as a byte, then the module, the address and
            // the position, with y passed before x.
            DesignerGlobals.LogicDesignerViewModel.CurrentRssDesingerCanvas.AddNewItem(Lorralor.Assemble.Model.Ports.PortTypes.Dali, (byte)port.Type, module, address, y, x, port.Name);
            x += xStep;
            // The module's free count is refreshed after each item is added.
            module.RefreshFreeCount();
          }

          // Once all items are on the canvas, every imported module's assignment device rebuilds
          // its port items.
          foreach(var line in modules)
            DesignerGlobals.AssignmentList.Devices.First(i => i.Module == line.Value).UpdatePortItems();
        }
      }
      catch(Exception ex)
      {
        Log.Error("Error at ImportConfigDali_Executed: ", ex);
      }
    }
    #endregion
    #region FindDevicesBacnet
    private void FindDevicesBacnet_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        // The dialog result is not used; any effect comes from the dialog itself.
        var dialog = new FindDevicesDialog(Globals.CurrentSchema, Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Bacnet);
        dialog.ShowDialog();
      }
      catch(Exception ex)
      {
        Log.Error("Error at FindDevicesBacnet_Executed: ", ex);
      }
    }
    #endregion

    #region FindDevicesEnocean
    private void FindDevicesEnocean_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        var dialog = new FindDevicesDialog(Globals.CurrentSchema, Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Enocean);
        dialog.ShowDialog();
      }
      catch(Exception ex)
      {
        Log.Error("Error at FindDevicesEnocean_Executed: ", ex);
      }
    }
    #endregion
    #region FindDevicesKNX

    private void FindDevicesKNX_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        // The KNX handler uses the import dialog, like the Dali import, not FindDevicesDialog.
        var dialogue = new ImportConfigDialog(Globals.CurrentSchema, Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.KNX);
        if(dialogue.ShowDialog().GetValueOrDefault())
        {
          Lorralor.Assemble.View.LogicDesigner.Designer.DesignerGlobals.LogicDesignerViewModel.CurrentRssDesingerCanvas.SelectionService.ClearSelection();

          int x = 10;
          int y = 10;
          // Abstand zwischen den einzelnen Items in y richtung
          int yStep = 100;
          int xStep = 120;

          var configObjects = dialogue.Configs.Where(i => i.LoadConfig).Select(i => i.ConfigItem).OfType<KnxConfiguration>().ToList();
          var ComInterface = dialogue.SelectedInterface;
          Dictionary<uint, Lorralor.Assemble.ViewModel.Modules.ModulBase> modules = new Dictionary<uint, Lorralor.Assemble.ViewModel.Modules.ModulBase>();
          // Unlike the Dali loop, this iterates every selected config, not distinct addresses. Two
          // configs with the same group address make modules.Add throw ArgumentException, which
          // the outer catch logs.
          foreach(var device in configObjects)
          {
            // The group address string becomes an integer used both in the module key (intAddress
            // * 100000 + interface ID) and as the new module's address.
            var intAddress = GroupAddressFormatter.ConvertToHex(device.GroupAddress);

            var module = Globals.CurrentSchema.FindModul((ulong)intAddress * 100000 + ComInterface.ComInterface.ID);
            if(module == null)
            {
              var newModule = Lorralor.Assemble.ViewModel.Modules.ModulFactory.CreateModul(Globals.CurrentSchema, (ulong)intAddress, Lorralor.Assemble.Model.Modules.ModulTypes.KNX);
              newModule.ConnectionObject = ComInterface.ComInterface;
              // The module also keeps the group address in its original text form.
              newModule.SetTextAddress(device.GroupAddress);
              Globals.CurrentSchema.AddModul(newModule);
              module = newModule;
            }
            modules.Add((uint)intAddress, module);
          }

          //Reset assigments
          foreach(var device in modules)
          {
            var device1 = DesignerGlobals.AssignmentList.Devices.First(i => i.Module == device.Value);
            DesignerGlobals.AssignmentList.RemoveAssignments(device1);
          }


          foreach(var knxAdr in configObjects)
          {
            var intAddress = GroupAddressFormatter.ConvertToHex(knxAdr.GroupAddress);
            var module = modules[(uint)intAddress];
            // y is fixed at 120 for every KNX item, so all items form a single row and only x
            // advances, by 120 each time.
            y = 10 + (yStep + 10);

            // An Unknown data point type is replaced with Binär on the config object itself before
            // the item is created.
            if(knxAdr.DPT == Lorralor.Assemble.Model.Ports.Extensions.KNX.DataPointTypes.Unknown)
              knxAdr.DPT = Lorralor.Assemble.Model.Ports.Extensions.KNX.DataPointTypes.Binär;
            // A type other than Input or Output adds no item, but x still advances and the free
            // count is still refreshed.
            switch(knxAdr.Type)
            {
              case Lorralor.Assemble.View.Controls.Bussystems.KnxType.Input:
                // Input and output items are created with address 1 and the data point type as a
                // byte.
                DesignerGlobals.LogicDesignerViewModel.CurrentRssDesingerCanvas.AddNewItem(Lorralor.Assemble.Model.Ports.PortTypes.KnxInput, (byte)knxAdr.DPT, module, (ushort)1, y, x, knxAdr.Name);
                break;
              case Lorralor.Assemble.View.Controls.Bussystems.KnxType.Output:
                DesignerGlobals.LogicDesignerViewModel.CurrentRssDesingerCanvas.AddNewItem(Lorralor.Assemble.Model.Ports.PortTypes.KnxOutput, (byte)knxAdr.DPT, module, (ushort)1, y, x, knxAdr.Name);
                break;
            }
            x += xStep;
            module.RefreshFreeCount();
          }

          foreach(var device in modules)
            DesignerGlobals.AssignmentList.Devices.First(i => i.Module == device.Value).UpdatePortItems();
        }
      }
      catch(Exception ex)
      {
        Log.Error("Error at ImportConfigKNX_Executed: ", ex);
      }
    }
    #endregion

    #region FindDevicesModbus
    private void FindDevicesModbus_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        var dialog = new FindDevicesDialog(Globals.CurrentSchema, Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.Modbus);
        dialog.ShowDialog();
      }
      catch(Exception ex)
      {
        Log.Error("Error at FindDevicesModbus_Executed: ", ex);
      }
    }
    #endregion

    #region FindDevicesMBus
    private void FindDevicesMBus_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        var dialog = new FindDevicesDialog(Globals.CurrentSchema, Lorralor.Assemble.Model.Communication.Interfaces.CommunicationInterfaceTypes.MBus);
        dialog.ShowDialog();
      }
      catch(Exception ex)
      {
        Log.Error("Error at FindDevicesMBus_Executed: ", ex);
      }
    }
    #endregion

    #region
    private void AddRemovePlugins_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        // Opens plugin management modally for the current schema; the second argument is passed as
        // false.
        PluginManagementWindow win = new PluginManagementWindow(Globals.CurrentSchema, false);
        win.ShowDialog();
      }
      catch(Exception ex)
      {
        Log.Error("Error at AddRemovePlugins_Executed: ", ex);
      }
    }
    private void UsePlugin_Executed(object sender, ExecutedRoutedEventArgs e)
    {
    }

    #endregion

    #region AddComment
    private void AddComment_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        // Adds a comment control to the current logic designer canvas.
        DesignerGlobals.LogicDesignerViewModel.CurrentRssDesingerCanvas.AddCommentControl();
      }
      catch(Exception ex)
      {
        Log.Error("Error at AddComment_Executed: ", ex);
      }
    }
    #endregion

    #region DeleteComment
    private void DeleteComment_Executed(object sender, ExecutedRoutedEventArgs e)
    {
    }
    #endregion

    #region Statistics
    private void ConfigStatistic_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      try
      {
        // Returns silently when the application is not activated.
        if(!Globals.IsActivated())
          return;
        // Runs the statistics upload task for the current schema.
        Lorralor.Assemble.View.Controls.WorkerTasks.RunUploadStatistic(Globals.CurrentSchema);
      }
      catch(Exception ex)
      {
        Log.Error("Error at ConfigStatistic_Executed: ", ex);
      }
    }
    #endregion

    #region Saver
    /// <summary>
    /// Raised before the schema is written, so canvas state reaches the schema first.
    /// </summary>
    private void Saver_SchemaSaving(object sender, EventArgs e)
    {
      AcceptCurrentChanges();
    }

    /// <summary>
    /// Refreshes schema versions, then stores logic designer items, then visualization blocks.
    /// </summary>
    private static void AcceptCurrentChanges()
    {
      Globals.CurrentSchema.RefreshVersions();
      Classes.ContentModules.GetInstance().LogicDesigner.ConvertedViewModel.SaveAllDesignerItems();
      Classes.ContentModules.GetInstance().VisualDesigner.ConvertedViewModel.SaveVisualizationBlocks();
    }

    private void Saver_SchemaSaved(object sender, EventArgs e)
    {
      // Logs a localized confirmation once the save has finished.
      Log.Info(Globals.GetResourceValue("Lorralor.Assemble.Messages.SchemaSaved"));
    }
    #endregion

    #region SaveAndContinue
    /// <summary>
    /// Returns true when the caller may go on and false to abort. Designer items are saved first,
    /// so the counts below reflect the current canvas.
    /// </summary>
    internal Boolean SaveAndContinue()
    {
      try
      {
        Classes.ContentModules.GetInstance().LogicDesigner.ConvertedViewModel.SaveAllDesignerItems();
        // Prompts only when changes are possible, a schema is open and the schema has at least one
        // RSS port, function block or visualization block. Otherwise it returns true without
        // asking.
        if(Globals.CanHaveChanges && Globals.CurrentSchema != null)
        {
          // The cast to FunctionBlockMfc throws for other function block types; the catch below
          // then asks the error question instead.
          if((Globals.CurrentSchema.FunctionBlock.PortListRss.Count > 0)
              || (((Lorralor.Assemble.Model.Connect.FunctionBlockMfc)Globals.CurrentSchema.FunctionBlock).FunctionBlockList.Count > 0)
              || (Globals.CurrentSchema.FunctionBlock.VisualizationBlocks.Count > 0))
          {
            MessageBoxResult result = MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.SaveAndContinueQestion"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.Save"), MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
            // Cancel aborts. No continues without saving. Yes saves with the false flag and then
            // continues.
            if(result == MessageBoxResult.Cancel)
              return false;
            if(result == MessageBoxResult.No)
              return true;
            if(result == MessageBoxResult.Yes)
            {
              Saver.Save(Globals.CurrentSchema, false);
              return true;
            }
          }
        }
        return true;
      }
      catch(Exception ex)
      {
        // After any failure the user decides: only Yes continues, while No or Cancel aborts.
        Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Messages.SaveError"));
        Log.Debug("Error at saving: ", ex);
        if(MessageBox.Show(Globals.GetResourceValue("Lorralor.Assemble.MessageBox.SaveAndContinueQestionError"), Globals.GetResourceValue("Lorralor.Assemble.MessageBox.Titles.SaveError"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
          return true;
        else
          return false;
      }
    }
    #endregion

    #region OpenSchema
    /// <summary>
    /// Leaves the current schema open if the user cancels the save prompt. Otherwise it starts the
    /// internal open with an empty file name.
    /// </summary>
    public void OpenSchema()
    {
      try
      {
        if(Globals.CurrentSchema != null && !SaveAndContinue())
          return;

        OpenSchemaInternAsync(String.Empty);
      }
      catch(Exception ex)
      {
        Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Messages.OpenSchemaError"));
        Log.Debug("Open schema error: ", ex);
      }
    }

    /// <summary>
    /// The save prompt runs even when schema is null; a null schema then opens nothing.
    /// </summary>
    public void OpenSchema(SchemaRss schema)
    {
      try
      {
        if(Globals.CurrentSchema != null && !SaveAndContinue())
          return;

        // Opens by the given schema's file name.
        if(schema != null)
          OpenSchemaInternAsync(schema.FileName);
      }
      catch(Exception ex)
      {
        Log.Error(Globals.GetResourceValue("Lorralor.Assemble.Messages.OpenSchemaError"));
        Log.Debug("Open schema error: ", ex);
      }
    }
    #endregion
  }
}
