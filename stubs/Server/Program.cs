// Stand-in for the event's web server: a small HttpListener program on 127.0.0.1 that checks
// accounts, lists competitions and checkpoints, counts what an upload keeps and names the latest
// version, all from data.json. It is not the real server.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace StubServer
{
    public class User
    {
        public string UserId { get; set; }
        public string Password { get; set; }
    }

    public class Checkpoint
    {
        public string CpId { get; set; }
        public string CpName { get; set; }
    }

    public class Competition
    {
        public string CmptId { get; set; }
        public string CmptName { get; set; }
        public List<Checkpoint> Checkpoints { get; set; }
    }

    public class ServerData
    {
        public List<User> Users { get; set; }
        public List<Competition> Competitions { get; set; }
        public Dictionary<string, string> Version { get; set; }
    }

    public class EventServer
    {
        // The answer's text when an upload keeps nothing; the scanner looks for it.
        public const string NoValidRecord = "NoValidRecord";

        private readonly ServerData data;
        private readonly HttpListener listener = new HttpListener();
        private readonly JavaScriptSerializer json = new JavaScriptSerializer();

        public EventServer(string dataFile)
        {
            data = json.Deserialize<ServerData>(File.ReadAllText(dataFile));
        }

        public void Start(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                byte[] body = Encoding.UTF8.GetBytes(json.Serialize(Answer(context.Request.Url.AbsolutePath, context.Request.QueryString)));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private object Answer(string path, NameValueCollection query)
        {
            switch (path)
            {
                case "/api/user/login":
                    User user = data.Users.FirstOrDefault(u => u.UserId == query["userid"]);
                    if (user == null)
                        return new { Success = false, Message = "Unknown user" };
                    if (user.Password != query["password"])
                        return new { Success = false, Message = "Wrong password" };
                    return new { Success = true, Message = "" };
                case "/api/competition/list":
                    return data.Competitions.Select(c => new { c.CmptId, c.CmptName });
                case "/api/competition/cplist":
                    Competition cmpt = data.Competitions.FirstOrDefault(c => c.CmptId == query["cmptid"]);
                    return cmpt == null ? new List<Checkpoint>() : cmpt.Checkpoints;
                case "/api/cardwritelog/uploaddatapackages":
                    int kept = Upload(query["data"] ?? "");
                    if (kept == 0)
                        return new { Success = false, Kept = 0, Message = NoValidRecord };
                    return new { Success = true, Kept = kept, Message = "" };
                case "/api/version":
                    return data.Version;
                default:
                    return new { Success = false, Message = "Unknown request " + path };
            }
        }

        /// <summary>
        /// Counts the well-formed items, CardID@stamp@99999@ScanID, whose ScanID is a known
        /// competition.
        /// </summary>
        private int Upload(string packages)
        {
            long stamp;
            return packages.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(item => item.Split('@'))
                .Count(f => f.Length == 4 && f[0] != "" && long.TryParse(f[1], out stamp)
                    && data.Competitions.Any(c => c.CmptId == f[3]));
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            EventServer server = new EventServer(AppDomain.CurrentDomain.BaseDirectory + "data.json");
            server.Start(port);
            Console.WriteLine("Stand-in event server on http://127.0.0.1:" + port + "/ ; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
