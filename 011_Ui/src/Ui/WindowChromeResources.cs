using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Shapes;

namespace Ui
{
    public sealed partial class WindowChromeResources : ResourceDictionary, IComponentConnector, IStyleConnector
    {
        private bool _contentLoaded;

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        public WindowChromeResources()
        {
        }

        private void ResizeBottom_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window window = ((FrameworkElement)sender).TemplatedParent as Window;
            bool flag = window == null;
            if (!flag)
            {
                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
                this.SendResizeCommand(windowInteropHelper.Handle, WindowChromeResources.ResizeDirection.Bottom);
            }
        }

        private void ResizeTop_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window window = ((FrameworkElement)sender).TemplatedParent as Window;
            bool flag = window == null;
            if (!flag)
            {
                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
                this.SendResizeCommand(windowInteropHelper.Handle, WindowChromeResources.ResizeDirection.Top);
            }
        }

        private void ResizeRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window window = ((FrameworkElement)sender).TemplatedParent as Window;
            bool flag = window == null;
            if (!flag)
            {
                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
                this.SendResizeCommand(windowInteropHelper.Handle, WindowChromeResources.ResizeDirection.Right);
            }
        }

        private void ResizeLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window window = ((FrameworkElement)sender).TemplatedParent as Window;
            bool flag = window == null;
            if (!flag)
            {
                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
                this.SendResizeCommand(windowInteropHelper.Handle, WindowChromeResources.ResizeDirection.Left);
            }
        }

        private void ResizeTopLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window window = ((FrameworkElement)sender).TemplatedParent as Window;
            bool flag = window == null;
            if (!flag)
            {
                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
                this.SendResizeCommand(windowInteropHelper.Handle, WindowChromeResources.ResizeDirection.TopLeft);
            }
        }

        private void ResizeTopRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window window = ((FrameworkElement)sender).TemplatedParent as Window;
            bool flag = window == null;
            if (!flag)
            {
                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
                this.SendResizeCommand(windowInteropHelper.Handle, WindowChromeResources.ResizeDirection.TopRight);
            }
        }

        private void ResizeBottomRight_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window window = ((FrameworkElement)sender).TemplatedParent as Window;
            bool flag = window == null;
            if (!flag)
            {
                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
                this.SendResizeCommand(windowInteropHelper.Handle, WindowChromeResources.ResizeDirection.BottomRight);
            }
        }

        private void ResizeBottomLeft_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Window window = ((FrameworkElement)sender).TemplatedParent as Window;
            bool flag = window == null;
            if (!flag)
            {
                WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
                this.SendResizeCommand(windowInteropHelper.Handle, WindowChromeResources.ResizeDirection.BottomLeft);
            }
        }

        private void SendResizeCommand(IntPtr handle, WindowChromeResources.ResizeDirection direction)
        {
            bool flag = Mouse.LeftButton == MouseButtonState.Pressed;
            if (flag)
            {
                WindowChromeResources.SendMessage(handle, 274U, new IntPtr(61440 + (int)direction), new IntPtr());
                WindowChromeResources.SendMessage(handle, 514U, new IntPtr(), new IntPtr());
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocater = new Uri(StringDecoder.Resolve(-973173073), UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            _contentLoaded = true;
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IStyleConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                default:
                    return;
                case 1:
                    ((Line)target).MouseDown += new MouseButtonEventHandler(ResizeTop_MouseDown);
                    return;
                case 2:
                    ((Line)target).MouseDown += new MouseButtonEventHandler(ResizeBottom_MouseDown);
                    return;
                case 3:
                    ((Line)target).MouseDown += new MouseButtonEventHandler(ResizeLeft_MouseDown);
                    return;
                case 4:
                    ((Line)target).MouseDown += new MouseButtonEventHandler(ResizeRight_MouseDown);
                    return;
                case 5:
                    ((Rectangle)target).MouseDown += new MouseButtonEventHandler(ResizeTopLeft_MouseDown);
                    return;
                case 6:
                    ((Rectangle)target).MouseDown += new MouseButtonEventHandler(ResizeTopRight_MouseDown);
                    return;
                case 7:
                    ((Rectangle)target).MouseDown += new MouseButtonEventHandler(ResizeBottomLeft_MouseDown);
                    return;
                case 8:
                    ((Rectangle)target).MouseDown += new MouseButtonEventHandler(ResizeBottomRight_MouseDown);
                    return;
            }
        }
    }
}
