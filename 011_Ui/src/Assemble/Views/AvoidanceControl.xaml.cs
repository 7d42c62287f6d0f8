/*
 * Turns mouse presses on the edge and corner elements of a window template into native resize
 * operations. Each of the eight handlers finds the Window that owns the templated element and gets
 * its native handle through WindowInteropHelper. It passes that handle and one ResizeDirection
 * value to mov. mov acts only while the left mouse button is still held, and then sends two
 * messages to that handle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Assemble.Views
{
    /// <summary>Ressourcen für den Fensterrahmen; Ränder und Ecken ändern die Fenstergröße.</summary>
    public sealed partial class WindowChromeResources : ResourceDictionary
    {
        /// <summary>
        /// Native user32 SendMessage, which mov uses to send messages directly to the window
        /// handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        public WindowChromeResources()
        {
        }

        /// <summary>
        /// All eight edge and corner handlers follow this pattern. A sender whose TemplatedParent
        /// is not a Window is ignored, so resizing only happens when the template is applied to a
        /// Window.
        /// </summary>
        private void TopEdge_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window w = ((FrameworkElement)sender).TemplatedParent as Window;
            if (w != null)
            {
                WindowInteropHelper helper = new WindowInteropHelper(w);
                mov(helper.Handle, ResizeDirection.Top);
            }
        }

        private void LeftEdge_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window w = ((FrameworkElement)sender).TemplatedParent as Window;
            if (w != null)
            {
                WindowInteropHelper helper = new WindowInteropHelper(w);
                mov(helper.Handle, ResizeDirection.Left);
            }
        }

        private void BottomEdge_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window w = ((FrameworkElement)sender).TemplatedParent as Window;
            if (w != null)
            {
                WindowInteropHelper helper = new WindowInteropHelper(w);
                mov(helper.Handle, ResizeDirection.Bottom);
            }
        }

        private void RightEdge_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window w = ((FrameworkElement)sender).TemplatedParent as Window;
            if (w != null)
            {
                WindowInteropHelper helper = new WindowInteropHelper(w);
                mov(helper.Handle, ResizeDirection.Right);
            }
        }

        private void TopLeftCorner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window w = ((FrameworkElement)sender).TemplatedParent as Window;
            if (w != null)
            {
                WindowInteropHelper helper = new WindowInteropHelper(w);
                mov(helper.Handle, ResizeDirection.TopLeft);
            }
        }

        private void TopRightCorner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window w = ((FrameworkElement)sender).TemplatedParent as Window;
            if (w != null)
            {
                WindowInteropHelper helper = new WindowInteropHelper(w);
                mov(helper.Handle, ResizeDirection.TopRight);
            }
        }

        private void BottomLeftCorner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window w = ((FrameworkElement)sender).TemplatedParent as Window;
            if (w != null)
            {
                WindowInteropHelper helper = new WindowInteropHelper(w);
                mov(helper.Handle, ResizeDirection.BottomLeft);
            }
        }

        private void BottomRightCorner_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window w = ((FrameworkElement)sender).TemplatedParent as Window;
            if (w != null)
            {
                WindowInteropHelper helper = new WindowInteropHelper(w);
                mov(helper.Handle, ResizeDirection.BottomRight);
            }
        }

        /// <summary>
        /// If the press has already been released when this runs, no messages are sent. The first
        /// message carries 0xF000 plus the enum value as wParam, so BottomRight (8) gives 0xF008
        /// and Left (1) gives 0xF001. The second message follows with zero parameters.
        /// </summary>
        private void mov(IntPtr handle, ResizeDirection way)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                SendMessage(handle, 274, (IntPtr)(0xF000 + (int)way), IntPtr.Zero);
                SendMessage(handle, 514, IntPtr.Zero, IntPtr.Zero);
            }
        }

        /// <summary>
        /// mov adds these values 1 to 8 to 0xF000, so changing a number changes the message the
        /// window receives. The numbering is neither alphabetical nor clockwise, so keep each value
        /// as it is.
        /// </summary>
        private enum ResizeDirection
        {
            Left = 1,
            Right = 2,
            Top = 3,
            TopLeft = 4,
            TopRight = 5,
            Bottom = 6,
            BottomLeft = 7,
            BottomRight = 8
        }
    }
}
