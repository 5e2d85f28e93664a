// Stand-in for the SMS provider (Twilio's Messages REST API) and the weather service (Open-Meteo's /v1/forecast) the controller talks to over HTTP, not the real services.
//
// dotnet run --project stubs/ProviderStandIn -- [--sms-port 8026] [--weather-port 8027]
//     [--account ACtest] [--token secret] [--messages sms.txt] [--weather weather.txt]
//
// SMS (the controller's Utils.SMS.Server): POST /2010-04-01/Accounts/{AccountSid}/Messages.json, HTTP basic auth
// AccountSid:AuthToken, form fields From, To, Body. A right account and token: the message is appended to the
// messages file and answered 201 with the Message resource; a wrong one: 401, error 20003, nothing recorded.
// Weather (the controller's Core.ApiClient.Server): GET /v1/forecast?latitude=..&longitude=..&current=temperature_2m,
// relative_humidity_2m, answered from the weather file (re-read on every request).
using System;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;

namespace ProviderStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int smsPort = 8026, weatherPort = 8027;
            string account = "ACtest", token = "secret", messages = "sms.txt", weather = "weather.txt";
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    string a = args[i];
                    string Next() { if (i + 1 >= args.Length) throw new ArgumentException(a + " needs a value"); return args[++i]; }
                    switch (a)
                    {
                        case "--sms-port": smsPort = int.Parse(Next()); break;
                        case "--weather-port": weatherPort = int.Parse(Next()); break;
                        case "--account": account = Next(); break;
                        case "--token": token = Next(); break;
                        case "--messages": messages = Next(); break;
                        case "--weather": weather = Next(); break;
                        case "-h":
                        case "--help": Usage(); return 0;
                        default: throw new ArgumentException("unknown argument " + a);
                    }
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
            {
                Console.Error.WriteLine(e.Message);
                Usage();
                return 2;
            }

            Sms sms = new Sms(account, token, messages);
            Weather wx = new Weather(weather);
            try
            {
                Serve(smsPort, sms.Handle);
                Serve(weatherPort, wx.Handle);
            }
            catch (HttpListenerException e)
            {
                Console.Error.WriteLine("cannot listen: " + e.Message);
                return 1;
            }
            Console.WriteLine($"{Now()} SMS provider stand-in on http://localhost:{smsPort} (account {account}, messages to {messages}); weather stand-in on http://localhost:{weatherPort} (data {weather})");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static void Usage()
        {
            Console.WriteLine("usage: ProviderStandIn [--sms-port 8026] [--weather-port 8027] [--account ACtest] [--token secret]");
            Console.WriteLine("                       [--messages sms.txt] [--weather weather.txt]");
        }

        public static string Now() { return DateTime.Now.ToString("HH:mm:ss.fff"); }

        // answers every request on localhost:port with handle, one after the other
        private static void Serve(int port, Action<HttpListenerContext> handle)
        {
            HttpListener l = new HttpListener();
            l.Prefixes.Add("http://localhost:" + port + "/");
            l.Prefixes.Add("http://127.0.0.1:" + port + "/");
            l.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c = l.GetContext();
                    try
                    {
                        handle(c);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"{Now()} {c.Request.HttpMethod} {c.Request.RawUrl}: {e.Message}");
                        try { Reply(c, 500, "{\"error\":\"" + e.Message.Replace("\"", "'") + "\"}"); } catch { }
                    }
                }
            }) { IsBackground = true }.Start();
        }

        // JSON as the services write it (°, + and ' not escaped)
        public static string Json(object o)
        {
            return (JsonSerializer.Serialize(o, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }

        public static void Reply(HttpListenerContext c, int status, string json)
        {
            byte[] b = Encoding.UTF8.GetBytes(json);
            c.Response.StatusCode = status;
            c.Response.ContentType = "application/json; charset=utf-8";
            c.Response.ContentLength64 = b.Length;
            c.Response.OutputStream.Write(b, 0, b.Length);
            c.Response.Close();
        }
    }
}
