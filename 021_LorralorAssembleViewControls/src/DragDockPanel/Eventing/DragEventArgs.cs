/*
 * Carries the data for one drag step: how far the pointer moved horizontally and vertically, plus
 * the mouse event that caused the move. Every property is a plain read-write wrapper over its own
 * field, with no checks.
 */
using System;
using System.Windows.Input;

namespace Lorralor.Assemble.View.Controls.DragDockPanel.Eventing
{
    public class DragEventArgs : EventArgs
    {
        private double _HorizontalChange;
        private double _VerticalChange;
        private MouseEventArgs _MouseEventArgs;

        /// <summary>
        /// Leaves both changes at zero and the mouse event null until a caller sets them through
        /// the properties.
        /// </summary>
        public DragEventArgs()
        {
        }

        public DragEventArgs(double horizontalChange, double verticalChange, MouseEventArgs mouseEventArgs)
        {
            HorizontalChange = horizontalChange;
            VerticalChange = verticalChange;
            MouseEventArgs = mouseEventArgs;
        }

        public double HorizontalChange
        {
            get { return _HorizontalChange; }
            set { _HorizontalChange = value; }
        }


        public double VerticalChange
        {
            get { return _VerticalChange; }
            set { _VerticalChange = value; }
        }


        public MouseEventArgs MouseEventArgs
        {
            get { return _MouseEventArgs; }
            set { _MouseEventArgs = value; }
        }
    }
}
