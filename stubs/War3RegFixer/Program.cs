// Stand-in for War3RegFixer.exe, the registry fixer that War3Fix embeds and runs inside its window.
// The real program can't be had here: this one only shows a window with the title that
// OpenExeClass looks for.
using System.Windows.Forms;

namespace War3RegFixer
{
    static class Program
    {
        static void Main()
        {
            Form form = new Form();
            form.Text = "War3 fixer";
            Label label = new Label();
            label.Text = "Stand-in for the registry fixer";
            label.Dock = DockStyle.Fill;
            form.Controls.Add(label);
            Application.Run(form);
        }
    }
}
