// Stand-in for the SMS provider (Twilio's Messages REST API), not the real service.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace ProviderStandIn
{
    // POST /2010-04-01/Accounts/{AccountSid}/Messages.json with basic auth AccountSid:AuthToken and the form
    // fields From, To, Body: records the message (one line: time, sid, from, to, body, tab separated) and
    // answers as Twilio does (201 + Message resource; 401 error 20003 for a wrong account or token)
    public class Sms
    {
        private readonly string account;
        private readonly string token;
        private readonly string messages;
        private readonly object locker = new object();

        public Sms(string account, string token, string messages)
        {
            this.account = account;
            this.token = token;
            this.messages = messages;
        }

        public void Handle(HttpListenerContext c)
        {
            string path = c.Request.Url.AbsolutePath;
            string prefix = "/2010-04-01/Accounts/";
            if (c.Request.HttpMethod != "POST" || !path.StartsWith(prefix) || !path.EndsWith("/Messages.json"))
            {
                Error(c, 404, 20404, "The requested resource " + path + " was not found");
                return;
            }
            string sid = Uri.UnescapeDataString(path.Substring(prefix.Length, path.Length - prefix.Length - "/Messages.json".Length));

            string user = null, pass = null;
            string auth = c.Request.Headers["Authorization"];
            if (auth != null && auth.StartsWith("Basic "))
            {
                try
                {
                    string up = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6)));
                    int k = up.IndexOf(':');
                    if (k >= 0)
                    {
                        user = up.Substring(0, k);
                        pass = up.Substring(k + 1);
                    }
                }
                catch (FormatException)
                {
                }
            }
            if (user != account || pass != token || sid != account)
            {
                Console.WriteLine($"{Program.Now()} SMS refused: account {sid}, wrong account or token");
                c.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Twilio API\"");
                Error(c, 401, 20003, "Authenticate");
                return;
            }

            string body;
            using (StreamReader r = new StreamReader(c.Request.InputStream, Encoding.UTF8))
            {
                body = r.ReadToEnd();
            }
            NameValueCollection form = HttpUtility.ParseQueryString(body);
            string from = form["From"], to = form["To"], text = form["Body"];
            if (string.IsNullOrEmpty(to))
            {
                Error(c, 400, 21604, "A 'To' phone number is required.");
                return;
            }
            // Twilio also accepts a MessagingServiceSid in place of From; this stub refuses any
            // request without From with 21603.
            if (string.IsNullOrEmpty(from))
            {
                Error(c, 400, 21603, "A 'From' phone number is required.");
                return;
            }
            // Twilio accepts a message that has MediaUrl and no Body; this stub needs Body.
            if (string.IsNullOrEmpty(text))
            {
                Error(c, 400, 21602, "Message body is required.");
                return;
            }

            string msgSid = "SM" + Guid.NewGuid().ToString("N");
            DateTime now = DateTime.UtcNow;
            lock (locker)
            {
                File.AppendAllText(messages, now.ToString("yyyy-MM-ddTHH:mm:ssZ") + "\t" + msgSid + "\t" + from + "\t" + to + "\t" + text.Replace('\n', ' ') + "\n");
            }
            Console.WriteLine($"{Program.Now()} SMS {from} -> {to}: {text}");

            string date = now.ToString("ddd, dd MMM yyyy HH:mm:ss +0000", CultureInfo.InvariantCulture);
            string uri = prefix + account + "/Messages/" + msgSid;
            // num_segments is always "1" here, whereas Twilio counts the segments a long body
            // needs.
            var resource = new
            {
                account_sid = account,
                api_version = "2010-04-01",
                body = text,
                date_created = date,
                date_sent = (string)null,
                date_updated = date,
                direction = "outbound-api",
                error_code = (int?)null,
                error_message = (string)null,
                from = from,
                messaging_service_sid = (string)null,
                num_media = "0",
                num_segments = "1",
                price = (string)null,
                price_unit = "USD",
                sid = msgSid,
                status = "queued",
                subresource_uris = new { media = uri + "/Media.json" },
                to = to,
                uri = uri + ".json",
            };
            Program.Reply(c, 201, Program.Json(resource));
        }

        private static void Error(HttpListenerContext c, int status, int code, string message)
        {
            Program.Reply(c, status, Program.Json(new { code = code, message = message, more_info = "https://www.twilio.com/docs/errors/" + code, status = status }));
        }
    }
}
