/*
 * Launches an executable and embeds its window inside a WinForms GroupBox, then later finds or
 * kills that same process. OpenExe stores the path and the Process in static fields, so CloseExe
 * and IsProcessRun act on whatever OpenExe last started and must be called after it. The child
 * window is found by its title with FindWindow, reparented with SetParent and resized with
 * MoveWindow. If either Win32 step fails, the new process is killed.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace War3Fix
{
    public class OpenExeClass
    {
        #region Win32. 2002.2.22
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
        [DllImport("user32.dll", SetLastError = true)]
        private static extern Boolean MoveWindow(IntPtr hwnd, int x, int y, int cx, int cy, Boolean repaint);
        private static System.Diagnostics.Process process = null; //2002.2.22
        /// <summary>
        /// Instance property over a static field, so every instance and OpenExe share one value.
        /// </summary>
        public string ExeName
        {
            get { return exeName; }
            set { exeName = value; }
        }
        private static string exeName = "";
        private static IntPtr appWin;
        /// <summary>
        /// Returns true only when the process starts and its window is both reparented and moved. A
        /// null or empty path returns false before anything starts, and a start failure shows its
        /// message over the group box.
        /// </summary>
        public static bool OpenExe(System.Windows.Forms.GroupBox fm, string filefullname)
        {
            bool openexeState = false;
            exeName = filefullname;
            if (exeName == null || exeName == String.Empty)
            {
                return false;
            }
            try
            {
                process = System.Diagnostics.Process.Start(exeName);
                // Waits until the new process is idle for input, so its window exists before
                // FindWindow searches for it by title.
                process.WaitForInputIdle();
                appWin = FindWindow(null, "War3 fixer");
            }
            catch (Exception e)
            {
                openexeState = false;
                System.Windows.Forms.MessageBox.Show(fm, e.Message, "Error");
                return openexeState;
            }
            if (SetParent(appWin, fm.Handle).ToInt64() > 0)
            {
                // Fills the group box area, two pixels wider than its width.
                if (MoveWindow(appWin, 0, 0, fm.Width + 2, fm.Height, true))
                {
                    openexeState = true;
                    fm.Text = "魔兽";
                }
                else
                {
                    if (process != null)
                        process.Kill();
                }
            }
            else
            {
                if (process != null)
                    process.Kill();
            }

            return openexeState;
        }
        public static bool CloseExe()
        {
            bool closeexeState = false;
            try
            {
                System.Diagnostics.Process[] ps = System.Diagnostics.Process.GetProcesses();
                foreach (System.Diagnostics.Process p in ps)
                {
                    // If OpenExe never started a process, process is null, this comparison throws,
                    // and the catch returns true.
                    if (p.Id == process.Id)
                    {
                        process.Kill();
                        closeexeState = process.WaitForExit(100000);
                    }
                }
            }
            catch
            {
                closeexeState = true;
            }
            return closeexeState;
        }

        public static System.Diagnostics.Process IsProcessRun()
        {
            System.Diagnostics.Process processDQ = new System.Diagnostics.Process();
            try
            {
                System.Diagnostics.Process[] ps = System.Diagnostics.Process.GetProcesses();
                foreach (System.Diagnostics.Process p in ps)
                {
                    if (p.Id == process.Id)
                    {
                        processDQ = process;
                    }
                }
            }
            catch
            {
            }
            return processDQ;
        }
        #endregion
    }
}
