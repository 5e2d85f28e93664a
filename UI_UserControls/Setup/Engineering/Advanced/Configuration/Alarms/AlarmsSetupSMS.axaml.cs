/*
 * Edits SMS alarm settings (account id, token, sender number and three phone numbers) with an
 * on-screen keypad. The constructor copies the current values from Core.Alarms into six text boxes
 * and tags each box with its index. Focusing a box points the shared keypad at that index, and
 * keypad changes are routed back to the matching box through the SMSparm enum. Buttons start the
 * SMS client, send a test message, or exit. Exiting writes any changes back to Core.Alarms and
 * then removes the control from its parent grid.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Alarms
    {
    public partial class AlarmsSetupSMS : UserControl
        {
        /// <summary>
        /// A single keypad serves all six fields, and its Idx selects which field it writes to.
        /// </summary>
        KeyPad kp;

        public AlarmsSetupSMS()
            {
            InitializeComponent();
            AccountSid.Text = Core.Alarms.SMSAccountSid;
            AuthToken.Text = Core.Alarms.SMSAuthToken;
            FromNumber.Text = Core.Alarms.SMSFromNumber;
            PhoneNumber1.Text = Core.Alarms.SMSPhoneNumber1;
            PhoneNumber2.Text = Core.Alarms.SMSPhoneNumber2;
            PhoneNumber3.Text = Core.Alarms.SMSPhoneNumber3;
            kp = new KeyPad("", 0, false, false, BaseGrid, 15, 0);
            kp.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            kp.Changed += Kp_Changed;
            // The array order must match SMSparm, because each index becomes the box's Tag and is
            // later cast to SMSparm. For example, PhoneNumber1 is at index 3, so it gets Tag 3 and
            // is matched by case SMSparm.PhoneNumber1.
            TextBox[] parm = { AccountSid, AuthToken, FromNumber, PhoneNumber1, PhoneNumber2, PhoneNumber3 };
            for (int i = 0; i < parm.Length; i++)
                {
                parm[i].Tag = i;
                parm[i].GotFocus += Parm_GotFocus;
                }
            }

        // the keypad types into the field last touched (Tag = SMSparm)
        void Parm_GotFocus(object sender, GotFocusEventArgs e)
            {
            kp.Idx = (int)((TextBox)sender).Tag;
            // The keypad's text is seeded with the box's current content, so editing continues
            // from it.
            kp.Text = ((TextBox)sender).Text;
            }

        enum SMSparm
            {	// The location of items within the List
            AccountSid,
            AuthToken,
            FromNumber,
            PhoneNumber1,
            PhoneNumber2,
            PhoneNumber3,
            };

        /// <summary>
        /// An Idx outside 0 to 5 matches no case and changes nothing, and any exception thrown
        /// while setting text is discarded.
        /// </summary>
        void Kp_Changed(string txt, int Idx)
            {
            try
                {
                switch ((SMSparm)Idx)
                    {
                    case SMSparm.AccountSid: AccountSid.Text = txt; break;
                    case SMSparm.AuthToken: AuthToken.Text = txt; break;
                    case SMSparm.FromNumber: FromNumber.Text = txt; break;
                    case SMSparm.PhoneNumber1: PhoneNumber1.Text = txt; break;
                    case SMSparm.PhoneNumber2: PhoneNumber2.Text = txt; break;
                    case SMSparm.PhoneNumber3: PhoneNumber3.Text = txt; break;
                    }
                }
            catch { }
            }
        void Initialize_Click(object sender, RoutedEventArgs e)
            {
            Utils.SMS.Init(AccountSid.Text, AuthToken.Text);
            }
        void TestPh_Click(object sender, RoutedEventArgs e)
            {
            // The clicked button's Tag must hold the TextBox with the number to test, otherwise
            // this cast throws.
            TextBox TestPh = (TextBox)((Button)sender).Tag;
            bool ok = Utils.SMS.Xmit("This is a Test", FromNumber.Text, TestPh.Text);
            // Status is written only on failure, so a successful send leaves any earlier message
            // in place.
            if (ok == false)
                Status.Text = "Unable able to send SMS. Check if the numbers is valid and registered.";
            }
        void Exit_Click(object sender, RoutedEventArgs e)
            {
            // The comparison ensures a file write is requested only when at least one value
            // differs from Core.Alarms.
            if ((Core.Alarms.SMSAccountSid != AccountSid.Text) ||
                (Core.Alarms.SMSAuthToken != AuthToken.Text) ||
                (Core.Alarms.SMSFromNumber != FromNumber.Text) ||
                (Core.Alarms.SMSPhoneNumber1 != PhoneNumber1.Text) ||
                (Core.Alarms.SMSPhoneNumber2 != PhoneNumber2.Text) ||
                (Core.Alarms.SMSPhoneNumber3 != PhoneNumber3.Text))
                {
                Core.Alarms.SMSAccountSid = AccountSid.Text;
                Core.Alarms.SMSAuthToken = AuthToken.Text;
                Core.Alarms.SMSFromNumber = FromNumber.Text;
                Core.Alarms.SMSPhoneNumber1 = PhoneNumber1.Text;
                Core.Alarms.SMSPhoneNumber2 = PhoneNumber2.Text;
                Core.Alarms.SMSPhoneNumber3 = PhoneNumber3.Text;
                Core.Alarms.module.IsfileWriteReq = true;
                }
            // Tag must hold the Grid that contains this control, because removing the control from
            // that grid is what closes it.
            Grid parent = Tag as Grid;
            parent.Children.Remove(this);
            }
        }
    }
