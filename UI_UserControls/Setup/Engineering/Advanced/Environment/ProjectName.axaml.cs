/*
 * Edits the project name with an on-screen KeyPad seeded from Core.SysEnv.Dat.ProjectName. Each
 * keypad change is written straight into that data and flagged for writing, so Exit only closes
 * the screen.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Environment
{
    public partial class ProjectName : UserControl
    {
        private KeyPad keypad;
        private bool init = false;
        public ProjectName()
        {
            this.InitializeComponent();
            projectName.Text = Core.SysEnv.Dat.ProjectName;
            keypad = new KeyPad(Core.SysEnv.Dat.ProjectName, 0, false, false, BaseGrid, 11, 0);
            keypad.Changed += Keypad_Changed;
            init = true;
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Panel p = (Panel)base.Tag;
            p.Children.Remove((Control)this);
        }
        private void Keypad_Changed(string txt, int tag)
        {
            // init blocks changes raised before setup completes. Any exception in the update is
            // swallowed, which may leave the name only partly updated.
            if (init)
            {
                try
                {
                    projectName.Text = txt;
                    Core.SysEnv.Dat.ProjectName = txt;
                    Core.SysEnv.module.IsfileWriteReq = true;
                }
                catch { }
            }
        }
        private void Help_Click(object sender, RoutedEventArgs e) 
        {
        }
    }
}
