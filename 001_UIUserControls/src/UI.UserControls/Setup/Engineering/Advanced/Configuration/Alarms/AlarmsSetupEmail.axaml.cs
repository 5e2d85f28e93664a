using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using System;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Alarms {

    public partial class AlarmsSetupEmail : UserControl {

        KeyPad kp;

        TextBox Server;
        TextBox Username;
        TextBox Password;
        TextBox Port;
        TextBox Email;
        TextBox CC;
        CheckBox ssl;

        enum SMPTparm { Server, Username, Password, Port, Email, CC }

        public AlarmsSetupEmail() {
            InitializeComponent();
        }

        async void Smpt_EvSMPT(SMTP.StatusDef err) {
            await Dispatcher.UIThread.InvokeAsync(() => { 
                this.FindControl<TextBlock>("Status").Text = err.ToString();
            }, DispatcherPriority.Normal);
        }

        private void Test_Click(object sender, RoutedEventArgs e) {
            TextBlock status = this.FindControl<TextBlock>("Status");
            status.Text = "";
            int port = 0;
            int.TryParse(Port.Text, out port);
            Email.Text = "test.user@mail.example";
            SMTP.Xmit(Server.Text, port, ssl.IsChecked.Value, Username.Text, Password.Text, Email.Text, CC.Text, "SMTP Test", "This is a Test");
        }

        void Default_Click(object sender, RoutedEventArgs e) {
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
            SMTP.EvSMPT -= Smpt_EvSMPT;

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

                Core.Alarms.module.IsfileWriteReq = true;
            }
            ((Grid)Tag).Children.Remove(this);
        }
    }
}
