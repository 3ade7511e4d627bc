/*
 * Reboots a modem through its web interface. Main reads optional /ip and /password arguments
 * through GetArgs, builds the modem's form endpoint, and sends two form POSTs through MakePost: a
 * login, then a reboot command. The order matters, because the reboot POST carries no password and
 * relies on the login made just before it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.IO;
using System.Web;
using System.Reflection;

namespace Evmevio.ResetModem
{
	class Program
	{
		static void Main(string[] args)
		{
            // Help is shown only when "/?" is the single argument. With other arguments, "/?" has
            // no colon, so GetArgs drops it.
            if (args.Length == 1 && args[0].Equals("/?"))
            {
                PrintHelp();
                return;
            }

            string ip_addr, password;
            Dictionary<string, string> options = GetArgs(args);

            ip_addr = options.ContainsKey("/ip") ? options["/ip"] : "192.168.2.1";
            password = options.ContainsKey("/password") ? options["/password"] : "";

            string url = string.Format("http://{0}/cgi-bin/webcm", ip_addr);

            // The password is appended raw to the form body, so it must be encoded: "a&b" becomes
            // "a%26b", and the ampersand is not read as a field separator.
            password = HttpUtility.UrlEncode(password);

            string loginPostData =
                "getpage=..%2Fhtml%2Fhome%2Findex.html&" + /* /html/home/index.html */
                "errorpage=..%2Floginm.html&" + /* /loginm.html */
                "var%3Apagename=home&var%3Aerrorpagename=home&var%3Amenu=home&var%3Amenutitle=Home&var%3Apagetitle=Home&var%3Apagemaster=home&" +
                "=%3C%3F+error+found+%3F%3E&" +
                "login%3Acommand%2Fusername=&login%3Acommand%2Fpassword=" + password;

            string rebootPostData = "logic%3Acommand%2Freboot="; /* logic:command/reboot= */

            MakePost(url, loginPostData);
            MakePost(url, rebootPostData);

            // Reached only when both POSTs return without throwing, since a failed request raises
            // an exception before this line.
            Console.WriteLine("Reset signal sent successfully to AirTies modem at {0}", ip_addr);
		}

        static void PrintHelp()
        {
            AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();

            Console.WriteLine("AirTies ADSL Modem Reset Utility {0}", assembly.Version);
            Console.WriteLine("Copyright (C) Jane Doe 2008 - http://author.example/");
            Console.WriteLine();

            Console.WriteLine("Syntax: {0} [Options]", assembly.Name);
            Console.WriteLine("Options:");
            Console.WriteLine("\t/ip:IPAddress\t\tIP address of the modem");
            Console.WriteLine("\t/password:Password\tYour modem's password");
            Console.WriteLine();

            Console.WriteLine("Both parameters are optional. Sample usage:");
            Console.WriteLine();
            Console.WriteLine("\t{0} /ip:192.168.2.1 /password:123456", assembly.Name);
            Console.WriteLine("\t{0} /password:123456", assembly.Name);
            Console.WriteLine("\t{0} /ip:192.168.2.1", assembly.Name);
            Console.WriteLine("\t{0}", assembly.Name);
            Console.WriteLine();
        }

        static Dictionary<string, string> GetArgs(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            int colonIndex;

            foreach (string prm in args)
            {
                // Splits at the first colon, so "/password:a:b" gives key "/password" and value
                // "a:b". Arguments without a colon are skipped, and a repeated key keeps its last
                // value.
                colonIndex = prm.IndexOf(':');
                if (colonIndex >= 0)
                {
                    options[prm.Substring(0, colonIndex).Trim()] = prm.Substring(colonIndex + 1).Trim();
                }
            }
            
            return options;
        }

        /// <summary>
        /// Sends one form POST and waits for the reply, so the login is done before the reboot is
        /// sent; the reply is closed unread, so a wrong password is not detected here.
        /// </summary>
        static void MakePost(string url, string postData)
        {
            HttpWebRequest wRequest = WebRequest.Create(url) as HttpWebRequest;

            // Redirects are not followed, so a redirect reply is returned as the response and
            // closed instead of fetching another page.
            wRequest.AllowAutoRedirect = false;
            wRequest.Method = "POST";

            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] bytes = encoding.GetBytes(postData);

            wRequest.ContentType = "application/x-www-form-urlencoded";
            // ContentLength must be set before GetRequestStream. It counts bytes, which equal
            // characters here because the body is ASCII.
            wRequest.ContentLength = bytes.Length;

            Stream postStream = wRequest.GetRequestStream();
            postStream.Write(bytes, 0, bytes.Length);
            postStream.Close();
            wRequest.GetResponse().Close();
        }

	}
}
