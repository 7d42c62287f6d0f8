/*
 * Reads and sets the app-bar state through shell32's SHAppBarMessage. Each call fills a fresh
 * APPBARDATA with its own size and the handle of a window that user32's FindWindow looks up by
 * class name. It then sends either the set-state or the get-state message. The state travels in
 * lParam when setting and comes back as the return value when getting.
 */
using System.Runtime.InteropServices;

namespace Lorralor.Assemble.Visualization.UI.Classes
{
    public class TaskBar
    {
        /// <summary>
        /// These values are passed as the dwMessage argument of SHAppBarMessage; only SetState and
        /// GetState are sent here.
        /// </summary>
        public enum AppBarMessages : int
        {
            New = 0x00000000,
            Remove = 0x00000001,
            QueryPos = 0x00000002,
            SetPos = 0x00000003,
            GetState = 0x00000004,
            GetTaskBarPos = 0x00000005,
            Activate = 0x00000006,
            GetAutoHideBar = 0x00000007,
            SetAutoHideBar = 0x00000008,
            WindowPosChanged = 0x00000009,
            SetState = 0x0000000A,
        }

        /// <summary>
        /// GetTaskbarState can return 0 or both bits together (3), and neither value is a named
        /// member.
        /// </summary>
        public enum AppBarStates
        {
            AutoHide = 0x00000001,
            AlwaysOnTop = 0x00000002,
        }

        /// <summary>
        /// The field order and types form the native layout that shell32 reads, so reordering or
        /// retyping a field changes what the shell sees.
        /// </summary>
        public struct APPBARDATA
        {
            public uint cbSize;
            public System.IntPtr hWnd;
            public uint uCallbackMessage;
            public uint uEdge;
            public System.Drawing.Rectangle rc;
            public int lParam;
        }



        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = false)]public static extern System.IntPtr FindWindow(string strClassName, string strWindowName);
        [DllImport("shell32.dll")]
        public static extern uint SHAppBarMessage(uint dwMessage, ref APPBARDATA pData);

        /// <summary>
        /// Starts as AlwaysOnTop; nothing in this class reads or updates it.
        /// </summary>
        public static AppBarStates CurrentState = AppBarStates.AlwaysOnTop;

        public static void SetTaskbarState(AppBarStates option)
        {
            APPBARDATA msgData = new APPBARDATA();
            // The shell reads cbSize as the structure's size, so it is taken from the marshaled
            // layout rather than hard-coded.
            msgData.cbSize = (uint)Marshal.SizeOf(msgData);
            msgData.hWnd = FindWindow("System_TrayWnd", null);
            msgData.lParam = (int)option;
            SHAppBarMessage((uint)AppBarMessages.SetState, ref msgData);
        }

        public static AppBarStates GetTaskbarState()
        {
            APPBARDATA msgData = new APPBARDATA();
            msgData.cbSize = (uint)Marshal.SizeOf(msgData);
            msgData.hWnd = FindWindow("System_TrayWnd", null);
            // The uint result is cast straight to the enum without any range check.
            return (AppBarStates)(int)SHAppBarMessage((uint)AppBarMessages.GetState, ref msgData);
        }
    }
}
