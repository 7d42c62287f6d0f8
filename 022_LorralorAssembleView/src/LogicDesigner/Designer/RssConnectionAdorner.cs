/*
 * Manages dragging one end of a connection between two function-block port connectors on the
 * design canvas, and commits the result to the connection's port data. The constructor records the
 * connector ID, FB address and function-block GUID of both ends, and subscribes the connection's
 * PropertyChanged to AnchorPositionChanged. While the end is dragged, DragDelta hit-tests under
 * the mouse and redraws a preview path. HitConnector shows and hides connector tooltips as the
 * pointer moves. DragCompleted reattaches the moved end and compares the new ends with the
 * recorded ones. If they differ, it rebuilds the connection's RssConnectionValues and records the
 * new ends.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Core.Designer;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.View.LogicDesigner.Designer
{
    #region ConnectionAdorner
    public class RssConnectionAdorner : ConnectionAdorner, IDisposable
    {
        /// <summary>
        /// The canvas used for mouse hit testing and for finding function blocks by GUID when a
        /// drag is committed.
        /// </summary>
        RssDesignerCanvas designerCanvas;
        /// <summary>
        /// These six fields hold the ends of the connection as they were last committed, so a
        /// finished drag can be compared against them and the old port connectors can still be
        /// found.
        /// </summary>
        private byte sourceConId;
        private byte sinkConId;
        private ushort sourceFbAddress;
        private ushort sinkFbAddress;
        private string sourceFbGuid;
        private string sinkFbGuid;

        public RssConnectionAdorner(RssDesignerCanvas designer, RssConnection connection) : base(designer, connection)
        {
            //データを保持 May 07 2017
            designerCanvas = designer;
            // Records the starting ends before any drag, so that IsSameEndpoints has a baseline
            // for the first drag.
            StoreEndpoints(connection);

            this.connection = connection;

            this.connection.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(AnchorPositionChanged);
        }

        /// <summary>
        /// Setting this shows or hides tooltips when the connector under the pointer changes.
        /// Setting the same connector again changes no tooltip. Setting null hides the old tooltip.
        /// </summary>
        protected RssConnector HitConnector
        {
            get { return (RssConnector)base.HitConnector; }
            set
            {
                if (base.HitConnector != value)
                {
                    if (base.HitConnector != null)
                    {
                        HitConnector.HideToolTip();
                    }
                    if (value != null)
                    {
                        value.DisplayToolTip();
                    }
                }
                // The base value is assigned even when it is unchanged, so both branches above run
                // only on a real change.
                base.HitConnector = value;
            }
        }

        /// <summary>
        /// Copies the connector ID, FB address and function-block GUID from the connection's
        /// current source and sink into the snapshot fields.
        /// </summary>
        private void StoreEndpoints(RssConnection e)
        {
            RssConnector rc = e.Sink;
            RssConnector rs = e.Source;

            /*
                   * fbAddress, ConID、GUID
                   * */
            SetSourceEndpoint(rs.PortConnector.ConID, rs.PortConnector.Port.FBAddress, rs.PortConnector.Port.FunctionBlock.Guid);
            SetSinkEndpoint(rc.PortConnector.ConID, rc.PortConnector.Port.FBAddress, rc.PortConnector.Port.FunctionBlock.Guid);
        }

        /*
         * 
         * Speciality
         * @int short
         * 
         * fbAddress, ConID、GUID
         * */
        private void SetSinkEndpoint(byte conId, ushort fbAddress, string guid)
        {
            sinkConId = conId;
            sinkFbAddress = fbAddress;
            sinkFbGuid = guid;
        }

        private void SetSourceEndpoint(byte conId, ushort fbAddress, string guid)
        {
            sourceConId = conId;
            sourceFbAddress = fbAddress;
            sourceFbGuid = guid;
        }

        //May 25 2017, since we are overwriting the base class's event with the same name!
        protected override void thumbDragThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            base.thumbDragThumb_DragStarted(sender, e);
        }

        /// <summary>
        /// Runs when the drag ends. It reattaches the dragged end, and if either end changed it
        /// replaces the connection's value set and records the new ends. Any exception is logged
        /// instead of being thrown.
        /// </summary>
        protected override void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                if (HitConnector != null)
                {
                    HitConnector.HideToolTip();
                }
                ApplyHitConnector();
                RssConnection pc = connection as RssConnection;
                // Dropping the end back on the same port, or on an unsuitable target that makes it
                // fall back, leaves the stored ends equal, so nothing is rebuilt.
                if (IsSameEndpoints(pc))
                {
                    return;
                }
                // These lookups use the snapshot, which still describes the ends from before the
                // drag because StoreEndpoints runs only further down. ci and fbSink are therefore
                // the old port connectors.
                FunctionBlockRss sink = designerCanvas.CanvasFunctionBlock.Schema.FunctionBlock.FindFBGuid(sourceFbGuid);

                FunctionBlockRss source = designerCanvas.CanvasFunctionBlock.Schema.FunctionBlock.FindFBGuid(sinkFbGuid);
                PortConnector ci = sink.FindPortConnector(sourceFbAddress, sourceConId);
                PortConnector fbSink = source.FindPortConnector(sinkFbAddress, sinkConId);

                //Clear OLD Values
                pc.RssConnectionValues.Dispose();
                //From and To Properties Min and Max were not working in Sink
                //Need to remove minimum and Maximum for To Properties
                ((RssConnector)connection.Sink).PortConnector.MatchTypesAndLimits(((RssConnector)connection.Source).PortConnector);
                //Set New Values
                pc.RssConnectionValues = new RssConnectionValues(designerCanvas.CanvasFunctionBlock, pc.Source.PortConnector, pc.Sink.PortConnector);
                // Updates the snapshot to the new ends, so the next drag compares against this
                // result.
                StoreEndpoints(pc);
                pc.pk(ci, fbSink);
            }
            catch (Exception ex)
            {
                // The user sees a localized message, and the exception detail goes only to the
                // debug log.
                Log.Error(Globals.GetResourceValue("ExceptionOccurredPleaseResetGraph"));
                Log.Debug("Error :", ex);
            }
        }

        /// <summary>
        /// Decides which end moved. If the source is the fixed end, the sink was dragged, and the
        /// other way round. The dragged end is attached to the hit connector only when that
        /// connector accepts another connection on that side, has the right orientation and a type
        /// that PortConnector.CanConvert accepts. Otherwise it is set to dragConnector.
        /// </summary>
        private void ApplyHitConnector()
        {
            if (HitConnector != null && connection != null)
            {
                // For a new sink, the target must not face Right. For a new source, it must face
                // Right. So outputs are taken to face right.
                if (connection.Source == fixConnector)
                {
                    //Mar 21 2017: Do not convert, if types are different!
                    if (HitConnector.PortConnector.CanAddSinkConnection() &&
                        HitConnector.Orientation != ConnectorOrientation.Right &&
                        PortConnector.CanConvert(((RssConnector)connection.Source).PortConnector, HitConnector.PortConnector))
                    {
                        //Connect to other connector
                        connection.Sink = HitConnector;
                    }
                    else
                    {
                        connection.Sink = dragConnector;
                    }
                }
                else
                {
                    //Mar 21 2017: Do not convert, if types are different!
                    if (HitConnector.PortConnector.CanAddSourceConnection() &&
                        HitConnector.Orientation == ConnectorOrientation.Right &&
                        PortConnector.CanConvert(((RssConnector)connection.Sink).PortConnector, HitConnector.PortConnector))
                    {
                        //Connect to other connector
                        connection.Source = HitConnector;
                    }
                    else
                    {
                        connection.Source = dragConnector;
                    }
                }
            }
            // Clears all drag state even when nothing was hit. Setting HitConnector to null also
            // hides any open tooltip, and clearing the path and dash array removes the preview
            // from the next render.
            HitDesignerItem = null;
            HitConnector = null;
            pathGeometry = null;
            connection.StrokeDashArray = null;
            InvalidateVisual();
        }

        protected override void thumbDragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The position is read relative to the adorner, and HitTesting uses that same point on
            // the canvas.
            Point hitPoint = Mouse.GetPosition(this);
            HitTesting(hitPoint);
            pathGeometry = UpdatePathGeometry(hitPoint);
            InvalidateVisual();
        }

        /// <summary>
        /// Walks up the visual tree from the element under the point. It stops at the fixed end's
        /// own designer item, so an end cannot reattach to the block it starts from. It also stops
        /// at the canvas.
        /// </summary>
        protected override void HitTesting(Point hitPoint)
        {
            bool foundConnector = false;

            DependencyObject hitObject = designerCanvas.InputHitTest(hitPoint) as DependencyObject;

            // The type check is exact, so a subclass of RssDesignerCanvas would not end the walk.
            while (hitObject != null && hitObject != fixConnector.ParentDesignerItem &&
                   hitObject.GetType() != typeof(RssDesignerCanvas))
            {
                /*
                   * Selecting Connector
                   * */
                if (hitObject is RssConnector)
                {
                    /*
                       * May 7 2017
                       * Record Connector ...
                       * */
                    HitConnector = hitObject as RssConnector;
                    foundConnector = true;
                }
                if (hitObject is RssDesignerItem)
                {
                    /*
                       * Selecting Item
                       * */
                    HitDesignerItem = hitObject as RssDesignerItem;
                    // A connector counts only when it was met below a designer item. Hitting an
                    // item's body away from its connectors clears HitConnector.
                    if (!foundConnector)
                    {
                        HitConnector = null;
                    }
                    return;
                }
                hitObject = VisualTreeHelper.GetParent(hitObject);
            }
            // Reached when no designer item was found, or the walk hit the fixed end's item or the
            // canvas. Both hit targets are cleared.
            HitConnector = null;
            HitDesignerItem = null;
        }


        /// <summary>
        /// Returns true only when all three fields match the snapshot at both ends. A change at
        /// either end returns false.
        /// </summary>
        private bool IsSameEndpoints(RssConnection e)
        {
            RssConnector rc = e.Sink;
            RssConnector rs = e.Source;

            if (rs.PortConnector.ConID != sourceConId || rs.PortConnector.Port.FBAddress != sourceFbAddress ||
                rs.PortConnector.Port.FunctionBlock.Guid != sourceFbGuid)
            {
                return false;
            }
            if (rc.PortConnector.ConID != sinkConId || rc.PortConnector.Port.FBAddress != sinkFbAddress ||
                rc.PortConnector.Port.FunctionBlock.Guid != sinkFbGuid)
            {
                return false;
            }
            return true;
        }

        #region IDisposable Support
        /// <summary>
        /// Detaches the PropertyChanged handler added in the constructor.
        /// </summary>
        public void Dispose()
        {
            if (connection != null)
            {
                connection.PropertyChanged -= AnchorPositionChanged;
            }
        }
        #endregion
    }
    #endregion
}
