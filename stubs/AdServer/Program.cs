// A plain stand-in for the Torlara ad server (hermes, click report, sessions, the ad's files) and for ip-api.com.
// The SDK's URLs stay as they are: the runtime's http_proxy setting sends them here.
// Usage: AdServer.exe PORT [DATA_FOLDER]   (DATA_FOLDER holds campaign.json and the ad's icon)
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Torlara.Stubs.AdServer
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            string port = args[0];
            string dataFolder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            Console.WriteLine("Ad server stand-in listening on port " + port + ", data folder " + dataFolder);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try { Answer(context, dataFolder); }
                catch (Exception e) { Console.WriteLine("Failed to answer: " + e.Message); }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context, string dataFolder)
        {
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            Console.WriteLine(request.HttpMethod + " " + request.Url + " " + body);

            string path = request.Url.AbsolutePath;
            if (request.Url.Host.EndsWith("ip-api.com"))
            {
                // Unlike this stub, which gives only status and a loopback address as query,
                // ip-api.com's JSON answer also carries location fields such as country, city and
                // timezone.
                Reply(context, 200, "{\"status\":\"success\",\"query\":\"127.0.0.1\"}");
            }
            else if (path == "/api/v4/hermes")
            {
                string campaignFile = Path.Combine(dataFolder, "campaign.json");
                if (!File.Exists(campaignFile))
                {
                    Reply(context, 200, "{\"success\": false}");
                    return;
                }
                JObject campaign = JObject.Parse(File.ReadAllText(campaignFile));
                campaign["success"] = true;
                campaign["serverDate"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
                Reply(context, 200, campaign.ToString());
            }
            else if (path == "/api/v4/click/report" || path == "/api/v4/sessions")
            {
                Reply(context, 200, "{\"success\": true}");
            }
            else
            {
                string file = Path.Combine(dataFolder, Path.GetFileName(path));
                if (File.Exists(file)) Reply(context, 200, File.ReadAllBytes(file));
                else Reply(context, 404, "{\"success\": false}");
            }
        }

        private static void Reply(HttpListenerContext context, int status, string text)
        {
            Reply(context, status, Encoding.UTF8.GetBytes(text));
        }

        private static void Reply(HttpListenerContext context, int status, byte[] content)
        {
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = content.Length;
            context.Response.OutputStream.Write(content, 0, content.Length);
        }
    }
}
