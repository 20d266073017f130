/*
 * Checks each ScreenClass reading against a value the test controls. These are the primary
 * screen's bounds, the game's Video registry values, the DISPLAY_REFRESH variable that
 * ManagementObjectSearcher reads, and a process named war3. The registry and the environment
 * variable are process-wide, which is one reason the assembly disables parallel tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using ScreenSpc;
using Xunit;

namespace War3Fix.Tests
{
    public class ScreenClassTests
    {
        [Fact]
        public void DesktopResolutionIsThePrimaryScreens()
        {
            System.Drawing.Rectangle bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            Assert.Equal("桌面：" + bounds.Width + "x" + bounds.Height, ScreenClass.getMyScreen());
        }

        [Fact]
        public void GameResolutionNeedsAllFourValues()
        {
            string video = @"Software\Blizzard Entertainment\Warcraft III\Video";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(video))
            {
                key.SetValue("reswidth", 1920);
                key.SetValue("resheight", 1080);
                key.SetValue("colordepth", 32);
                key.SetValue("refreshrate", 60);
                // The format is width, height, refresh rate with Hz, then colour depth: 1920,
                // 1080, 60 and 32 give 1920x1080x60Hzx32.
                Assert.Equal("魔兽：1920x1080x60Hzx32", ScreenClass.getMoScreen());
                key.DeleteValue("colordepth");
                // Without colordepth the whole reading fails rather than printing the three values
                // that remain.
                Assert.Equal("魔兽：获取失败！", ScreenClass.getMoScreen());
            }
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Blizzard Entertainment");
        }

        [Fact]
        public void RefreshRatesComeFromTheAdapter()
        {
            Environment.SetEnvironmentVariable("DISPLAY_REFRESH", "60,75,56");
            Assert.Equal(new[] { "60", "75", "56" }, ScreenClass.getRefrash1());
            // getRefrash2 matches the current rate from the same adapter.
            Assert.Equal("60", ScreenClass.getRefrash2());
            Environment.SetEnvironmentVariable("DISPLAY_REFRESH", "60,,");
            // Empty fields become null properties on the adapter and come back as empty strings.
            Assert.Equal(new[] { "60", "", "" }, ScreenClass.getRefrash1());
            Environment.SetEnvironmentVariable("DISPLAY_REFRESH", null);
            // With the variable unset, no adapter is found and all three entries are empty.
            Assert.Equal(new[] { "", "", "" }, ScreenClass.getRefrash1());
        }

        [Fact]
        public void GameRunsWhileAProcessNamedWar3Runs()
        {
            string war3 = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "war3");
            Directory.CreateDirectory(Path.GetDirectoryName(war3));
            // A copy of /bin/sleep named war3 gives a process that the game check recognises,
            // without needing the game itself.
            File.Copy("/bin/sleep", war3);
            using (Process game = Process.Start(war3, "30"))
            {
                // The child is named war3 only once it has exec'd, which a busy machine delays.
                for (int i = 0; i < 50 && Process.GetProcessById(game.Id).ProcessName != "war3"; i++)
                    Thread.Sleep(100);
                Assert.False(ScreenClass.IsNotStart());
                game.Kill();
                game.WaitForExit();
            }
            // Checked only after WaitForExit, so the killed process is already gone from the
            // process list.
            Assert.True(ScreenClass.IsNotStart());
            Directory.Delete(Path.GetDirectoryName(war3), true);
        }
    }
}
