/*
 * Binds a canvas item to its Port: it collects child connectors, copies port values, names and
 * module assignment into its text controls through thread-safe setters, and handles mouse input.
 * Mouse down can re-enable dragging through the shared DesignerGlobals.PreventItemDrag flag, and
 * mouse up turns it off again. Double-click asks the parent canvas to display the port's sub
 * function block. Property controls are built on the UI thread, and ReleaseControls resets the
 * editing flags and drops most control references.
 */
using CPE_Layout.V2._1.MIDABEX7.Common;
using Controller.V3._0.LANRERO.ControllerInitialization.Model.Common;
using DevComponents.WpfEditors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Lorralor.Assemble.Model.Common.INI;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Logic;
using Lorralor.Core;
using Lorralor.Core.Designer;
namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
    public partial class RssDesignerItem : DesignerItem, IDisposable, INotifyPropertyChanged
    {

        internal void LoadConnectors()
        {
            {
                // A new list is made on each call, so calling this again replaces the connectors
                // rather than adding duplicates.
                this.RssConnectors = new List<RssConnector>();
                List<UIElement> UiElements = new List<UIElement>();
                // GetChildren fills the list through the ref argument, and OfType then keeps only
                // the RssConnector elements.
                this.GetChildren(ref UiElements);
                List<RssConnector> RssConnectorList = UiElements.OfType<RssConnector>().ToList();
                this.RssConnectors.AddRange(RssConnectorList);
            }
        }

        public void ShowValue()
        {
            // Nothing is shown until the text block exists and a Port is bound.
            if (this.nameTextBlock != null && this.Port != null)
            {
                this.nameTextBlock.SetTextThreadSafe(this.Port.DisplayNameValueFB);
            }
        }


        public void ShowName()
        {
            if (this.nameLabel != null && this.Port != null)
            {
                this.nameLabel.SetTextThreadSafe(this.Port.CustomName);
            }

            // The description box gets the same CustomName text as the name label.
            if (this.descriptionBox != null && this.Port != null)
            {
                this.descriptionBox.SetTextThreadSafe(this.Port.CustomName);
            }
        }

        public void ShowAssignment()
        {
            if (this.assignmentLabel != null && this.Port != null)
            {
                // Only ports derived from BasicPortBase show an assignment; for any other port the
                // label keeps its current text and colour.
                if (this.Port as Lorralor.Assemble.ViewModel.Ports.BasicPortBase is Lorralor.Assemble.ViewModel.Ports.BasicPortBase item)
                {
                    this.assignmentLabel.SetTextThreadSafe(item.DisplayModulAssignment);
                    // Green marks a port assigned to a real module, and red marks the schema's
                    // NoModule value.
                    if (item.Modul != Globals.CurrentSchema.NoModule)
                    {
                        this.assignmentLabel.Foreground = Brushes.Green;
                    }
                    else
                    {
                        this.assignmentLabel.Foreground = Brushes.Red;
                    }
                }

            }

        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            {
                try
                {
                    // The flag is worked out before the base call, which may change the selection.
                    // It is true when this item is already selected, when nothing is selected, or
                    // when left Ctrl is up.
                    bool DeselectAll = false;
                    if (this.ParentCanvas.SelectionService.CurrentSelection.Contains(this) == true || this.ParentCanvas.SelectionService.CurrentSelection.Count == 0 || Keyboard.IsKeyUp(Key.LeftCtrl))
                    {
                        DeselectAll = true;
                    }
                    base.OnPreviewMouseDown(e);
                    // If the item is selected after base handling and the flag was set, dragging
                    // is allowed until OnPreviewMouseUp turns it off again.
                    if (this.ParentCanvas.SelectionService.CurrentSelection.Contains(this) && DeselectAll == true)
                    {
                        DesignerGlobals.PreventItemDrag = false;
                    }

                    // The properties panel and the canvas's current item are updated only in
                    // LogicPlan mode.
                    if (Globals.Mode == Lorralor.Assemble.ViewModel.Common.AssembleMode.LogicPlan)
                    {
                        this.DisplayProperties();
                        RssDesignerCanvas.CurrentDesignerItem = this;
                    }

                }
                catch (Exception ex)
                {
                    // Exceptions are logged and not rethrown, so a failed click does not end the
                    // input event.
                    Lorralor.Core.Logging.Log.Error(Globals.GetResourceValue("Designer.Canvas.Error.DesignerItemMouseException"), ex);
                }

            }

        }


        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            // Turning the flag back on at mouse up means dragging is allowed only between a
            // qualifying mouse down and the next mouse up.
            DesignerGlobals.PreventItemDrag = true;
            base.OnPreviewMouseUp(e);
        }


        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDoubleClick(e);

            // Only function block ports open a sub function block, and the request is sent only
            // when the direct parent is an RssDesignerCanvas.
            if (this.Port as Lorralor.Assemble.ViewModel.Ports.Logic.FunctionBlockPort is Lorralor.Assemble.ViewModel.Ports.Logic.FunctionBlockPort FbPort)
            {
                if (this.Parent as RssDesignerCanvas is RssDesignerCanvas Rdc)
                {
                    Rdc.OnDisplayFunctionBlockRequest((Lorralor.Assemble.ViewModel.Connect.FunctionBlockRss)FbPort.PortMfc.SubFunctionBlock);
                }

            }

        }


        /// <summary>
        /// Gets true if the currently selected FunctionBlock is different from the Parent FunctionBlock of this LANRERO.
        /// </summary>
        public bool IsLink
        {
            get
            {
                // With no canvas or no canvas function block, the item is never treated as a link.
                if (this.ParentCanvas == null || this.ParentCanvas.CanvasFunctionBlock == null)
                {
                    return false;
                }
                else
                {
                    // Both function blocks are compared by Guid, so IsLink is true only when the
                    // port belongs to a different function block than the one the canvas shows.
                    return !(((Lorralor.Assemble.Model.Connect.FunctionBlockMfc)this.Port.FunctionBlock).Guid == ((Lorralor.Assemble.Model.Connect.FunctionBlockMfc)this.ParentCanvas.CanvasFunctionBlock).Guid);
                }

            }

        }


        public RssDesignerCanvas ParentCanvas
        {
            get
            {
                // This returns null when the item is not placed directly on an RssDesignerCanvas.
                return this.Parent as RssDesignerCanvas;
            }
        }

        public void CreatePropertyControls()
        {
            // On the UI thread the controls are built at once. From another thread the build is
            // queued at Normal priority, so this method returns before the controls exist.
            if (this.Dispatcher.CheckAccess())
            {
                this.BuildPropertyControls();
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(this.BuildPropertyControls));
            }
        }

        private void ReleaseControls()
        {
            // The state flags are reset first, and the input controls are then set to null.
            // Null-checking methods such as ShowName stop writing to descriptionBox after this,
            // while nameLabel, nameTextBlock and assignmentLabel are left in place.
            this.isAutoLayoutPending = false;
            this.isChecked = false;
            this.isExpanded = false;
            this.isEditing = false;
            this.positionYInput = null;
            this.firstIntegerInput = null;
            this.connectorCountInput = null;
            this.descriptionBox = null;
            this.firstCheckBox = null;
            this.showRangeCheck = null;
            this.secondCheckBox = null;
            this.fourthCheckBox = null;
            this.firstTextBox = null;
            this.secondTextBox = null;
            this.thirdTextBox = null;
            this.configComboBox = null;
            this.actionButton = null;
            this.dataTypeCombo = null;
            this.directionCombo = null;
        }

    }

}
