// Stands in for the MES / ERP / asset web services the program calls over HTTP(S):
// ERP gateway  api/Check/Login,
// calibration platform  calibration/api/Calibration/v3/task_betch, v4/sample, sample_kb, complete_conclusion_betch, v3/zdata,
// asset ERP  AssetsErp/GetAssetsDetail (the record of the multimeter the bench simulates).
// Served with HttpListener on 127.0.0.1:<web.port>; the program's WebRoot setting points the code's URLs here.
// Every body received is written to bench.log and to a file under web/ beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bench
{
    public class WebApi
    {
        readonly HttpListener _listener = new HttpListener();
        readonly object _lock = new object();
        readonly string _account, _password, _encryKey, _dir;
        readonly JObject _asset;
        readonly HashSet<string> _tokens = new HashSet<string>();
        // 任务ID -> 子任务ID(通道1..N)
        readonly Dictionary<long, List<long>> _tasks = new Dictionary<long, List<long>>();
        long _nextTaskId = 10001;
        int _seq;

        public int Port { get; }
        /// <summary>What was received, in order: path and body.</summary>
        public readonly List<KeyValuePair<string, string>> Received = new List<KeyValuePair<string, string>>();

        public WebApi(BenchSettings settings)
        {
            var web = settings["web"];
            Port = (int)web["port"];
            _account = (string)web["account"];
            _password = (string)web["password"];
            _encryKey = (string)web["encryKey"];
            _asset = new JObject
            {
                ["AssetsNo"] = web["assetsNo"],
                ["AssetsName"] = web["assetsName"],
                ["Model"] = web["model"],
                ["SerialNumber"] = settings["meterSerial"]
            };
            _dir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(BenchLog.LogPath)), "web");
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        }

        public static WebApi Start(BenchSettings settings)
        {
            if (settings["web"] == null) return null;
            var api = new WebApi(settings);
            api.Run();
            return api;
        }

        public void Run()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = _listener.GetContext(); }
                    catch { break; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
                }
            }) { IsBackground = true }.Start();
            BenchLog.Write("web", $"web API on http://127.0.0.1:{Port}/");
        }

        /// <summary>Stops answering (the server is down); Run starts it again with the same state.</summary>
        public void Stop()
        {
            _listener.Stop();
        }

        void Serve(HttpListenerContext ctx)
        {
            int status = 200;
            string reply;
            try
            {
                string path = ctx.Request.Url.AbsolutePath;
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                Keep(ctx.Request.HttpMethod, path + ctx.Request.Url.Query, body);
                string name = path.Substring(path.LastIndexOf('/') + 1);
                if (name == "Login")
                    reply = Login(JObject.Parse(body));
                else if (name == "GetAssetsDetail")
                    reply = Asset(ctx.Request.QueryString["value"], ctx.Request.Headers["EncryToken"]);
                else if (!TokenOk(ctx.Request.Headers["X-Token"]))
                {
                    status = 401;
                    reply = "{\"success\":false,\"message\":\"token invalid\"}";
                }
                else if (name == "task_betch")
                    reply = TaskBatch(JArray.Parse(body));
                else if (name == "sample" || name == "sample_kb")
                    reply = Sample(JObject.Parse(body));
                else if (name == "complete_conclusion_betch")
                    reply = Complete(JArray.Parse(body));
                else if (name == "zdata")
                    reply = ZData(JObject.Parse(body));
                else
                {
                    status = 404;
                    reply = "{\"success\":false,\"message\":\"no such api\"}";
                }
            }
            catch (Exception ex)
            {
                status = 400;
                reply = new JObject { ["success"] = false, ["message"] = ex.Message }.ToString(Formatting.None);
            }
            BenchLog.Write("web", $"reply {status} {reply}");
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        void Keep(string method, string path, string body)
        {
            lock (_lock)
            {
                Received.Add(new KeyValuePair<string, string>(path, body));
                int n = ++_seq;
                BenchLog.Write("web", $"{method} {path} {body}");
                Directory.CreateDirectory(_dir);
                string file = $"{DateTime.Now:yyyyMMdd_HHmmss}_{n:D4}_{path.Split('?')[0].Trim('/').Replace('/', '_')}.json";
                File.WriteAllText(Path.Combine(_dir, file), path + Environment.NewLine + body);
            }
        }

        bool TokenOk(string token)
        {
            lock (_lock) return !string.IsNullOrEmpty(token) && _tokens.Contains(token);
        }

        string Login(JObject req)
        {
            if ((string)req["account"] != _account || (string)req["password"] != _password)
                return new JObject { ["code"] = "401", ["message"] = "account or password wrong", ["token"] = "" }.ToString(Formatting.None);
            string token = Guid.NewGuid().ToString("N");
            lock (_lock) _tokens.Add(token);
            return new JObject { ["code"] = "200", ["message"] = "ok", ["token"] = token }.ToString(Formatting.None);
        }

        // 每个箱子一个主任务, 每个通道(works)一个子任务
        string TaskBatch(JArray boxes)
        {
            var data = new JArray();
            lock (_lock)
            {
                foreach (JObject box in boxes)
                {
                    if (string.IsNullOrWhiteSpace((string)box["production_code"]))
                        return new JObject { ["success"] = false, ["message"] = "production_code empty" }.ToString(Formatting.None);
                    long taskId = _nextTaskId++;
                    var subs = ((JArray)box["works"]).Select(w => taskId * 1000 + (int)w["chl_id"]).ToList();
                    _tasks[taskId] = subs;
                    data.Add(new JObject
                    {
                        ["task_id"] = taskId,
                        ["sub_tasks"] = new JArray(subs.Select(s => new JObject { ["sub_task_id"] = s }))
                    });
                }
            }
            return new JObject { ["success"] = true, ["message"] = "ok", ["data"] = data }.ToString(Formatting.None);
        }

        // 实时数据与KB值: 任务与子任务须是本平台发出的
        string Sample(JObject req)
        {
            long taskId = (long)req["task_id"];
            lock (_lock)
            {
                if (!_tasks.ContainsKey(taskId))
                    return Res(false, $"task_id {taskId} unknown");
                foreach (var d in (JArray)req["data"])
                {
                    long sub = (long)d["task_sub_id"];
                    if (!_tasks[taskId].Contains(sub))
                        return Res(false, $"task_sub_id {sub} not in task {taskId}");
                }
            }
            return Res(true, $"{((JArray)req["data"]).Count} rows saved");
        }

        string Complete(JArray req)
        {
            lock (_lock)
            {
                foreach (var t in req)
                {
                    long taskId = (long)t["task_id"];
                    if (!_tasks.ContainsKey(taskId))
                        return Res(false, $"task_id {taskId} unknown");
                }
            }
            return Res(true, "finished");
        }

        string ZData(JObject req)
        {
            if (string.IsNullOrWhiteSpace((string)req["lowGuid"]))
                return Res(false, "lowGuid empty");
            return Res(true, "saved");
        }

        string Asset(string serial, string encryToken)
        {
            if (encryToken != Token(_encryKey))
                return new JObject { ["Success"] = false, ["ErrorCode"] = 401, ["ErrorMessage"] = "EncryToken invalid" }.ToString(Formatting.None);
            if (serial != (string)_asset["SerialNumber"])
                return new JObject { ["Success"] = false, ["ErrorCode"] = 404, ["ErrorMessage"] = $"no asset with serial {serial}" }.ToString(Formatting.None);
            return new JObject { ["Success"] = true, ["ErrorCode"] = 0, ["ErrorMessage"] = "", ["Data"] = _asset }.ToString(Formatting.None);
        }

        /// <summary>资产接口令牌: MD5(当天日期yyyyMMdd + 密钥), 十六进制大写</summary>
        public static string Token(string key)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyyMMdd") + key))).Replace("-", "");
        }

        static string Res(bool ok, string msg)
        {
            return new JObject { ["success"] = ok, ["message"] = msg }.ToString(Formatting.None);
        }
    }
}
