/*
 * Init stores the account credentials that every later Xmit call reuses, so Init must run first.
 * Xmit posts one form-encoded message to the account's Messages.json path under Server, using HTTP
 * Basic authentication, and reports the outcome as a bool.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Utils
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // sends the alarm SMS through the SMS provider's REST API (Twilio's Messages resource) at Server
    public static class SMS
    {
        public static string Server = "http://localhost:8026";

        static string accountSid = "";
        static string authToken = "";

        public static bool Init(string sid, string token)
        {
            accountSid = sid;
            authToken = token;
            // True only when both values are non-empty; they are stored either way.
            return (sid.Length > 0 && token.Length > 0);
        }

        public static bool Xmit(string msg, string from, string to)
        {
            try
            {
                using HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(accountSid + ":" + authToken)));
                FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { { "From", from }, { "To", to }, { "Body", msg } });
                // Result blocks the caller until a response arrives or the 10 second timeout
                // passes; a timeout or connection error throws and ends in the catch, which
                // returns false.
                HttpResponseMessage res = client.PostAsync(Server + "/2010-04-01/Accounts/" + Uri.EscapeDataString(accountSid) + "/Messages.json", form).Result;
                return (res.IsSuccessStatusCode);
            }
            catch
            {
                return (false);
            }
        }
    }
}
