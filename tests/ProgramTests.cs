/*
 * Launches the built program under mono and polls the X window tree until a window titled War3Fix
 * appears. It tries up to 100 times at 200 ms each, about 20 seconds. It then checks that both
 * buttons and the desktop text of the status label are present.
 */
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace War3Fix.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartsAndShowsItsWindow()
        {
            using (Process program = Process.Start("mono", "War3Fix.exe"))
            {
                string windows = "";
                for (int i = 0; i < 100 && !windows.Contains("\"War3Fix\""); i++)
                {
                    Thread.Sleep(200);
                    windows = FixerTests.WindowTree("-root");
                }
                // The program is killed before the assertions so that a failing assertion does not
                // leave it running.
                program.Kill();
                Assert.Contains("\"安装字体\"", windows);
                Assert.Contains("\"修复注册表\"", windows);
                Assert.Contains("\"桌面：", windows);
            }
        }
    }
}
