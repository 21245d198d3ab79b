// Stands in for the app's web backend (organisation directory, pinned chats, commonly used
// contacts, live-group administration) and its object storage: an HTTP server on a loopback port
// serving the calls of DalviTra.HttpParam from backend-seed.json, with pins, contacts and uploads
// kept in memory. Group administration goes to the IM stand-in's server side (TimServer).
// Every API call is a POST of a JSON object carrying the caller's user_id; the answer is
// {"code":0,"msg":"","data":...}. Any other path takes PUT (upload) and GET (download).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class BackendServer
    {
        private static readonly object sync = new object();
        private static HttpListener listener;
        private static BackendSeed seedData;
        private static readonly Dictionary<int, List<(string chat_id, int type)>> pins = new Dictionary<int, List<(string, int)>>();
        private static readonly Dictionary<int, List<int>> commonContacts = new Dictionary<int, List<int>>();
        private static readonly Dictionary<string, byte[]> uploads = new Dictionary<string, byte[]>();
        private static readonly List<string> calls = new List<string>();

        /// <summary>The seed: organisation, departments and people.</summary>
        public static BackendSeed SeedData
        {
            get { lock (sync) { return seedData ?? (seedData = BackendSeed.Load()); } }
        }

        /// <summary>The seed's people.</summary>
        public static List<BackendPerson> Seed => SeedData.people;

        /// <summary>"http://127.0.0.1:{port}/" while running, else null.</summary>
        public static string BaseUrl { get; private set; }

        /// <summary>Starts serving on http://127.0.0.1:{port}/ and registers the seed people with
        /// the IM stand-in. Does nothing when already serving on that port.</summary>
        public static void Start(int port)
        {
            lock (sync)
            {
                var url = "http://127.0.0.1:" + port + "/";
                if (listener != null && BaseUrl == url)
                {
                    return;
                }
                StopLocked();
                RegisterPeople();
                listener = new HttpListener();
                listener.Prefixes.Add(url);
                listener.Start();
                BaseUrl = url;
                var l = listener;
                Task.Run(() => Loop(l));
            }
        }

        /// <summary>Forgets pins, commonly used contacts, uploads and the call log.</summary>
        public static void Reset()
        {
            lock (sync)
            {
                pins.Clear();
                commonContacts.Clear();
                uploads.Clear();
                calls.Clear();
            }
        }

        private static void RegisterPeople()
        {
            foreach (var p in SeedData.people)
            {
                TimServer.AddUser(p.tim_uid, p.real_name, p.avatar_url);
            }
        }

        /// <summary>The user's pins, as the pin list answers them.</summary>
        public static List<(string chat_id, int type)> GetPins(int user_id)
        {
            lock (sync) { return pins.TryGetValue(user_id, out var l) ? l.ToList() : new List<(string, int)>(); }
        }

        /// <summary>Pins (type 1 group, 2 C2C) or unpins a chat for the user, as an admin.</summary>
        public static void SetPin(int user_id, string chat_id, int type, bool pinned)
        {
            lock (sync) { UpdatePin(user_id, chat_id, type, pinned); }
        }

        /// <summary>The user's commonly used contacts (uids), latest first.</summary>
        public static List<int> GetCommonContacts(int user_id)
        {
            lock (sync) { return commonContacts.TryGetValue(user_id, out var l) ? l.ToList() : new List<int>(); }
        }

        /// <summary>Paths of the API calls received since the last Reset, in order.</summary>
        public static List<string> Calls
        {
            get { lock (sync) { return calls.ToList(); } }
        }

        private static void StopLocked()
        {
            if (listener != null)
            {
                try { listener.Close(); } catch (ObjectDisposedException) { }
                listener = null;
                BaseUrl = null;
            }
        }

        private static async Task Loop(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await l.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        private static void Handle(HttpListenerContext ctx)
        {
            try
            {
                var path = ctx.Request.Url.AbsolutePath;
                var method = ctx.Request.HttpMethod;
                if (method == "POST")
                {
                    string body;
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    JObject args;
                    try { args = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body); }
                    catch (JsonException) { args = null; }
                    var answer = args == null ? Fail("请求格式错误") : Api(path.Trim('/'), args);
                    if (answer == null)
                    {
                        Write(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                        return;
                    }
                    Write(ctx, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(answer.ToString(Formatting.None)));
                }
                else if (method == "PUT")
                {
                    using (var ms = new MemoryStream())
                    {
                        ctx.Request.InputStream.CopyTo(ms);
                        lock (sync) { uploads[path] = ms.ToArray(); }
                    }
                    Write(ctx, 200, "text/plain", new byte[0]);
                }
                else if (method == "GET")
                {
                    byte[] bytes;
                    lock (sync) { uploads.TryGetValue(path, out bytes); }
                    if (bytes == null)
                        Write(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                    else
                        Write(ctx, 200, "application/octet-stream", bytes);
                }
                else
                {
                    Write(ctx, 405, "text/plain", new byte[0]);
                }
            }
            catch (Exception ex)
            {
                try { Write(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message)); } catch (Exception) { }
            }
        }

        private static void Write(HttpListenerContext ctx, int status, string type, byte[] bytes)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private static JObject Ok(object data = null)
        {
            return new JObject { ["code"] = 0, ["msg"] = "", ["data"] = data == null ? JValue.CreateNull() : JToken.FromObject(data) };
        }

        private static JObject Fail(string msg, int code = 1)
        {
            return new JObject { ["code"] = code, ["msg"] = msg, ["data"] = JValue.CreateNull() };
        }

        /// <summary>Answers one API call; null for an unknown path.</summary>
        private static JObject Api(string path, JObject args)
        {
            var user_id = (int?)args["user_id"] ?? 0;
            var seed = SeedData;
            var caller = seed.people.FirstOrDefault(p => p.uid == user_id);
            lock (sync) { calls.Add(path); }
            switch (path)
            {
                case "im/top/list":
                    {
                        var type = (int?)args["type"] ?? 0;
                        var list = GetPins(user_id).Where(p => type == 0 || p.type == type)
                            .Select(p => new { p.chat_id, p.type });
                        return Ok(list);
                    }
                case "im/top/update":
                    {
                        var chat_id = (string)args["chat_id"];
                        var type = (int?)args["type"] ?? 0;
                        var status = (int?)args["status"] ?? -1;
                        if (string.IsNullOrEmpty(chat_id) || (type != 1 && type != 2) || (status != 0 && status != 1))
                            return Fail("参数错误");
                        lock (sync) { UpdatePin(user_id, chat_id, type, status == 1); }
                        return Ok();
                    }
                case "im/group/dismiss":
                    {
                        if (caller == null) return Fail("未登录", 401);
                        var group_id = (string)args["group_id"];
                        if (string.IsNullOrEmpty(group_id)) return Fail("参数错误");
                        if (TimServer.GroupName(group_id) == null) return Fail("群不存在");
                        TimServer.DismissGroup(group_id, caller.tim_uid);
                        return Ok();
                    }
                case "im/group/live/member/add":
                    {
                        if (caller == null) return Fail("未登录", 401);
                        var group_id = (string)args["group_id"];
                        var ids = args["tim_ids"]?.ToObject<List<string>>() ?? new List<string>();
                        if (string.IsNullOrEmpty(group_id)) return Fail("参数错误");
                        if (TimServer.GroupName(group_id) == null) return Fail("群不存在");
                        TimServer.AddMembers(group_id, caller.tim_uid, ids.ToArray());
                        return Ok();
                    }
                case "organization/staff/list":
                    {
                        var department_id = (int?)args["department_id"] ?? 0;
                        var list = seed.people
                            .Where(p => department_id == 0 || p.staff.Any(s => s.department_id == department_id))
                            .Select(p => StaffInfo(seed, p, p.staff));
                        return Ok(list);
                    }
                case "organization/user/info":
                    {
                        var phone = (string)args["phone"];
                        var tim_id = (string)args["tim_id"];
                        var p = seed.people.FirstOrDefault(e => !string.IsNullOrEmpty(phone) && e.phone == phone)
                             ?? seed.people.FirstOrDefault(e => !string.IsNullOrEmpty(tim_id) && e.tim_uid == tim_id);
                        if (p == null) return Fail("用户不存在", 404);
                        return Ok(new
                        {
                            p.uid,
                            p.tim_uid,
                            p.real_name,
                            p.phone,
                            p.avatar_url,
                            p.job_title,
                            staff_info_list = p.staff.Select(s => StaffInfo(seed, p, new[] { s })),
                        });
                    }
                case "contacts/common/add":
                    {
                        if (!int.TryParse((string)args["uid"], out var uid) || seed.people.All(e => e.uid != uid))
                            return Fail("用户不存在", 404);
                        lock (sync)
                        {
                            if (!commonContacts.TryGetValue(user_id, out var l))
                                commonContacts[user_id] = l = new List<int>();
                            l.Remove(uid);
                            l.Insert(0, uid);
                        }
                        return Ok();
                    }
            }
            return null;
        }

        /// <summary>A StaffInfoModel-shaped entry for the person holding the given posts.</summary>
        private static object StaffInfo(BackendSeed seed, BackendPerson p, IEnumerable<BackendStaff> posts)
        {
            return new
            {
                p.uid,
                p.tim_uid,
                p.real_name,
                p.avatar_url,
                job_title = posts.FirstOrDefault()?.job_title ?? "",
                p.phone,
                department_list = posts.Select(s => seed.Department(s.department_id)).Where(d => d != null)
                    .Select(d => new { d.name, d.full_name }),
            };
        }

        private static void UpdatePin(int user_id, string chat_id, int type, bool pinned)
        {
            if (!pins.TryGetValue(user_id, out var l))
                pins[user_id] = l = new List<(string, int)>();
            l.RemoveAll(e => e.chat_id == chat_id);
            if (pinned)
                l.Add((chat_id, type));
        }
    }
}
