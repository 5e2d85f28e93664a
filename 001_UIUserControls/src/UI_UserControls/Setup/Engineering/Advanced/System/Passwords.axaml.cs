using Avalonia.Controls;
using Avalonia.Interactivity;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Environment
{
    public partial class Passwords : UserControl
    {
        bool initialized = false;
        bool ParmChanged = false;
        int MaxPw = 4;
        enum MonthName
        {
            Jan = 1,
            Feb = 2,
            Mar = 3,
            Apr = 4,
            May = 5,
            Jun = 6,
            Jul = 7,
            Aug = 8,
            Sep = 9,
            Oct = 10,
            Nov = 11,
            Dec = 12
        };

        private ComboBox[] PwEng;
        private ComboBox[] PwInstaller;
        private ComboBox[] PwPayment;
        private CheckBox PwEngEnable;
        private CheckBox PwPaymentEnable;
        private ComboBox PaymentMonth;
        private CheckBox PwUserEnable;
        public Passwords()
        {
            this.InitializeComponent();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            if (ParmChanged)
            {
                
                Core.SysEnv.Dat.InstallerId1 = PwInstaller[0].SelectedIndex;
                Core.SysEnv.Dat.InstallerId2 = PwInstaller[1].SelectedIndex;
                Core.SysEnv.Dat.InstallerId3 = PwInstaller[2].SelectedIndex;
                Core.SysEnv.Dat.InstallerId4 = PwInstaller[3].SelectedIndex;
                Core.Env.Dat.EngPw1 = PwEng[0].SelectedIndex;
                Core.Env.Dat.EngPw2 = PwEng[1].SelectedIndex;
                Core.Env.Dat.EngPw3 = PwEng[2].SelectedIndex;
                Core.Env.Dat.EngPw4 = PwEng[3].SelectedIndex;
                Core.Env.Dat.PwEngEnable =  PwEngEnable.IsChecked.Value;
                string s = PwInstaller[0].SelectedIndex.ToString() +
                    PwInstaller[1].SelectedIndex.ToString() +
                    PwInstaller[2].SelectedIndex.ToString() +
                    PwInstaller[3].SelectedIndex.ToString();

                Core.SysEnv.Dat.CompanyId = Core.SysEnv.CompanyGet(s).Id;
                Core.Env.Dat.PymtPw1 = PwPayment[0].SelectedIndex;
                Core.Env.Dat.PymtPw2 = PwPayment[1].SelectedIndex;
                Core.Env.Dat.PymtPw3 = PwPayment[2].SelectedIndex;
                Core.Env.Dat.PymtPw4 = PwPayment[3].SelectedIndex;
                Core.Env.Dat.PymtMonth = PaymentMonth.SelectedIndex;
                Core.Env.Dat.PymtEnable =  PwPaymentEnable.IsChecked.Value;
                Core.Env.Dat.PwUserEnable= PwUserEnable.IsChecked.Value;

                if (!Core.Env.IsFactoryMode())
                {
                    Core.SysEnv.module.IsfileWriteReq = true;
                }
                Core.Env.module.IsfileWriteReq = true;
            }
            Panel p = (Panel)base.Tag;
            p.Children.Remove((Control)this);
        }
        private void CbTapped(object sender, RoutedEventArgs e)
        {
            if (initialized)
            {
                ParmChanged = true;
            }
        }
        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initialized)
            {
                ParmChanged = true;
            }

        }

    }
}
