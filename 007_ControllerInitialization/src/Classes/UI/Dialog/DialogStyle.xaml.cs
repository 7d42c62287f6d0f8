/*
 * Lets a window that uses a custom template be resized from its edges and corners by handing the
 * drag to Windows. Each of the eight mouse handlers finds the Window whose template holds the
 * pressed element, gets its native handle and passes it to DragSize with one compass direction.
 * DragSize turns that direction into a sizing system command and sends it to the window, so the
 * operating system carries out the resize itself.
 */
using ControllerInitialization.Controls;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace ControllerInitialization.Classes.UI.Dialog
{
    public partial class DialogStyle : ResourceDictionary
    {
        /// <summary>
        /// DragSize adds each value to SC_SIZE to form the command parameter, so the numbers must
        /// stay as they are. Renaming a member is harmless, but changing its number changes the
        /// command that is sent.
        /// </summary>
        public enum SizingAction
        {
            North = 3,
            South = 6,
            East = 2,
            West = 1,
            NorthEast = 5,
            NorthWest = 4,
            SouthEast = 8,
            SouthWest = 7,
        }

        private const int WM_SYSCOMMAND = 0x112;
        private const int SC_SIZE = 0xF000;

        /// <summary>
        /// Win32 SendMessage does not return until the target window has processed the message, so
        /// calls made one after another on the same handle are handled in that order.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        private void OnSizeSouth(object sender, MouseButtonEventArgs e)
        {
            // TemplatedParent is a Window only when the pressed element is part of a Window's
            // control template. Otherwise wnd is null and the press is ignored. The other seven
            // handlers follow the same pattern, each with its own direction.
            Window wnd = ((FrameworkElement)sender).TemplatedParent as Window;
            if (wnd != null)
            {
                var windowHandle = new WindowInteropHelper(wnd);
                DragSize(windowHandle.Handle, SizingAction.South);
            }
        }
        private void OnSizeNorth(object sender, MouseButtonEventArgs e)
        {
            Window wnd = ((FrameworkElement)sender).TemplatedParent as Window;
            if (wnd != null)
            {
                var windowHandle = new WindowInteropHelper(wnd);
                DragSize(windowHandle.Handle, SizingAction.North);
            }
        }
        private void OnSizeEast(object sender, MouseButtonEventArgs e)
        {
            Window wnd = ((FrameworkElement)sender).TemplatedParent as Window;
            if (wnd != null)
            {
                var windowHandle = new WindowInteropHelper(wnd);
                DragSize(windowHandle.Handle, SizingAction.East);
            }
        }
        private void OnSizeWest(object sender, MouseButtonEventArgs e)
        {
            Window wnd = ((FrameworkElement)sender).TemplatedParent as Window;
            if (wnd != null)
            {
                var windowHandle = new WindowInteropHelper(wnd);
                DragSize(windowHandle.Handle, SizingAction.West);
            }
        }
        private void OnSizeNorthWest(object sender, MouseButtonEventArgs e)
        {
            Window wnd = ((FrameworkElement)sender).TemplatedParent as Window;
            if (wnd != null)
            {
                var windowHandle = new WindowInteropHelper(wnd);
                DragSize(windowHandle.Handle, SizingAction.NorthWest);
            }
        }
        private void OnSizeNorthEast(object sender, MouseButtonEventArgs e)
        {
            Window wnd = ((FrameworkElement)sender).TemplatedParent as Window;
            if (wnd != null)
            {
                var windowHandle = new WindowInteropHelper(wnd);
                DragSize(windowHandle.Handle, SizingAction.NorthEast);
            }
        }
        private void OnSizeSouthEast(object sender, MouseButtonEventArgs e)
        {
            Window wnd = ((FrameworkElement)sender).TemplatedParent as Window;
            if (wnd != null)
            {
                var windowHandle = new WindowInteropHelper(wnd);
                DragSize(windowHandle.Handle, SizingAction.SouthEast);
            }
        }
        private void OnSizeSouthWest(object sender, MouseButtonEventArgs e)
        {
            Window wnd = ((FrameworkElement)sender).TemplatedParent as Window;
            if (wnd != null)
            {
                var windowHandle = new WindowInteropHelper(wnd);
                DragSize(windowHandle.Handle, SizingAction.SouthWest);
            }
        }

        /// <summary>
        /// Does nothing unless the left button is still down at the moment of the call, so a press
        /// that has already been released starts no sizing.
        /// </summary>
        private void DragSize(IntPtr handle, SizingAction sizingAction)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // For example, South gives wParam 0xF000 + 6 = 0xF006 and West gives 0xF001.
                // Because the call is synchronous, it returns only after the window has handled
                // the command.
                SendMessage(handle, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + (int)sizingAction), IntPtr.Zero);
                // Sent with empty parameters, and only after the sizing command above has
                // returned.
                SendMessage(handle, 0x202, IntPtr.Zero, IntPtr.Zero);
            }
        }
    }
}
