/*
 * Lets borderless templated windows be resized from grips in their template. Each mouse-button
 * handler names a direction. ResizeTemplatedWindow finds the owning Window through the grip's
 * TemplatedParent, and ResizeWindow sends that window a WM_SYSCOMMAND with SC_SIZE plus the
 * direction. Windows then runs its own sizing loop while the button is held, after which a
 * left-button-up message is sent.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Ui
{
    /// <summary>
    /// Interaction logic for WindowResizeResources.xaml
    /// </summary>
    public sealed partial class WindowResizeResources : ResourceDictionary
    {
        //-------------------------------------------------------
        //
        // Native
        //
        //-------------------------------------------------------
        #region Native
        private const uint WM_SYSCOMMAND = 0x0112;
        private const uint WM_LBUTTONUP = 0x0202;
        /// <summary>
        /// Combined with a ResizeDirection value to choose which edge or corner the system sizing
        /// operation drags.
        /// </summary>
        private const int SC_SIZE = 0xF000;

        /// <summary>
        /// The call is synchronous and returns only after the window has processed the message.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The values from 1 to 8 follow the order Win32 uses for sizing edges. For example,
        /// BottomRight is 8, so the wParam is 0xF000 + 8 = 0xF008.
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
        #endregion // Native

        //-------------------------------------------------------
        //
        // Event Handlers
        //
        //-------------------------------------------------------
        #region Controls
        private void ResizeBottom(object sender, MouseButtonEventArgs e)
        {
            ResizeTemplatedWindow(sender, ResizeDirection.Bottom);
        }

        private void ResizeTop(object sender, MouseButtonEventArgs e)
        {
            ResizeTemplatedWindow(sender, ResizeDirection.Top);
        }

        private void ResizeRight(object sender, MouseButtonEventArgs e)
        {
            ResizeTemplatedWindow(sender, ResizeDirection.Right);
        }

        private void ResizeLeft(object sender, MouseButtonEventArgs e)
        {
            ResizeTemplatedWindow(sender, ResizeDirection.Left);
        }

        private void ResizeTopLeft(object sender, MouseButtonEventArgs e)
        {
            ResizeTemplatedWindow(sender, ResizeDirection.TopLeft);
        }

        private void ResizeTopRight(object sender, MouseButtonEventArgs e)
        {
            ResizeTemplatedWindow(sender, ResizeDirection.TopRight);
        }

        private void ResizeBottomRight(object sender, MouseButtonEventArgs e)
        {
            ResizeTemplatedWindow(sender, ResizeDirection.BottomRight);
        }

        private void ResizeBottomLeft(object sender, MouseButtonEventArgs e)
        {
            ResizeTemplatedWindow(sender, ResizeDirection.BottomLeft);
        }
        #endregion // Controls

        //-------------------------------------------------------
        //
        // Methods
        //
        //-------------------------------------------------------
        #region Methods
        private void ResizeTemplatedWindow(object sender, ResizeDirection direction)
        {
            // The sender must be a FrameworkElement, or the cast throws. A grip whose templated
            // parent is not a Window is ignored.
            var window = ((FrameworkElement)sender).TemplatedParent as Window;
            if (window != null)
            {
                // Gets the native window handle the system messages are sent to.
                var helper = new WindowInteropHelper(window);
                ResizeWindow(helper.Handle, direction);
            }
        } // ResizeTemplatedWindow

        private void ResizeWindow(IntPtr handle, ResizeDirection direction)
        {
            // The handlers receive any mouse button, so sizing starts only while the left button
            // is down.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // Sends a system sizing command for the edge or corner, so Windows drags the
                // window frame while the button is held.
                SendMessage(handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + (int)direction), IntPtr.Zero);
                // Sent after the sizing loop returns, so the window sees the left button as
                // released.
                SendMessage(handle, WM_LBUTTONUP, IntPtr.Zero, IntPtr.Zero);
            }
        } // ResizeWindow
        #endregion // Methods

    } // WindowResizeResources
} // Ui
