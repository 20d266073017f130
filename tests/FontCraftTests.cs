/*
 * Drives FontCraftClass.CraftFunction against a copy of war3patch.mpq in a temporary folder that
 * the War3CD registry value points at. CraftFunction blocks in modal dialogs, so Craft runs a
 * Windows Forms timer that answers the file dialog and records and closes each message box.
 * ReadBack extracts single files with the smpq tool so the archive's contents can be compared.
 * Each test checks the exact messages shown: a successful install, a missing folder or archive,
 * and a file that is not an archive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FontCraft;
using Microsoft.Win32;
using Xunit;

namespace War3Fix.Tests
{
    public class FontCraftTests : IDisposable
    {
        private const string GameKey = @"Software\Blizzard Entertainment\Warcraft III";
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string archive;
        private readonly string font;
        /// <summary>
        /// Fixed content so ReadBack can compare byte for byte. For example, i = 37 gives 259,
        /// which is stored as 3.
        /// </summary>
        private readonly byte[] fontBytes = Enumerable.Range(0, 70000).Select(i => (byte)(i * 7)).ToArray();

        public FontCraftTests()
        {
            Directory.CreateDirectory(folder);
            archive = Path.Combine(folder, "war3patch.mpq");
            File.Copy("war3patch.mpq", archive);
            font = Path.Combine(folder, "chosen.ttf");
            File.WriteAllBytes(font, fontBytes);
            // CreateSubKey opens the key if it already exists, and Dispose removes the whole
            // Blizzard Entertainment tree again.
            Registry.CurrentUser.CreateSubKey(GameKey).SetValue("War3CD", folder);
        }

        public void Dispose()
        {
            // Passing false means no exception is thrown if the tree is already absent.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Blizzard Entertainment", false);
            Directory.Delete(folder, true);
        }

        // Runs CraftFunction as the font button does, choosing fontFile in its open-file dialog
        // (null cancels it), and gives the texts of the message boxes it shows, closing each. Mono's
        // message box draws its text itself and keeps it in the field msgbox_text.
        private static List<string> Craft(string fontFile)
        {
            List<string> messages = new List<string>();
            // This timer fires on the UI thread, so it keeps ticking inside the message loops of
            // CraftFunction's modal dialogs. From there it can touch their forms directly.
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += (sender, e) =>
            {
                // ToArray takes a snapshot because closing a form changes OpenForms during the
                // loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        messages.Add((string)form.GetType()
                            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                        form.Close();
                    }
                    else if (form.Text == "打开你要安装的字体" && fontFile == null)
                    {
                        form.CancelButton.PerformClick();
                    }
                    else if (form.Text == "打开你要安装的字体")
                    {
                        // Types the path into the first editable combo box found in the dialog's
                        // control tree, then presses the accept button.
                        FindControls(form).OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = fontFile;
                        ((Button)form.AcceptButton).PerformClick();
                    }
                }
            };
            timer.Start();
            // Returns only after every dialog is closed. The timer is disposed afterwards so it
            // cannot act on forms shown by later tests.
            FontCraftClass.CraftFunction();
            timer.Dispose();
            return messages;
        }

        private static IEnumerable<Control> FindControls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(FindControls(child)));
        }

        private byte[] ReadBack(string name)
        {
            string output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(output);
            // smpq -x extracts into the working directory, so a fresh folder keeps each read
            // apart.
            ProcessStartInfo smpq = new ProcessStartInfo("smpq", "-x " + archive + " \"" + name + "\"");
            smpq.WorkingDirectory = output;
            smpq.UseShellExecute = false;
            Process.Start(smpq).WaitForExit();
            // Archive names use backslashes, and the extracted file lands in matching subfolders:
            // Fonts\dfst-m3u.ttf becomes Fonts/dfst-m3u.ttf.
            byte[] data = File.ReadAllBytes(Path.Combine(output, name.Replace('\\', '/')));
            Directory.Delete(output, true);
            return data;
        }

        [Fact]
        public void InstallsTheChosenFontIntoTheArchive()
        {
            // Read before crafting so the test can show that other files survive the rewrite of
            // the archive.
            byte[] other = ReadBack(@"UI\readme.txt");

            Assert.Equal(new[] { "安装成功！（recompression）" }, Craft(font));
            Assert.Equal(fontBytes, ReadBack(@"Fonts\dfst-m3u.ttf"));
            Assert.Equal(other, ReadBack(@"UI\readme.txt"));
        }

        [Fact]
        public void StopsWithoutTheGameFolderOrItsArchive()
        {
            byte[] before = File.ReadAllBytes(archive);
            // With War3CD set, cancelling the dialog shows no message at all. Once the value is
            // deleted, the missing-folder message appears and the archive's bytes stay unchanged.
            Assert.Empty(Craft(null));
            Registry.CurrentUser.OpenSubKey(GameKey, true).DeleteValue("War3CD");
            Assert.Equal(new[] { "找不到魔兽安装目录或你的魔兽已经损坏，建议你先修复一下注册表！" }, Craft(null));
            Assert.Equal(before, File.ReadAllBytes(archive));

            Registry.CurrentUser.OpenSubKey(GameKey, true).SetValue("War3CD", folder);
            File.Delete(archive);
            // The folder is found but the archive has been deleted, which gives a message worded
            // differently from the missing-folder one.
            Assert.Equal(new[] { "找不到魔兽安装目录或者你的魔兽文件有缺失，建议你先修复下注册表！" }, Craft(font));
        }

        [Fact]
        public void AnArchiveThatIsNoMpqGivesTheRightsMessage()
        {
            // Any content that is not an MPQ archive ends in the permissions message rather than
            // the success message.
            File.WriteAllText(archive, "no archive");
            Assert.Equal(new[] { "请确保你是否具有文件修改权限又或者你的魔兽已经损坏！\r\nWin7以上用户请右键管理员身份运行！" },
                Craft(font));
        }
    }
}
