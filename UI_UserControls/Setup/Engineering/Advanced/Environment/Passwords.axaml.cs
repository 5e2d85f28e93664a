/*
 * Edits three four-digit codes (engineering, installer, payment), three enable check boxes and a
 * payment month, loading them from Core.Env.Dat and Core.SysEnv.Dat into controls at construction.
 * Selection and tap handlers set ParmChanged once construction has finished, and Exit writes every
 * value back only when that flag is set, then removes the screen from its host Panel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Environment
{
    public partial class Passwords : UserControl
    {
        bool initialized = false;
        bool ParmChanged = false;
        /// <summary>
        /// Digits per code; Exit reads indices 0 to 3 and the constructor passes four-element
        /// arrays, so both assume exactly four.
        /// </summary>
        int MaxPw = 4;
        /// <summary>
        /// Supplies the PaymentMonth item list through Utils.Enumeration.GetEnumList.
        /// </summary>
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
        public Passwords()
        {
            this.InitializeComponent();
            PwEng = CodeComboBoxes(4, new[] { Core.Env.Dat.EngPw1, Core.Env.Dat.EngPw2, Core.Env.Dat.EngPw3, Core.Env.Dat.EngPw4 });
            PwInstaller = CodeComboBoxes(12, new[] { Core.SysEnv.Dat.InstallerId1, Core.SysEnv.Dat.InstallerId2, Core.SysEnv.Dat.InstallerId3, Core.SysEnv.Dat.InstallerId4 });
            PwPayment = CodeComboBoxes(16, new[] { Core.Env.Dat.PymtPw1, Core.Env.Dat.PymtPw2, Core.Env.Dat.PymtPw3, Core.Env.Dat.PymtPw4 });
            PwEngEnable.IsChecked = Core.Env.Dat.PwEngEnable;
            PwUserEnable.IsChecked = Core.Env.Dat.PwUserEnable;
            PwPaymentEnable.IsChecked = Core.Env.Dat.PymtEnable;
            PaymentMonth.ItemsSource = Utils.Enumeration.GetEnumList<MonthName>();
            // PymtMonth holds a zero-based list position, the same form Exit stores back from
            // SelectedIndex.
            PaymentMonth.SelectedIndex = Core.Env.Dat.PymtMonth;
            // Set last so that SelectionChanged events raised while the constructor assigns
            // selections do not count as user edits.
            initialized = true;
        }

        // MaxPw digit pickers 0-9 on row, digits selected
        private ComboBox[] CodeComboBoxes(int row, int[] digits)
        {
            ComboBox[] cb = new ComboBox[MaxPw];
            // One picker per position, with the second argument spaced 4 apart (18, 22, 26, 30 for
            // MaxPw 4), each preselecting digits[i], so digits needs at least MaxPw entries.
            for (int i = 0; i < MaxPw; i++)
            {
                cb[i] = Utils.UI.ComboBox(row, 18 + i * 4, BaseGrid, Utils.UI.ListIdx(10, false), new[] { "IBase", "ISetup" }, digits[i], Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.small, 0, 60, i);
                // Every picker reports to SelectionChanged, which is how a digit edit sets
                // ParmChanged.
                cb[i].SelectionChanged += SelectionChanged;
            }
            return cb;
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            // Without a recorded change nothing is written, and the stored values stay as they
            // were.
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
                // The installer digits are joined as text to look up the company; for example,
                // picks 1, 2, 0, 7 give "1207". CompanyGet must return a non-null result for .Id
                // to be read.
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

                // SysEnv's write request is raised only outside factory mode, while Env's is
                // raised whenever a change is saved.
                if (!Core.Env.IsFactoryMode())
                {
                    Core.SysEnv.module.IsfileWriteReq = true;
                }
                Core.Env.module.IsfileWriteReq = true;
            }
            // The screen closes whether or not anything was saved.
            Panel p = (Panel)base.Tag;
            p.Children.Remove((Control)this);
        }
        private void CbTapped(object sender, RoutedEventArgs e)
        {
            // Guarded like SelectionChanged, so events before construction finishes are ignored.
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
