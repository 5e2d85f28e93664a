/*
 * Sends one email on a thread-pool task and reports progress through the static EvSMPT event:
 * Sending is raised on the caller's thread before the task starts, then Sent, or Error on any
 * exception, is raised from the worker thread.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;

namespace dradetro
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // sends the alarm emails through the SMTP server of the alarm settings; the result comes back by EvSMPT
    public static class SMTP
    {
        public enum StatusDef { Sending, Sent, Error }

        public delegate void SMTPStatus(StatusDef status);
        public static event SMTPStatus EvSMPT;

        public static void Xmit(string server, int port, bool ssl, string username, string password, string email, string cc, string subject, string body)
        {
            EvSMPT?.Invoke(StatusDef.Sending);
            Task.Run(() =>
            {
                StatusDef status = StatusDef.Sent;
                try
                {
                    using SmtpClient client = new SmtpClient(server, port);
                    client.EnableSsl = ssl;
                    // Credentials are set only for a non-empty username. The sender is the
                    // username if it contains '@', otherwise the recipient itself, so username
                    // "alarm" sends from email to email.
                    if (username.Length > 0)
                    {
                        client.Credentials = new NetworkCredential(username, password);
                    }
                    using MailMessage msg = new MailMessage(username.Length > 0 && username.Contains('@') ? username : email, email, subject, body);
                    if (cc.Length > 0)
                    {
                        msg.CC.Add(cc);
                    }
                    client.Send(msg);
                }
                catch
                {
                    // The exception's detail is dropped; handlers only learn that the send failed.
                    status = StatusDef.Error;
                }
                EvSMPT?.Invoke(status);
            });
        }
    }
}
