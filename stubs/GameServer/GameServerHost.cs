// Stand-in for the game's server: a small HTTP service on loopback that keeps logins, consecutive login days and scores, and tells the time.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

public sealed class GameServerHost : IDisposable
{
    class LoginInfo
    {
        public DateTime Day;
        public int Count;
    }

    class ScoreInfo
    {
        public string Name;
        public int Chapter;
        public int Score;
    }

    readonly object _lock = new object();
    readonly Dictionary<string, LoginInfo> _logins = new Dictionary<string, LoginInfo>();
    readonly Dictionary<(string, string), ScoreInfo> _scores = new Dictionary<(string, string), ScoreInfo>();
    HttpListener _listener;

    public Func<DateTime> Clock = () => DateTime.UtcNow;

    public string Url { get; private set; }

    public void Start(string prefix = "http://127.0.0.1:0/")
    {
        var uri = new Uri(prefix);
        for (int attempt = 0; ; attempt++)
        {
            var port = uri.Port != 0 ? uri.Port : FreePort();
            var url = string.Format("{0}://{1}:{2}/", uri.Scheme, uri.Host, port);
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            try
            {
                listener.Start();
            }
            catch (HttpListenerException)
            {
                listener.Close();
                if (uri.Port != 0 || attempt >= 10) throw;
                continue;
            }
            _listener = listener;
            Url = url;
            Task.Run(Loop);
            return;
        }
    }

    public void Dispose()
    {
        if (_listener == null) return;
        _listener.Close();
        _listener = null;
    }

    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint) probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    async Task Loop()
    {
        var listener = _listener;
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            _ = Task.Run(() => Handle(context));
        }
    }

    void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        object answer;
        try
        {
            var path = request.Url.AbsolutePath.Trim('/');
            var args = request.HttpMethod == "POST" ? ReadForm(request) : request.QueryString;
            lock (_lock)
            {
                answer = Answer(request.HttpMethod + " " + path, args);
            }
        }
        catch (Exception e)
        {
            answer = new Dictionary<string, object> { { "error", e.Message } };
        }
        var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    object Answer(string route, NameValueCollection args)
    {
        switch (route)
        {
            case "GET time":
                return Result(Clock().ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture));
            case "GET login":
                return Result(new Dictionary<string, object> { { "count", Login(Required(args, "socialId")) } });
            case "GET scores":
            {
                var level = Required(args, "level");
                var ids = (args["ids"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Distinct();
                var list = new List<object>();
                foreach (var id in ids)
                {
                    ScoreInfo info;
                    if (_scores.TryGetValue((id, level), out info))
                    {
                        list.Add(new Dictionary<string, object>
                        {
                            { "socialId", id }, { "name", info.Name }, { "chapter", info.Chapter }, { "level", level }, { "score", info.Score }
                        });
                    }
                }
                return Result(list);
            }
            case "POST score":
            {
                var chapter = Number(args, "chapter");
                Report(Required(args, "socialId"), args["name"], chapter, chapter + "-" + Number(args, "level"), Number(args, "score"));
                return Result(true);
            }
            case "POST scores":
            {
                var socialId = Required(args, "socialId");
                using (var doc = JsonDocument.Parse(Required(args, "scores")))
                {
                    foreach (var item in doc.RootElement.EnumerateArray())
                    {
                        var chapter = (int) item.GetProperty("chapter").GetDouble();
                        var level = chapter + "-" + (int) item.GetProperty("level").GetDouble();
                        Report(socialId, null, chapter, level, (int) item.GetProperty("score").GetDouble());
                    }
                }
                return Result(true);
            }
        }
        return new Dictionary<string, object> { { "error", "unknown route " + route } };
    }

    int Login(string socialId)
    {
        var today = Clock().Date;
        LoginInfo info;
        if (!_logins.TryGetValue(socialId, out info))
        {
            _logins[socialId] = info = new LoginInfo { Day = today, Count = 1 };
        }
        else if (today == info.Day.AddDays(1))
        {
            info.Count++;
        }
        else if (today != info.Day)
        {
            info.Count = 1;
        }
        info.Day = today;
        return info.Count;
    }

    // Keeps the best score per player and level; the name stays when a report brings none.
    void Report(string socialId, string name, int chapter, string level, int score)
    {
        ScoreInfo info;
        if (!_scores.TryGetValue((socialId, level), out info))
        {
            _scores[(socialId, level)] = info = new ScoreInfo { Score = score };
        }
        info.Score = Math.Max(info.Score, score);
        info.Chapter = chapter;
        info.Name = name ?? info.Name;
    }

    static Dictionary<string, object> Result(object value)
    {
        return new Dictionary<string, object> { { "result", value } };
    }

    static string Required(NameValueCollection args, string key)
    {
        var value = args[key];
        if (string.IsNullOrEmpty(value)) throw new ArgumentException("missing " + key);
        return value;
    }

    static int Number(NameValueCollection args, string key)
    {
        return int.Parse(Required(args, key), CultureInfo.InvariantCulture);
    }

    // Form fields of a POST, url-encoded or multipart.
    static NameValueCollection ReadForm(HttpListenerRequest request)
    {
        string body;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }
        var form = new NameValueCollection();
        var type = request.ContentType ?? "";
        if (type.StartsWith("multipart/form-data"))
        {
            var boundary = "--" + type.Substring(type.IndexOf("boundary=") + 9).Trim('"');
            foreach (var part in body.Split(boundary))
            {
                var split = part.IndexOf("\r\n\r\n");
                // The field name comes quoted or bare: name="x" or name=x.
                var nameAt = part.IndexOf(" name=");
                if (split < 0 || nameAt < 0 || nameAt > split) continue;
                var name = part.Substring(nameAt + 6).Split(';', '\r')[0].Trim('"');
                var value = part.Substring(split + 4);
                form[name] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
            }
            return form;
        }
        foreach (var pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var eq = pair.IndexOf('=');
            form[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
        return form;
    }
}
