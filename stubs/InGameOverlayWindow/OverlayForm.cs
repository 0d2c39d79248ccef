// Stand-in for InGameOverlayWindow.exe, the product's overlay renderer, which is not rebuilt here: a
// small window that writes its handle to HKCU\SOFTWARE\PELRAVEL\DXHook\Settings, value OverlayWnd,
// once the handle exists, and closes on window message 32784 with wParam 255.
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace InGameOverlayWindow
{
    class OverlayForm : Form
    {
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\PELRAVEL\DXHook\Settings"))
            {
                key.SetValue("OverlayWnd", Handle.ToInt32(), RegistryValueKind.DWord);
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 32784 && m.WParam.ToInt32() == 255)
            {
                Close();
            }

            base.WndProc(ref m);
        }

        [STAThread]
        static void Main()
        {
            Application.Run(new OverlayForm { Text = "Dragon Eye overlay", Width = 320, Height = 180 });
        }
    }
}
