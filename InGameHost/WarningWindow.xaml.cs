/*
 * Shows a warning message, kept on top if asked. A link appears only when link text is given, and
 * clicking the link starts its target as a process.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace InGameHost
{
    public partial class WarningWindow : Window
    {
        private Uri link;

        public WarningWindow(string message, bool topmost, string linkText, Uri link)
        {
            InitializeComponent();

            this.link = link;
            Topmost = topmost;
            MessageTextBlock.Text = message;

            if (!string.IsNullOrEmpty(linkText))
            {
                LinkRun.Text = linkText;
                LinkTextBlock.Visibility = Visibility.Visible;
            }
        }

        private void Link_Click(object sender, RoutedEventArgs e)
        {
            // A file link names a program followed by its arguments (rundll32.exe for Windows Update).
            string target = link.IsFile ? link.LocalPath : link.AbsoluteUri;
            // For example, a file target "C:\x\rundll32.exe a b" splits at the first ".exe ": the
            // program is everything through ".exe" (exe + 4), and the arguments are "a b", which
            // start after the space (exe + 5).
            int exe = target.IndexOf(".exe ", StringComparison.OrdinalIgnoreCase);

            if (exe < 0)
            {
                Process.Start(target);
            }
            else
            {
                Process.Start(target.Substring(0, exe + 4), target.Substring(exe + 5));
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
