/*
 * Wraps a native Win32 tooltip window in balloon style and attaches it to a WinForms control
 * through P/Invoke. SetToolTip creates the window as a popup owned by the control and makes it
 * topmost. It then registers one tool covering the control's client area and applies the maximum
 * width and the optional title. TitleText, TitleIcon and MaxWidth are read during SetToolTip, so
 * they have to be set before it is called. isShow records whether the window handle was created
 * and decides whether Dispose destroys it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

namespace System.Balloon
{
    class HoverBalloon : IDisposable
    {
        #region SetWindowPos API Call

        /// <summary>
        /// SetWindowPos only moves the tooltip to the topmost Z-order; GetClientRect and
        /// SendMessage fill in and register the tool.
        /// </summary>
        [DllImport("User32", SetLastError = true)]
        private static extern bool SetWindowPos(
            IntPtr hWnd,
            IntPtr hWndInsertAfter,
            int X, int Y, int cx, int cy,
            int uFlags);

        [DllImport("User32", SetLastError = true)]
        private static extern int GetClientRect(
            IntPtr hWnd,
            ref Rectangle lpRect);

        [DllImport("User32", SetLastError = true)]
        private static extern int SendMessage(
            IntPtr hWnd,
            int Msg,
            int wParam,
            IntPtr lParam);
        #endregion

        #region TOOLINFO Structure

        /// <summary>
        /// Managed mirror of the Win32 TOOLINFO layout. Field order and types have to match it,
        /// because the struct is copied into unmanaged memory and cbSize tells the control which
        /// layout it received.
        /// </summary>
        struct TOOLINFO
        {
            public int cbSize;
            public int uFlags;
            public IntPtr hwnd;
            public IntPtr uId;
            public Rectangle rect;
            public IntPtr hinst;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpszText;
            public UInt32 lParam;
        }
        #endregion

        #region  Fileds
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        // Window class
        private const string TOOLTIPS_CLASS = "tooltips_class32";

        /// <summary>
        /// 0x80000000 does not fit in an int, so the unchecked cast keeps the bit pattern as a
        /// negative value.
        /// </summary>
        private const int WS_POPUP = unchecked((int)0x80000000);

        // For Show window
        private const int SWP_NOSIZE = 1;
        private const int SWP_NOMOVE = 2;
        private const int SWP_NOACTIVATE = 16;

        // Tooltip messages
        private const int WM_USER = 1024;

        // Tooltip style
        /// <summary>
        /// Tooltip stay when window inactive
        /// </summary>
        private const int TTS_ALWAYSTIP = 1;

        /// <summary>
        /// Do not apend the word Tooltip to the end of the window class
        /// </summary>
        private const int TTS_NOPREFIX = 2;

        /// <summary>
        /// In XP style balloon
        /// </summary>
        private const int TTS_BALLOON = 64;

        // Tooltip flags
        private const int TTF_SUBCLASS = 16;

        /// <summary>
        /// TTF_SUBCLASS lets the tooltip watch the parent's mouse messages itself, and
        /// TTF_TRANSPARENT passes mouse messages over the tip through to the parent window.
        /// </summary>
        private const int TTF_TRANSPARENT = 256;

        // Tooltip add
        private const int TTM_ADDTOOL = (WM_USER + 50);

        // Maximum tip width
        private const int TTM_SETMAXTIPWIDTH = (WM_USER + 24);

        // Show title and icon
        private const int TTM_SETTITLE = (WM_USER + 33);

        private bool isShow;
        private NativeWindow toolWindow;
        #endregion

        #region Properties

        public string TitleText
        {
            get;
            set;
        }

        public string DisplayText
        {
            get;
            set;
        }

        public int MaxWidth
        {
            get;
            set;
        }

        public TooltipIcon TitleIcon
        {
            get;
            set;
        }
        #endregion

        #region Override or created methods

        public HoverBalloon()
        {
            isShow = false;

            this.TitleIcon = TooltipIcon.None;

            this.toolWindow = new NativeWindow();
        }

        public void Dispose()
        {
            // The handle is destroyed only when SetToolTip created it; a second Dispose call does
            // nothing.
            if (isShow)
            {
                this.toolWindow.DestroyHandle();
                GC.SuppressFinalize(this);
                isShow = false;
            }
        }

        public void SetToolTip(Control parent, string tipInfo)
        {
            this.DisplayText = tipInfo;
            CreateParams tcp = new CreateParams();
            tcp.ClassName = TOOLTIPS_CLASS;
            // A popup balloon that shows even when its owner window is inactive; TTS_NOPREFIX
            // keeps ampersands in the text as given.
            tcp.Style = WS_POPUP | TTS_ALWAYSTIP | TTS_NOPREFIX | TTS_BALLOON;
            tcp.Parent = parent.Handle;

            try
            {
                // If window creation throws, isShow stays false, so Dispose will not try to
                // destroy a handle.
                this.toolWindow.CreateHandle(tcp);
                isShow = true;
            }
            catch (System.Exception)
            {
            }

            // Only the Z-order changes: the position and size arguments are ignored and the window
            // is not activated.
            SetWindowPos(toolWindow.Handle, HWND_TOPMOST, 0, 0, 0, 0,
                SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE);
            TOOLINFO toolInfo = new TOOLINFO();
            toolInfo.cbSize = Marshal.SizeOf(toolInfo);
            toolInfo.uFlags = TTF_SUBCLASS | TTF_TRANSPARENT;
            toolInfo.hwnd = parent.Handle;

            toolInfo.lpszText = this.DisplayText;

            // The tool's rectangle is the parent's whole client area, so hovering anywhere on the
            // control shows the tip.
            GetClientRect(parent.Handle, ref toolInfo.rect);

            // TTM_ADDTOOL takes a pointer, so the struct and its text are copied into a temporary
            // unmanaged block, which is freed once the synchronous message returns.
            IntPtr pTI = Marshal.AllocHGlobal(Marshal.SizeOf(toolInfo));
            Marshal.StructureToPtr(toolInfo, pTI, false);

            SendMessage(toolWindow.Handle, TTM_ADDTOOL, 0, pTI);
            toolInfo = (TOOLINFO)Marshal.PtrToStructure(pTI, typeof(TOOLINFO));
            Marshal.FreeHGlobal(pTI);
            
            // A maximum width lets the tip wrap its text onto several lines instead of one long
            // line.
            SendMessage(toolWindow.Handle, TTM_SETMAXTIPWIDTH, 0, new IntPtr(this.MaxWidth));

            // The title message takes the icon in wParam and an unmanaged copy of the title in
            // lParam; the copy is freed after SendMessage returns.
            if (TitleText != string.Empty)
            {
                IntPtr ptrTitle = Marshal.StringToHGlobalAuto(TitleText);
                SendMessage(toolWindow.Handle, TTM_SETTITLE, (int)TitleIcon, ptrTitle);
                Marshal.FreeHGlobal(ptrTitle);
            }
        }
        #endregion
    }
}
