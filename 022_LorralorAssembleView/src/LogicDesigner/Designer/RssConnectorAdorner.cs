using Lorralor.Core;
using Lorralor.Core.Designer;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
    /// <summary>
    /// Adorner that draws a link being dragged out of an RssConnector and tracks the connector or
    /// block under the mouse.
    /// </summary>
    public class RssConnectorAdorner : ConnectorAdorner
    {
        public RssConnectorAdorner(RssDesignerCanvas designer, RssConnector sourceConnector)
            : base(designer, sourceConnector)
        {
        }

        #region Properties

        protected RssDesignerCanvas DesignerCanvas
        {
            get
            {
                return (RssDesignerCanvas)base.DesignerCanvas;
            }
            set
            {
                base.DesignerCanvas = value;
            }
        }

        protected RssConnector SourceConnector
        {
            get
            {
                return (RssConnector)base.SourceConnector;
            }
            set
            {
                if (base.SourceConnector != value)
                {
                    if (base.SourceConnector != null)
                    {

                        // Reads the old value before base.SourceConnector is replaced below; the
                        // tooltip only changes when the connector actually changes.
                        SourceConnector.HideToolTip();
                    }
                    if (value != null)
                    {
                        value.DisplayToolTip();
                    }
                }
                base.SourceConnector = value;
            }
        }
        protected RssDesignerItem HitDesignerItem
        {
            get
            {
                return (RssDesignerItem)base.HitDesignerItem;
            }
            set
            {
                base.HitDesignerItem = value;
            }
        }
        protected RssConnector HitConnector
        {
            get { return (RssConnector)base.HitConnector; }
            set
            {
                if (base.HitConnector != value)
                {
                    if (base.HitConnector != null)
                    {

                        // This reads the previous connector, because base.HitConnector is only
                        // replaced below, so its tooltip is the one hidden.
                        HitConnector.HideToolTip();
                    }
                    if (value != null)
                    {
                        value.DisplayToolTip();
                    }
                }
                base.HitConnector = value;
            }
        }
        #endregion Properties 

        /// <summary>
        /// Occurs when the user releases the mouse button
        /// </summary>
        /// <param name="e">The EventArgs of the event.</param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (SourceConnector != null)
            {
                SourceConnector.HideToolTip();
            }

            if (HitConnector != null)
            {
                HitConnector.HideToolTip();
            }
            // Tooltips are hidden first, and HitConnector may be null here if the mouse was
            // released over empty canvas or over a block but not a connector.
            DesignerCanvas.ri(HitConnector, SourceConnector);

            if (HitDesignerItem != null)
            {
                HitDesignerItem.IsDragConnectionOver = false;
            }
            if (this.IsMouseCaptured)
            {
                this.ReleaseMouseCapture();
            }
            AdornerLayer testlayer = AdornerLayer.GetAdornerLayer(DesignerCanvas);
            // The canvas may have no adorner layer; removing this adorner ends the drag overlay.
            if (testlayer != null)
            {
                testlayer.Remove(this);
            }
        }

        /// <summary>
        /// Creates the geometry of the connection.
        /// It connects the sourceConnector with either the position of the Mouse or a given hit target.
        /// </summary>
        /// <param name="position">The position of the mouse.</param>
        /// <returns>The geometry between the source and the target/mouse position.</returns>
        protected override PathGeometry GetPathGeometry(Point position)
        {
            return base.GetPathGeometry(position);
        }

        /// <summary>
        /// Occurs when another node is hit while the user is dragging the mouse.
        /// </summary>
        /// <param name="e">The EventArgs of the event.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (IsMouseCaptured == false)
                    this.CaptureMouse();

                // Hit targets are updated before the geometry so the line is drawn with this
                // move's targets.
                UpdateHitTargets(e.GetPosition(this));
                PathGeometry = GetPathGeometry(e.GetPosition(this));
                this.InvalidateVisual();
            }
            else
            {
                if (IsMouseCaptured)
                    this.ReleaseMouseCapture();
            }
        }

        private void UpdateHitTargets(Point hitPoint)
        {
            bool foundHit = false;      // a Connector has been found

            // get the element under the mouse
            var element = DesignerCanvas.InputHitTest(hitPoint) as DependencyObject;

            // The walk stops at the source connector's own block and at the canvas, so neither can
            // become a hit target for the new link.
            while (element != null && element != SourceConnector.ParentDesignerItem && element.GetType() != typeof(RssDesignerCanvas))
            {
                // check if element is a Connector and return

                if (element is RssConnector)
                {
                    HitConnector = element as RssConnector;
                    foundHit = true;
                }

                if (element is RssDesignerItem)
                {
                    HitDesignerItem = element as RssDesignerItem;

                    // A connector is always below its block in the visual tree, so reaching the
                    // block without one means only the block was hit.
                    if (foundHit == false)
                        HitConnector = null;

                    return;
                }

                element = VisualTreeHelper.GetParent(element) as DependencyObject;
            }

            // if there is no Connector or DataItem in the current path, we have to set hitconnector to null to avoid
            // confusing the AdornerLayer
            HitConnector = null;
            HitDesignerItem = null;
        }
    }
}
