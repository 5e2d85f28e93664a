using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Markup.Xaml;

namespace dradetro.UI_UserControls.Home;

public partial class UserPassword : UserControl
{
    Avalonia.Controls.ComboBox[] PwUser;
    bool init = false;
    Control? Screen;


    public UserPassword()
    {
        this.InitializeComponent();
    }

    public UserPassword(Control _Screen)
    {
        Screen = _Screen;
        this.InitializeComponent();
    }

   
    private void UserPassword_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (init)
        {
            Core.SysEnv.Company cc = Core.SysEnv.CompanyGet(Core.SysEnv.Dat.CompanyId);

            string pw = PwUser[3].SelectedIndex.ToString() + PwUser[2].SelectedIndex.ToString() + PwUser[1].SelectedIndex.ToString() + PwUser[0].SelectedIndex.ToString();

            

            if ( (PwUser[0].SelectedIndex == Core.Env.Dat.UserPasswordId1 &&
                 PwUser[1].SelectedIndex == Core.Env.Dat.UserPasswordId2 &&
                 PwUser[2].SelectedIndex == Core.Env.Dat.UserPasswordId3 &&
                 PwUser[3].SelectedIndex == Core.Env.Dat.UserPasswordId4) || cc.Code.Equals(pw)  )
            {
                Core.Env.UserPWInit();

                if (Screen != null)
                {
                    Utils.UI.ScreenBuild(MainWindow.BaseGrid, Screen, 0, 0);

                   
                }
                

                ( (Grid)Tag).Children.Remove(this);
            }
        }
    }
    private void Exit_Click(object? sender, RoutedEventArgs e)
    {
        ( (Grid)Tag).Children.Remove(this);
    }
}
