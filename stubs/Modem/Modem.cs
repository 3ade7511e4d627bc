// A stand-in for the modem's web interface, and no modem: it takes the login and reboot posts that
// ResetModem sends to /cgi-bin/webcm, so that the reset job can be run where no modem is.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Web;

namespace Evmevio.ResetModem.Stubs
{
    public class Modem
    {
        // One line a post, in the order received, for a test that runs the stand-in in its process.
        public readonly List<string> Received = new List<string>();

        private readonly HttpListener listener = new HttpListener();
        private readonly string password;
        private bool loggedIn;

        static void Main(string[] args)
        {
            new Modem(int.Parse(args[0]), args[1]).Run();
        }

        public Modem(int port, string password)
        {
            this.password = password;
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
        }

        public void Run()
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                NameValueCollection form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
                string line = null;
                if (context.Request.HttpMethod != "POST" || context.Request.Url.AbsolutePath != "/cgi-bin/webcm")
                {
                    context.Response.StatusCode = 404;
                }
                else if (form["login:command/password"] != null)
                {
                    loggedIn = form["login:command/password"] == password;
                    line = loggedIn ? "login accepted" : "login refused";
                }
                else if (form["logic:command/reboot"] != null)
                {
                    line = loggedIn ? "reboot" : "reboot refused";
                }
                if (line != null)
                {
                    Console.WriteLine(line);
                    Received.Add(line);
                }
                context.Response.Close();
            }
        }
    }
}
