/*
 * Wraps user32 and kernel32 calls to find windows by title, move them, send them clicks and bring
 * them to the foreground. It also checks processes by name for single-instance applications and
 * adjusts one desktop registry value. The waiting methods poll FindWindow or GetForegroundWindow
 * and call Application.DoEvents, so the calling thread keeps processing its messages while it
 * waits. The static InstanceExists combines the instance check, a title lookup and
 * ActivateProcess.
 */
#define DEBUG

using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ValriRen.Utilities
{
    public class Windows
    {
        #region Windows API
        [DllImport("user32.dll")]
        private static extern bool AllowSetForegroundWindow(IntPtr dwProcessId);

        [DllImport("user32.dll")]
        static extern bool AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, bool fAttach);

        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(string classname, string windowname);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, int ProcessId);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentThreadId();

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool SetForegroundWindow(IntPtr handle);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool ShowWindow(IntPtr handle, int cmd);

        [DllImport("user32.dll")]
        static extern bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase);

        [DllImport("user32.dll")]
        static extern bool UpdateWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool SendNotifyMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Declared with an IntPtr result, so zero stands for the false value SetWindowPos returns
        /// on failure.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);
        #endregion

        public Windows()
        { }

        /// <summary>
        /// This function repositions the given window (by handler) to the given x and y position and 
        /// resizes the window to the width and height.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public bool SetWindowPosition(IntPtr hwnd, int x, int y, int width, int height)
        {
            bool result = true;

            // Flags 0x0040 and 0x0004 show the window and keep its Z order,
            // so both x and y and the width and height passed in take effect.
            IntPtr ptr = Windows.SetWindowPos(hwnd, 0, x, y, width, height, 0x0040 | 0x0004);
            if (ptr == IntPtr.Zero)
                result = false;
            return result;
        }

        public void SendClickMessage(IntPtr hWnd)
        {
            // SendNotifyMessage returns at once when the window belongs to another thread, so the
            // click is not waited on.
            SendNotifyMessage(hWnd, WM_CLICK, UIntPtr.Zero, IntPtr.Zero);
        }

        public bool RepaintScreen()
        {
            // A zero window handle makes Windows invalidate and redraw every window. The true
            // argument erases their backgrounds.
            return InvalidateRect(IntPtr.Zero, IntPtr.Zero, true);
        }

        public bool Move(IntPtr handle, int x, int y, int width, int height, bool repaint)
        {
            // MoveWindow returns true on success. With repaint false, the caller must repaint the
            // moved area itself.
            return MoveWindow(handle, x, y, width, height, repaint);
        }

        const int WM_CLICK = 0x00F5;

        public void ActivateProcess(IntPtr handle)
        {
            // Command 1 shows the window in its normal state. After the foreground request,
            // command 9 restores the window if it was minimized.
            ShowWindow(handle,1);

            SetForegroundWindow(handle);

            ShowWindow(handle, 9);
        }

        /// <summary>
        /// This function responds with a boolean indicating the process of the given name in this parameter is running.
        /// Returns the actual running process as an out parameter.
        /// </summary>
        /// <param name="process_name"></param>
        /// <returns></returns>
        public bool GetProcessByName(string process_name, out Process process)
        {
            // The name is the process name without the ".exe" extension. When several processes
            // match, the first in the returned array is given.
            Process[] processes = Process.GetProcessesByName(process_name);  
           
            bool Result = false; process = null; 
            
            if(processes.Length > 0)
            {
                process = processes[0];
                Result = true;
            }
            return Result;
        }
        
        public bool InstanceExists()
        {
            bool exists = false;

            Process thisProc = System.Diagnostics.Process.GetCurrentProcess();
            // The current process is counted in this array too.
            Process[] allProcs = Process.GetProcessesByName(thisProc.ProcessName);

            if(allProcs.Length == 1)
                exists = true;

            // Returns false only when exactly one process has this name, so true means another
            // process with the same name is running.
            return !exists;
        }

        public static bool InstanceExists(string window_name, bool activate_prev_instance)
        {
            Windows win = new Windows();

            bool exists = win.InstanceExists();

            if (exists)
            {
                // The title lookup runs twice: once to test for the window and once to get the
                // handle passed to ActivateProcess. Neither lookup waits beyond its immediate
                // tries.
                if (win.WindowExists(window_name).ToInt32() != 0)
                {
                    win.ActivateProcess(win.WindowExists(window_name));
                }
            }
            return exists;
        }

        public IntPtr WindowExists(string window_name)
        {
            return WindowExists(window_name, 0);
        }
        public IntPtr WindowExists(string window_name, int wait)
        {
            IntPtr hwnd;
            // A null class name lets FindWindow match any top-level window whose title equals
            // window_name.
            hwnd = FindWindow(null, window_name);

            Stopwatch TheProcess = new Stopwatch();
            TheProcess.Start();

            // Polls until a handle is found or more than wait milliseconds pass. With wait 500 and
            // a window that appears at 200 ms, its handle is returned then; otherwise IntPtr.Zero
            // is returned after about 500 ms.
            for (; (hwnd == IntPtr.Zero && (TheProcess.ElapsedMilliseconds <= wait)); hwnd = FindWindow(null, window_name))
            {
                // DoEvents processes pending messages of the calling thread, so its own windows
                // keep responding while it polls.
                Application.DoEvents();
            }

            TheProcess.Stop();

            TheProcess.Reset();

            return hwnd;
        }

        public bool WindowGone(string window_name, int wait)
        {
            IntPtr hwnd;
            hwnd = FindWindow(null, window_name);

            Stopwatch TheProcess = new Stopwatch();
            TheProcess.Start();

            // Polls the other way round, stopping once the title is no longer found or the wait
            // runs out.
            for (; (hwnd != IntPtr.Zero && (TheProcess.ElapsedMilliseconds <= wait)); hwnd = FindWindow(null, window_name))
            {
                Application.DoEvents();
            }

            TheProcess.Stop();

            TheProcess.Reset();

            return (hwnd == IntPtr.Zero ? true : false);
        }

        /// <summary>
        /// Finds the windows name by all parameters passed using the FindWindowEx.
        /// </summary>
        /// <param name="parent_handle"></param>
        /// <param name="class_name"></param>
        /// <param name="window_name"></param>
        /// <returns></returns>
        public IntPtr FindChildWindow(IntPtr parent_handle, string class_name, string window_name)
        {
            // The search starts at the first child. A zero parent searches top-level windows, and
            // a null class or name matches any.
            return FindWindowEx(parent_handle, IntPtr.Zero, class_name, window_name);
        }

        /// <summary>
        /// Allows your application to be brought to foreground from the background.
        /// </summary>
        public void AllowBringToFront()
        {
            RegistryKey ctrl_panel_registry, desktop_registry;
            object reg_timeout;
            bool value_exists = false;

            ctrl_panel_registry = Registry.CurrentUser;
            // Opened writable because the value may be set below.
            desktop_registry = ctrl_panel_registry.OpenSubKey(@"Control Panel\Desktop", true);

            reg_timeout = desktop_registry.GetValue("ForegroundLockTimeout");
            if (reg_timeout != null)
            {
                // The cast expects the value to be stored as a DWORD.
                if ((int)reg_timeout == 0)
                    value_exists = true;
            }

            // Writes 0 as a DWORD only when the value is missing or not already 0, so repeated
            // calls write at most once.
            if (!value_exists)
            {
                desktop_registry.SetValue("ForegroundLockTimeout", 0, RegistryValueKind.DWord);
            }
            desktop_registry.Close();
        }        

        /// <summary>
        /// This function attempts to bring the given window handle into foreground.
        /// Returns true if the window is the foreground window afterwards.
        /// </summary>
        /// <param name="window_handle"></param>
        /// <returns></returns>
        public bool ActivateWindow(IntPtr window_handle)
        {
            bool bRet = false;

            if (window_handle != IntPtr.Zero)
            {
                ActivateProcess(window_handle);
            }

            // The result reflects whichever window is in the foreground right after activation,
            // with no waiting.
            if (GetForegroundWindow() == window_handle)
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// This function attempts to bring the given window name into foreground.
        /// </summary>
        /// <param name="window_name"></param>
        /// <returns></returns>
        public bool ActivateWindow(string window_name)
        {
            return ActivateWindow(window_name, 0);
        }

        public bool ActivateWindow(string window_name, int wait_milliseconds)
        {
            bool bRet = false;
            // The lookup does not wait, so a window that is not present at this moment gives
            // false.
            IntPtr window_handle = WindowExists(window_name);
            if (window_handle != IntPtr.Zero)
            {
                ActivateProcess(window_handle);

                Stopwatch timer = new Stopwatch();
                timer.Start();

                // After activation, polls for up to wait_milliseconds for the window to become the
                // foreground. With the default of 0, only the final check below decides the
                // result.
                while (timer.ElapsedMilliseconds < wait_milliseconds && GetForegroundWindow() != window_handle)
                {
                    Application.DoEvents();
                }
                timer.Stop();

                if (GetForegroundWindow() == window_handle)
                {
                    bRet = true;
                }
            }
            return bRet;
        }

    }
}
