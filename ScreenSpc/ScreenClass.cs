/*
 * Gathers display facts as text: the primary screen size through Windows Forms, the Warcraft III
 * video settings stored under the current user's registry key, refresh rates from WMI and from
 * GDI, and whether a Warcraft III process is running. Each method is static and independent and
 * shares no state, so they can be called in any order. getMyScreen, getRefrash2 and IsNotStart
 * catch exceptions and return a fallback value instead of throwing. getRefrash1 has no try block,
 * so WMI errors reach its caller.
 */
using Microsoft.Win32;
using Register;
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ScreenSpc
{
    public class ScreenClass
    {
        /// <summary>
        /// 获取监视器设备环境相关信息,可以经不同参数nIndex获取
        /// </summary>
        /// <param name="hDC">设备环境句柄</param>
        /// <param name="nIndex">指定返回的信息</param>
        [DllImport("Gdi32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern int GetDeviceCaps(IntPtr hDC, int nIndex);

        /// <summary>
        /// 获取桌面窗口句柄
        /// </summary>
        [DllImport("User32.dll")]
        public static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// 获取设备环境DC句柄
        /// </summary>
        [DllImport("User32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        /// <summary>
        /// 获取桌面分辨率
        /// </summary>
        public static string getMyScreen()
        {
            string Screen = string.Empty;
            int width = 0;
            int height = 0;
            try
            {
                // Only the primary screen is read, so other monitors are ignored. For a 1920 by
                // 1080 primary screen the result is "桌面：1920x1080".
                height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                Screen = "桌面：" + width + "x" + height;
            }
            catch
            {
                Screen = "桌面：获取失败！";
            }
            return Screen;
        }

        /// <summary>
        /// 获取魔兽分辨率
        /// </summary>
        public static string getMoScreen()
        {
            string Screen = string.Empty;
            string key = @"Software\Blizzard Entertainment\Warcraft III\Video";
            string resheight = RegOperator.Getkey(Registry.CurrentUser, key, "resheight");
            string reswidth = RegOperator.Getkey(Registry.CurrentUser, key, "reswidth");
            string colordepth = RegOperator.Getkey(Registry.CurrentUser, key, "colordepth");
            string refreshrate = RegOperator.Getkey(Registry.CurrentUser, key, "refreshrate");
            // If any of the four values is missing or empty, the whole result becomes the failure
            // text and no partial values are shown.
            if (resheight == null || resheight == string.Empty || reswidth == null || reswidth == string.Empty || colordepth == null || colordepth == string.Empty || refreshrate == null || refreshrate == string.Empty)//当魔兽都没开时返回null，否则读取痕迹
            {
                Screen = "魔兽：获取失败！";
            }
            else
            {
                // Values are joined in the order width, height, refresh rate, colour depth. For
                // example, 1024, 768, 60 and 32 give "魔兽：1024x768x60Hzx32".
                Screen = "魔兽：" + reswidth + "x" + resheight + "x" + refreshrate + "Hzx" + colordepth;
            }
            return Screen;
        }

        /// <summary>
        /// 获取显示适配器分辨率刷新率参数
        /// </summary>
        public static string[] getRefrash1()
        {
            string max = string.Empty;
            string min = string.Empty;
            string currentrr = string.Empty;
            ManagementObjectSearcher query = new ManagementObjectSearcher("select * from Win32_VideoController");
            // With several adapters, each pass overwrites the values, so the last adapter returned
            // wins; with no adapters all three stay empty strings, and a rate that the adapter does not
            // report is an empty string too.
            foreach (ManagementObject mo in query.Get())
            {
                max = Convert.ToString(mo["MaxRefreshRate"]);//最大刷新频率
                min = Convert.ToString(mo["MinRefreshRate"]);//最小刷新频率
                currentrr = Convert.ToString(mo["CurrentRefreshRate"]);//当前刷新频率
            }
            // Callers must index by position: element 0 is the current rate, 1 the maximum and 2
            // the minimum.
            return new string[] { currentrr, max, min };
        }

        /// <summary>
        /// 获取精确刷新率
        /// </summary>
        public static string getRefrash2()
        {
            IntPtr hDC;
            string refrash;
            try
            {
                hDC = GetDC(GetDesktopWindow());
                // The capability value is returned as decimal text. If either call throws, an
                // empty string is returned instead.
                refrash = GetDeviceCaps(hDC, 116).ToString();
            }
            catch
            {
                refrash = string.Empty;
            }
            return refrash;
        }

        /// <summary>
        /// 判断魔兽是否已经开启
        /// </summary>
        public static bool IsNotStart()
        {
            bool noStart = true;
            try
            {
                Process[] mylistprc = Process.GetProcesses();
                foreach (Process p in mylistprc)
                {
                    // Upper-casing makes the match ignore case. The loop keeps scanning after a
                    // match, but the flag only ever changes to false.
                    if (p.ProcessName.ToUpper() == "WAR3"|| p.ProcessName.ToUpper() == "WAR3.EXE")
                    {
                        noStart = false;
                    }
                }
            }
            catch
            {
                // An exception while listing processes resets the flag, so the method then reports
                // not started even if a match was already seen.
                noStart = true;
            }
            return noStart;
        }
    }
}
