/*
 * Checks the fixer path end to end. The released file must match the embedded resource byte for
 * byte. OpenExe must put the fixer's window under a GroupBox and retitle the box. CloseExe must
 * end the process before closefile deletes the file. WindowTree shells out to xwininfo, so these
 * tests need an X display. The second test covers an empty path and a file held open, which
 * closefile must leave in place without throwing.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace War3Fix.Tests
{
    public class FixerTests
    {
        // The X window tree under a window, as xwininfo prints it: one line a window, with its title.
        internal static string WindowTree(string window)
        {
            ProcessStartInfo xwininfo = new ProcessStartInfo("xwininfo", "-tree " + window);
            xwininfo.UseShellExecute = false;
            xwininfo.RedirectStandardOutput = true;
            using (Process process = Process.Start(xwininfo))
            {
                // ReadToEnd returns only once xwininfo closes its output, so the whole tree has
                // been printed before the process is disposed.
                return process.StandardOutput.ReadToEnd();
            }
        }

        [Fact]
        public void RunsTheReleasedFixerInsideTheGroupBoxAndCleansUp()
        {
            string file = releasefileClass.releasefile();
            using (Stream resource = typeof(releasefileClass).Assembly.GetManifestResourceStream("War3Fix.Resources.War3RegFixer.exe"))
            {
                MemoryStream embedded = new MemoryStream();
                resource.CopyTo(embedded);
                Assert.Equal(embedded.ToArray(), File.ReadAllBytes(file));
            }
            using (Form form = new Form())
            {
                GroupBox box = new GroupBox();
                box.SetBounds(0, 0, 300, 200);
                form.Controls.Add(box);
                form.Show();

                Assert.True(OpenExeClass.OpenExe(box, file));
                Assert.Equal("魔兽", box.Text);
                // The quotes match the title exactly as xwininfo prints it, so the fixer's window
                // has to be a descendant of the box's own handle.
                Assert.Contains("\"War3 fixer\"", WindowTree("-id " + box.Handle));
                // The process is captured before CloseExe so that HasExited can be checked on it
                // afterwards.
                Process fixer = OpenExeClass.IsProcessRun();
                Assert.False(fixer.HasExited);
                Assert.True(OpenExeClass.CloseExe());
                Assert.True(fixer.HasExited);
            }
            releasefileClass.closefile(file);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void KeepsWhatCannotBeOpenedOrDeleted()
        {
            Assert.False(OpenExeClass.OpenExe(new GroupBox(), ""));
            string file = Path.GetTempFileName();
            // While this read handle is open, IsFileInUse reports true and closefile keeps the
            // file. Once the handle is disposed, the same call deletes it.
            using (FileStream held = File.OpenRead(file))
            {
                Assert.True(releasefileClass.IsFileInUse(file));
                releasefileClass.closefile(file);
                Assert.True(File.Exists(file));
            }
            Assert.False(releasefileClass.IsFileInUse(file));
            releasefileClass.closefile(file);
            Assert.False(File.Exists(file));
        }
    }
}
