/*
 * Replaces a font stored inside the game's patch archive with a TrueType file the user picks.
 * CraftFunction reads the install folder from the current user's registry, builds the archive
 * path, asks for the font through getFontName and loosens the archive's permissions with
 * AddFileSecurity. It then calls StormLib in a fixed order: open, remove the old font entry, add
 * the new file under the same internal name, compact, close. Each result goes either to a message
 * box or to DebugMessage.
 */
using System;
using Register;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

namespace FontCraft
{
    public class FontCraftClass
    {
        #region StormLib declaration
        private const bool ShowDebugMessage = false;
        /// <summary>
        /// Native StormLib entry points; every string argument is passed as an ANSI pointer built
        /// with Marshal.StringToHGlobalAnsi.
        /// </summary>
        [DllImport("StormLib.dll", CharSet = CharSet.Ansi)]
        private static extern bool SFileOpenArchive(
            IntPtr szMpqNameIntPtr,
            int dwPriority,
            int dwFlags,
            ref IntPtr phMPQ);
        [DllImport("StormLib.dll", CharSet = CharSet.Ansi)]
        private static extern bool SFileAddFileEx(
            IntPtr hmpq,
            IntPtr szMpqNameIntPtr,
            IntPtr szArchiveNamePtr,
            int dwFlags,
            int dwCompression,
            int dwCompressionNext);
        [DllImport("StormLib.dll", CharSet = CharSet.Ansi)]
        private static extern bool SFileRemoveFile(
           IntPtr hmpq,
           IntPtr szFileName,
           int dwSearchScope);
        [DllImport("StormLib.dll", CharSet = CharSet.Ansi)]
        private static extern bool SFileCompactArchive(
          IntPtr hmpq,
          IntPtr szListFile,
          bool bReserved);
        [DllImport("StormLib.dll", CharSet = CharSet.Ansi)]
        private static extern bool SFileCloseArchive(
            IntPtr hmpq);
        #endregion
        //===================ExternalFunction======================
        public static void CraftFunction()
        {
            //  get War3 Warcraftdirectory
            String CraftRegPath = @"Software\Blizzard Entertainment\Warcraft III";
            String CraftWarcraftDir = RegOperator.Getkey(Microsoft.Win32.Registry.CurrentUser,
                                                      CraftRegPath, @"War3CD");
            // If the registry value is missing or empty, the user is told the install folder was
            // not found and nothing else runs.
            if (CraftWarcraftDir == String.Empty || CraftWarcraftDir == null)
            {
                MessageBox.Show("找不到魔兽安装目录或你的魔兽已经损坏，建议你先修复一下注册表！",
                    @"FontCraft by fentania");
                return;
            }
            // standardize war3patch.mpq path
            String mpqName = String.Empty;
            Boolean CraftPin = false;//store result
            String recompressResult = String.Empty;
            // Appends the archive name with exactly one separator, so both "D:\Game\" and
            // "D:\Game" become "D:\Game\war3patch.mpq".
            if (CraftWarcraftDir.Substring(CraftWarcraftDir.Length - 1) == "\\")
            {
                mpqName = CraftWarcraftDir + @"war3patch.mpq";
            }
            else
            {
                mpqName = CraftWarcraftDir + @"\war3patch.mpq";
            }
            String fontName = getFontName();
            // An empty name means the dialog was cancelled or failed, so the method stops without
            // any further message.
            if (fontName == null || fontName == String.Empty)
            {
                return;
            }
            // The chosen file is stored under this internal archive path, replacing whatever entry
            // already has that name.
            String targetName = @"Fonts\dfst-m3u.ttf";// add above file and change target file name               
            DebugMessage(@"mpqName=" + mpqName);
            if (!(File.Exists(mpqName)))
            {
                MessageBox.Show("找不到魔兽安装目录或者你的魔兽文件有缺失，建议你先修复下注册表！",
                    @"FontCraft by fentania");
                return;
            }
            // Runs before opening because opening the archive for writing can need these rights;
            // any failure inside is swallowed, and a later open failure is reported instead.
            AddFileSecurity(mpqName, "Everyone", FileSystemRights.FullControl, AccessControlType.Allow);
            //open a archive
            IntPtr hMPQ = IntPtr.Zero;
            // hMPQ is filled only when the call returns true; the else branch returns before the
            // close call, so close only ever runs on a handle that opened.
            Boolean openPin = SFileOpenArchive(Marshal.StringToHGlobalAnsi(mpqName), 0, 0, ref hMPQ);

            DebugMessage(@"open=" + openPin.ToString());
            //add font file
            if (openPin)
            {
                // The removal result is only logged, so the add is attempted even when no old
                // entry existed.
                Boolean delPin = SFileRemoveFile(
                    hmpq: hMPQ,
                    szFileName: Marshal.StringToHGlobalAnsi(targetName),
                    dwSearchScope: 0);
                DebugMessage(@"del=" + delPin.ToString());
                Boolean addPin = SFileAddFileEx(
                    hmpq: hMPQ,
                    szMpqNameIntPtr: Marshal.StringToHGlobalAnsi(fontName),
                    szArchiveNamePtr: Marshal.StringToHGlobalAnsi(targetName),
                    dwFlags: 0x08000000, //Recompression
                    dwCompression: 0x00000010,  //zLib
                    dwCompressionNext: 0x00000010);//zLib
                DebugMessage(@"add=" + addPin.ToString());
                //recompress archive
                if (addPin)
                {
                    // Compaction runs only after a successful add; its result changes just the
                    // suffix of the success message.
                    Boolean compactPin = SFileCompactArchive(hMPQ, IntPtr.Zero, false);
                    DebugMessage(@"recompact=" + compactPin.ToString());
                    recompressResult = compactPin ? @"（recompression）" : @"（non-recompression）";
                }
                // Overall success depends on the add alone, whatever the removal or compaction
                // returned.
                CraftPin = addPin;
            }
            else
            {
                MessageBox.Show("请确保你是否具有文件修改权限又或者你的魔兽已经损坏！\r\nWin7以上用户请右键管理员身份运行！", "FontCraft by fentania");
                return;
            }
            //close archive
            SFileCloseArchive(hMPQ);
            if (CraftPin)
            {
                MessageBox.Show("安装成功！" + recompressResult, "FontCraft by fentania");
            }
            else
            {
                MessageBox.Show("字体安装失败了！", "FontCraft by fentania");
            }
        }

