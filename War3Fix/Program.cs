/*
 * Builds a single window with two buttons and a status label. The font button hands the work to
 * FontCraftClass.CraftFunction. The fixer button releases an executable to a file and runs it
 * inside fixerBox through OpenExeClass. The label is filled once, when the form is built, from
 * ScreenClass readings: desktop and game resolution, whether the game runs, and the refresh rates.
 * On closing, the fixer process is closed before its file goes to closefile, which leaves a file
 * in place while something still holds it open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FontCraft;
using ScreenSpc;

namespace War3Fix
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }

    public class MainForm : Form
    {
        private GroupBox fixerBox = new GroupBox();
        /// <summary>
        /// Path of the released fixer, empty until the fixer button is first clicked. Each click
        /// releases the fixer again and overwrites this path, so only the latest path reaches
        /// closefile when the form closes.
        /// </summary>
        private string fixerFile = string.Empty;

        public MainForm()
        {
            Text = "War3Fix";
            ClientSize = new Size(560, 420);
            Button fontButton = new Button();
            fontButton.Text = "安装字体";
            fontButton.SetBounds(10, 10, 120, 30);
            fontButton.Click += (sender, e) => FontCraftClass.CraftFunction();
            Button fixerButton = new Button();
            fixerButton.Text = "修复注册表";
            fixerButton.SetBounds(140, 10, 120, 30);
            fixerButton.Click += (sender, e) =>
            {
                fixerFile = releasefileClass.releasefile();
                OpenExeClass.OpenExe(fixerBox, fixerFile);
            };
            fixerBox.SetBounds(10, 50, 540, 300);
            Label screenLabel = new Label();
            screenLabel.SetBounds(10, 360, 540, 50);
            // The label reads indices 0 to 2, so this array needs at least three entries. The
            // tests show an empty string wherever the adapter reports no rate.
            string[] refresh = ScreenClass.getRefrash1();
            screenLabel.Text = ScreenClass.getMyScreen() + "  " + ScreenClass.getMoScreen() + "  "
                + (ScreenClass.IsNotStart() ? "魔兽未运行" : "魔兽运行中") + "\r\n刷新率：当前" + refresh[0]
                + " 最大" + refresh[1] + " 最小" + refresh[2] + "  精确刷新率：" + ScreenClass.getRefrash2();
            Controls.AddRange(new Control[] { fontButton, fixerButton, fixerBox, screenLabel });
            // CloseExe runs first so that the fixer no longer holds its file when closefile tries
            // to delete it.
            FormClosing += (sender, e) =>
            {
                OpenExeClass.CloseExe();
                releasefileClass.closefile(fixerFile);
            };
        }
    }
}
