/*
 * Watches up to ten digital inputs or relays and turns each one's off-to-on change into a latched
 * alarm with a timestamp, an email and SMS messages. Exec reads each watched point through IsOn,
 * compares it with Prev to find the rising edge, latches the time in TrigDateTime, calls Send, and
 * recomputes Status and AlarmMsg for the home screen. DataIO saves and loads the configuration and
 * the SMTP and SMS settings in one fixed order. Trigger times and Prev are not stored, so after a
 * load or Default no alarm is latched.
 */
using System;
using System.Threading.Tasks;
using Utils;

namespace Core
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // the alarms: each alarm is raised by a digital input or a relay, shown on the home screen and
    // sent by email (SMTP settings) and SMS (SMS account settings)
    public class Alarms
    {
        /// <summary>
        /// Stored in the file as one byte; Undef, or any value IsOn does not recognise, makes the
        /// alarm read as off.
        /// </summary>
        public enum Typedef : byte { Undef, Input0, Relay0 }
        public enum StatusDef { INACTIVE, ACTIVE }

        /// <summary>
        /// Sizes every per-alarm array and the DataIO loop, so changing it changes the saved file's
        /// layout.
        /// </summary>
        public const int MaxAlarms = 10;

        public static Module module;

        public static string[] Msg;
        public static bool[] Enable;
        public static bool[] EnableEmail;
        public static bool[] EnableSMS;
        public static bool[] AutoClr;
        public static Typedef[] Type;
        public static byte[] Module;
        public static byte[] Idx;
        /// <summary>
        /// The latch: empty means not triggered, otherwise it holds the trigger time as "yyyy-MM-dd
        /// HH:mm:ss"; in this file only Exec's auto-clear branch and Default empty it.
        /// </summary>
        public static string[] TrigDateTime;
        static bool[] Prev;     // the watched input or relay was on at the last Exec (an alarm is raised when it turns on)

        public static StatusDef Status = StatusDef.INACTIVE;
        public static string AlarmMsg = "";

        public static string SMTPserver;
        public static string SMTPusername;
        public static string SMTPpassword;
        public static int SMTPport;
        public static bool SMTPssl;
        public static string SMTPemail;
        public static string SMTPemailCC;

        public static string SMSAccountSid;
        public static string SMSAuthToken;
        public static string SMSFromNumber;
        public static string SMSPhoneNumber1;
        public static string SMSPhoneNumber2;
        public static string SMSPhoneNumber3;

        public Alarms()
        {
            // Core.Module is spelled out because inside this class the name Module binds to the
            // static byte[] field Module, not to the type.
            module = new Core.Module(Core.Module.Id.Alarms, Default, DataIO, Exec);
            Default();
        }

        public static bool Default()
        {
            // Fresh arrays leave every alarm disabled, with Type Undef and Module and Idx 0.
            Msg = new string[MaxAlarms];
            Enable = new bool[MaxAlarms];
            EnableEmail = new bool[MaxAlarms];
            EnableSMS = new bool[MaxAlarms];
            AutoClr = new bool[MaxAlarms];
            Type = new Typedef[MaxAlarms];
            Module = new byte[MaxAlarms];
            Idx = new byte[MaxAlarms];
            TrigDateTime = new string[MaxAlarms];
            Prev = new bool[MaxAlarms];
            for (int i = 0; i < MaxAlarms; i++)
            {
                Msg[i] = "";
                TrigDateTime[i] = "";
                // Prev starts true, so a point that is already on when the program starts raises
                // nothing until it has been seen off once.
                Prev[i] = true;
            }

            Default_SMTP();

            SMSAccountSid = "";
            SMSAuthToken = "";
            SMSFromNumber = "";
            SMSPhoneNumber1 = "";
            SMSPhoneNumber2 = "";
            SMSPhoneNumber3 = "";
            return (true);
        }

        public static void Default_SMTP()
        {
            SMTPserver = "localhost";
            SMTPusername = "";
            SMTPpassword = "";
            SMTPport = 25;
            SMTPssl = false;
            SMTPemail = "";
            SMTPemailCC = "";
        }

        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            // Writing fills a fresh 20000-byte scratch buffer; reading parses the caller's buffer.
            if (dir == DatIODirDef.WRITEtoFile)
            {
                buf = new byte[20000];
            }

            // ptr walks the fields in this order in both directions, so the order is the file
            // layout: inserting or reordering a field makes older files read into the wrong
            // fields.
            int ptr = 0;
            for (int i = 0; i < MaxAlarms; i++)
            {
                File.BufIO(ref buf, ref ptr, dir, ref Msg[i]);
                File.BufIO(ref buf, ref ptr, dir, ref Enable[i]);
                File.BufIO(ref buf, ref ptr, dir, ref EnableEmail[i]);
                File.BufIO(ref buf, ref ptr, dir, ref EnableSMS[i]);
                File.BufIO(ref buf, ref ptr, dir, ref AutoClr[i]);
                // The enum goes through the byte overload, and the returned value is assigned back
                // to Type.
                Type[i] = (Typedef)File.BufIO(ref buf, ref ptr, dir, (byte)Type[i]);
                File.BufIO(ref buf, ref ptr, dir, ref Module[i]);
                File.BufIO(ref buf, ref ptr, dir, ref Idx[i]);
            }
            File.BufIO(ref buf, ref ptr, dir, ref SMTPserver);
            File.BufIO(ref buf, ref ptr, dir, ref SMTPusername);
            File.BufIO(ref buf, ref ptr, dir, ref SMTPpassword);
            File.BufIO(ref buf, ref ptr, dir, ref SMTPport);
            File.BufIO(ref buf, ref ptr, dir, ref SMTPssl);
            File.BufIO(ref buf, ref ptr, dir, ref SMTPemail);
            File.BufIO(ref buf, ref ptr, dir, ref SMTPemailCC);
            File.BufIO(ref buf, ref ptr, dir, ref SMSAccountSid);
            File.BufIO(ref buf, ref ptr, dir, ref SMSAuthToken);
            File.BufIO(ref buf, ref ptr, dir, ref SMSFromNumber);
            File.BufIO(ref buf, ref ptr, dir, ref SMSPhoneNumber1);
            File.BufIO(ref buf, ref ptr, dir, ref SMSPhoneNumber2);
            File.BufIO(ref buf, ref ptr, dir, ref SMSPhoneNumber3);

            byte[] result = new byte[ptr + 1];
            Array.Copy(buf, result, result.Length);
            return (result);
        }

        // raises an enabled alarm when the input or relay it watches turns on (time recorded, message sent by email
        // and SMS as enabled), clears it when auto-clear is set and the input or relay is off again; the home
        // screen's state: active while any enabled alarm stands triggered
        public static Core.Module.StatusDef Exec(DateTime dt)
        {
            // Recomputed from scratch on each pass; with several alarms standing, the
            // highest-numbered one's message is the one shown.
            Status = StatusDef.INACTIVE;
            AlarmMsg = "";
            for (int i = 0; i < MaxAlarms; i++)
            {
                bool on = IsOn(i);
                // Rising edge only. For example, pass 1 is off (Prev false) and pass 2 is on, so
                // the alarm is latched and sent once. On pass 3 it is still on, but Prev is true
                // and the latch is set, so nothing is resent.
                if (Enable[i] && on && !Prev[i] && TrigDateTime[i].Length == 0)
                {
                    TrigDateTime[i] = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    Send(i);
                }
                else if (AutoClr[i] && !on && TrigDateTime[i].Length > 0)
                {
                    TrigDateTime[i] = "";
                }
                // Prev is updated for disabled alarms too, so enabling an alarm whose point is
                // already on does not raise it until the point goes off and on again.
                Prev[i] = on;

                // A disabled alarm keeps its latch, but the latch does not make the status active.
                if (Enable[i] && TrigDateTime[i].Length > 0)
                {
                    Status = StatusDef.ACTIVE;
                    AlarmMsg = Msg[i];
                }
            }
            // The module status is Running whatever the alarms do; the alarm state is reported
            // only through Status and AlarmMsg.
            return (Core.Module.StatusDef.Running);
        }

        // the state of the digital input or relay (IO module Module[i], index Idx[i]) alarm i watches
        static bool IsOn(int i)
        {
            // The bounds checks keep a bad Module or Idx from indexing outside the input and relay
            // tables; anything out of range reads as off.
            if (Module[i] >= IO.MaxModule)
            {
                return (false);
            }
            if (Type[i] == Typedef.Input0 && Idx[i] < DigIn.MaxInput)
            {
                return (DigIn.InputActive[Module[i], Idx[i]]);
            }
            if (Type[i] == Typedef.Relay0 && Idx[i] < Relay.MaxRelay)
            {
                return (Relay.RelayState[Module[i], Idx[i]].OutputPTState);
            }
            return (false);
        }

        // sends alarm i's message to the alarm email (SMTP settings) and to the three SMS numbers, as enabled
        static void Send(int i)
        {
            string text = Msg[i] + " " + TrigDateTime[i];
            if (EnableEmail[i])
            {
                // The subject is "Alarm: " plus the message, sent to SMTPemail with SMTPemailCC as
                // the copy address.
                dradetro.SMTP.Xmit(SMTPserver, SMTPport, SMTPssl, SMTPusername, SMTPpassword, SMTPemail, SMTPemailCC, "Alarm: " + Msg[i], text);
            }
            if (EnableSMS[i])
            {
                // The settings are copied to locals before the task starts, so the background send
                // uses the values as they were when the alarm was raised.
                string sid = SMSAccountSid, token = SMSAuthToken, from = SMSFromNumber;
                string[] to = { SMSPhoneNumber1, SMSPhoneNumber2, SMSPhoneNumber3 };
                // Sending runs on the thread pool so Exec does not wait on it; numbers left empty
                // are skipped.
                Task.Run(() =>
                {
                    Utils.SMS.Init(sid, token);
                    foreach (string n in to)
                    {
                        if (n.Length > 0)
                        {
                            Utils.SMS.Xmit(text, from, n);
                        }
                    }
                });
            }
        }
    }
}
