/*
 * Shows a four-digit pass code prompt that lets a screen open only after the user unlocks it. Each
 * digit picker's selection change rechecks the code. The code is accepted when the digits match
 * the stored user pass code digits, or when the digits read as a string match the current
 * company's code. On success the stored user pass code state is reset through UserPWInit. The
 * optional target screen is then built on the main grid and the prompt removes itself from the
 * grid held in its Tag.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Markup.Xaml;

namespace dradetro.UI_UserControls.Home;

public partial class UserPassword : UserControl
{
    Avalonia.Controls.ComboBox[] PwUser;
    /// <summary>
    /// Set only after all four pickers exist, so selection events raised while they are being built
    /// run no check.
    /// </summary>
    bool init = false;
    Control? Screen;


    public UserPassword()
    {
        this.InitializeComponent();
        PwUserBuild();
    }

    /// <summary>
    /// The screen given here is the one built after a correct code; the parameterless constructor
    /// leaves it null and unlocking only closes the prompt.
    /// </summary>
    public UserPassword(Control _Screen)
    {
        Screen = _Screen;
        this.InitializeComponent();
        PwUserBuild();
    }

    // the four digit pickers (0-9), PwUser[0] to PwUser[3] from left to right
    private void PwUserBuild()
    {
        PwUser = new Avalonia.Controls.ComboBox[4];
        for (int i = 0; i < 4; i++)
        {
            PwUser[i] = Utils.UI.ComboBox(11, 14 + (i * 5), BaseGrid, Utils.UI.ListIdx(10, false), new string[] { "IBase", "IUser" }, 0, Utils.UI.GridType.IUser, Utils.UI.CtrlWidth.small, 0, 0, i);
            PwUser[i].SelectionChanged += UserPassword_SelectionChanged;
        }
        init = true;
    }

   
    private void UserPassword_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (init)
        {
            Core.SysEnv.Company cc = Core.SysEnv.CompanyGet(Core.SysEnv.Dat.CompanyId);

            // The digits are joined from the rightmost picker to the leftmost, so pickers showing
            // 1,2,3,4 from left to right give "4321" for the company code comparison.
            string pw = PwUser[3].SelectedIndex.ToString() + PwUser[2].SelectedIndex.ToString() + PwUser[1].SelectedIndex.ToString() + PwUser[0].SelectedIndex.ToString();

            

            // The stored-code test compares each picker with its own digit, while the company code
            // test uses the reversed string built above.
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
    /// <summary>
    /// Leaving without a correct code skips UserPWInit and builds no screen, but still clears the
    /// module write block.
    /// </summary>
    private void Exit_Click(object? sender, RoutedEventArgs e)
    {
        Core.Modules.IsDisableWrite = false;
        ( (Grid)Tag).Children.Remove(this);
    }
}