        // 选择文件
        private static String getFontName()
        {
            String fontName = String.Empty;
            try
            {
                OpenFileDialog CraftDialog = new OpenFileDialog();
                CraftDialog.Filter = @" 字体文件（*.ttf）|*.ttf";
                CraftDialog.Title = @"打开你要安装的字体";
                // The dialog result is not checked; on cancel FileName stays empty, which makes
                // CraftFunction return quietly.
                CraftDialog.ShowDialog();
                fontName = CraftDialog.FileName;
            }
            catch
            {
                // On an exception the method still returns the initial empty string.
                MessageBox.Show(@"打开字体文件失败了！", @"错误");
            }
            return fontName;
        }

        // file security params settings
        public static void AddFileSecurity(string fileName, string account, FileSystemRights rights, AccessControlType controlType)
        {
            try
            {
                // Reads the current ACL, makes the local administrators group its owner, adds one
                // rule for the given account and writes everything back in a single
                // SetAccessControl call.
                FileSecurity fileSecurity = File.GetAccessControl(fileName);
                NTAccount CraftAccount = new NTAccount(@"administrators");
                fileSecurity.SetOwner(CraftAccount);
                fileSecurity.AddAccessRule(new FileSystemAccessRule(account, rights, controlType));
                File.SetAccessControl(fileName, fileSecurity);
            }
            catch { }


        }

        //  choose debug mode
        private static void DebugMessage(String messegeStr)
        {
            // ShowDebugMessage is false, so these messages never appear.
            if (ShowDebugMessage)
            {
                // Used for step-by-step status such as "open=True" after each StormLib call.
                MessageBox.Show(messegeStr);
            }
        }

    }
}
