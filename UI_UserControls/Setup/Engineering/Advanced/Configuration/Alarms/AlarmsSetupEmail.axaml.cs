/*
 * Edits the SMTP settings used for alarm emails. The constructor copies the values from
 * Core.Alarms into six text boxes and a checkbox, tags each box with its SMPTparm position, and
 * subscribes to SMTP.EvSMPT so send results show in the Status text. One on-screen KeyPad serves
 * all the boxes: focusing a box points the keypad at it, and Kp_Changed writes keypad text back
 * into the box with that index. Nothing reaches Core.Alarms until Exit_Click, which saves only if
 * a field differs.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using System;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Alarms {

    public partial class AlarmsSetupEmail : UserControl {

        KeyPad kp;

        /// <summary>
        /// Member order must match the parm array in the constructor, because each box's Tag is its
        /// array position and Kp_Changed compares that number with these values.
        /// </summary>
        enum SMPTparm { Server, Username, Password, Port, Email, CC }

        public AlarmsSetupEmail() {
            InitializeComponent();
            Server.Text = Core.Alarms.SMTPserver;
            Username.Text = Core.Alarms.SMTPusername;
            Password.Text = Core.Alarms.SMTPpassword;
            Port.Text = Core.Alarms.SMTPport.ToString();
            Email.Text = Core.Alarms.SMTPemail;
            CC.Text = Core.Alarms.SMTPemailCC;
            ssl.IsChecked = Core.Alarms.SMTPssl;
            // The keypad starts empty at index 0; Parm_GotFocus later sets its text and index for
            // whichever box gains focus.
            kp = new KeyPad("", 0, false, false, BaseGrid, 15, 0);
            kp.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            kp.Changed += Kp_Changed;
            TextBox[] parm = { Server, Username, Password, Port, Email, CC };
            for(int i = 0; i < parm.Length; i++) {
                parm[i].Tag = i;
                parm[i].GotFocus += Parm_GotFocus;
            }
            SMTP.EvSMPT += Smpt_EvSMPT;
        }

        // the keypad types into the field last touched (Tag = SMPTparm)
        void Parm_GotFocus(object sender, GotFocusEventArgs e) {
            kp.Idx = (int)((TextBox)sender).Tag;
            kp.Text = ((TextBox)sender).Text;
        }

        /// <summary>
        /// The status text is set through the UI dispatcher so this handler works no matter which
        /// thread raises the event.
        /// </summary>
        async void Smpt_EvSMPT(SMTP.StatusDef err) {
            await Dispatcher.UIThread.InvokeAsync(() => { 
                this.FindControl<TextBlock>("Status").Text = err.ToString();
            }, DispatcherPriority.Normal);
        }

        private void Test_Click(object sender, RoutedEventArgs e) {
            TextBlock status = this.FindControl<TextBlock>("Status");
            status.Text = "";
            int port = 0;
            // A port that does not parse leaves port at 0, so "abc" sends with port 0; the test
            // uses the unsaved field values.
            int.TryParse(Port.Text, out port);
            SMTP.Xmit(Server.Text, port, ssl.IsChecked.Value, Username.Text, Password.Text, Email.Text, CC.Text, "SMTP Test", "This is a Test");
        }

        void Default_Click(object sender, RoutedEventArgs e) {
            // Only the server, username, password and port boxes are reloaded from the reset
            // values, and saving still waits for Exit_Click.
            Core.Alarms.Default_SMTP();
            Server.Text = Core.Alarms.SMTPserver;
            Username.Text = Core.Alarms.SMTPusername;
            Password.Text = Core.Alarms.SMTPpassword;
            Port.Text = Core.Alarms.SMTPport.ToString();
        }

        void Kp_Changed(string txt, int Idx) {
            try {
                if(Idx == (int)SMPTparm.Server) {
                    Server.Text = txt;
                }
                else if(Idx == (int)SMPTparm.Username) {
                    Username.Text = txt;
                }
                else if(Idx == (int)SMPTparm.Password) {
                    Password.Text = txt;
                }
                else if(Idx == (int)SMPTparm.Port) {
                    Port.Text = txt;
                }
                else if(Idx == (int)SMPTparm.Email) {
                    Email.Text = txt;
                }
                else if(Idx == (int)SMPTparm.CC) {
                    CC.Text = txt;
                }
            }
            catch { }
        }

        void Exit_Click(object sender, RoutedEventArgs e) {
            // Unsubscribe first so the SMTP event keeps no reference to this control, which the
            // last step removes from the Grid held in Tag.
            SMTP.EvSMPT -= Smpt_EvSMPT;

            // Port is compared as text, so "0587" against a stored 587 counts as a change and is
            // then saved as 587.
            if((Core.Alarms.SMTPserver != Server.Text) ||
            (Core.Alarms.SMTPusername != Username.Text) ||
            (Core.Alarms.SMTPpassword != Password.Text) ||
            (Core.Alarms.SMTPport.ToString() != Port.Text) ||
            (Core.Alarms.SMTPssl != ssl.IsChecked.Value) ||
            (Core.Alarms.SMTPemail != Email.Text) ||
            (Core.Alarms.SMTPemailCC != CC.Text)) {

                Core.Alarms.SMTPserver = Server.Text;
                Core.Alarms.SMTPusername = Username.Text;
                Core.Alarms.SMTPpassword = Password.Text;
                int.TryParse(Port.Text, out Core.Alarms.SMTPport);
                Core.Alarms.SMTPssl = ssl.IsChecked.Value;
                Core.Alarms.SMTPemail = Email.Text;
                Core.Alarms.SMTPemailCC = CC.Text;

                // The file write is requested only when at least one field differed.
                Core.Alarms.module.IsfileWriteReq = true;
            }
            ((Grid)Tag).Children.Remove(this);
        }
    }
}
