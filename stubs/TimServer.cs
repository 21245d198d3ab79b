// Stand-in for the native IM SDK and its cloud service: the service's state, kept in memory
// (users and profiles, conversations with unread counts and last messages, message history,
// groups with owner, members, roles and name cards), and its admin side, which lets tests and the
// backend stand-in act as other users. The one signed-in device is this process (CurrentUser).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class TimServer
    {
        /// <summary>Sender id of the messages the service itself sends (tips and reports).</summary>
        public const string AdminId = "administrator";

        /// <summary>Guards all state, here and in TimNative.</summary>
        internal static readonly object Gate = new object();

        /// <summary>Texts and group names holding one of these words are refused (80001).</summary>
        public static List<string> SensitiveWords { get; } = new List<string> { "敏感词", "违禁" };

        /// <summary>Seconds added to the service clock, so tests can date messages back.</summary>
        public static long TimeOffset { get; set; }

        internal static string session;
        public static string CurrentUser { get { lock (Gate) return session; } }

        static readonly Dictionary<string, JObject> users = new Dictionary<string, JObject>();
        static readonly Dictionary<string, Group> groups = new Dictionary<string, Group>();
        static readonly Dictionary<string, List<Conv>> convs = new Dictionary<string, List<Conv>>();
        static readonly Dictionary<string, List<Rec>> history = new Dictionary<string, List<Rec>>();
        static long seq, groupSeq;

        /// <summary>A stored message. To is the C2C receiver, the group id, or the system conversation's owner.</summary>
        internal class Rec { public JObject Msg; public string To; public long Seq; }
        internal class Conv { public string Id; public int Type; public long Unread; public Rec Last; }
        internal class Member { public string Id; public int Role; public string Card = ""; }
        internal class Group
        {
            public string Id, Name, Face, Owner;
            public int Type;
            public List<Member> Members = new List<Member>();
            public Member Find(string id) => Members.Find(m => m.Id == id);
            public List<string> Ids() => Members.Select(m => m.Id).ToList();
        }

        /// <summary>What a call answers: code 0 and a JSON result, or an error code and message.</summary>
        internal struct Result
        {
            public int Code; public string Desc; public JToken Data;
            public string Json => Data == null ? "" : Data.ToString(Formatting.None);
        }
        internal static Result Ok(JToken data = null) => new Result { Code = 0, Desc = "", Data = data };
        internal static Result Err(int code, string desc) => new Result { Code = code, Desc = desc };

        /// <summary>Reads JSON without turning date-like strings into dates.</summary>
        internal static JToken Parse(string json) =>
            JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });

        // ---------------- admin side ----------------

        public static void AddUser(string id, string nick, string face_url = "")
        {
            lock (Gate) users[id] = new JObject
            {
                ["user_profile_identifier"] = id,
                ["user_profile_nick_name"] = nick ?? "",
                ["user_profile_face_url"] = face_url ?? ""
            };
        }

        /// <summary>Sends a text as any user (C2C: conv_id is the receiver; group: the group id). Returns the message id, or null if refused.</summary>
        public static string SendText(string from, string conv_id, int conv_type, string text) =>
            SendAs(from, conv_id, conv_type, new JObject { ["elem_type"] = 0, ["text_elem_content"] = text });

        /// <summary>Sends several texts in one burst: the receiver gets them in one callback, as the SDK hands on a burst.</summary>
        public static void SendTexts(string from, string conv_id, int conv_type, params string[] texts)
        {
            lock (Gate)
            {
                TimNative.held = new List<JObject>();
                foreach (var text in texts) SendText(from, conv_id, conv_type, text);
                var burst = TimNative.held;
                TimNative.held = null;
                if (burst.Count > 0) TimNative.Push(burst.ToArray());
            }
        }

        public static string SendCustom(string from, string conv_id, int conv_type, string custom_data) =>
            SendAs(from, conv_id, conv_type, new JObject { ["elem_type"] = 3, ["custom_elem_data"] = custom_data });

        static string SendAs(string from, string convId, int type, JObject elem)
        {
            lock (Gate)
            {
                var r = Send(from, convId, type, new JObject { ["message_elem_array"] = new JArray(elem) });
                return r.Code == 0 ? (string)r.Data["message_msg_id"] : null;
            }
        }

        /// <summary>Creates a group owned by owner with the given members; returns its id (null if refused).</summary>
        public static string CreateGroup(string owner, string name, int type, params string[] members)
        {
            lock (Gate)
            {
                var r = DoCreateGroup(owner, name, type, "", members);
                return r.Code == 0 ? (string)r.Data["create_group_result_groupid"] : null;
            }
        }

        public static void AddMembers(string group_id, string op_user, params string[] ids) { lock (Gate) Invite(group_id, op_user, ids, true); }
        public static void KickMember(string group_id, string op_user, string id) { lock (Gate) Kick(group_id, op_user, new[] { id }, true); }
        public static void RenameGroup(string group_id, string op_user, string name) { lock (Gate) ModifyGroup(group_id, op_user, 1, name, null, true); }
        public static void QuitGroup(string group_id, string id) { lock (Gate) Quit(group_id, id); }
        public static void SetNameCard(string group_id, string id, string card) { lock (Gate) ModifyMember(group_id, id, id, 8, card); }

        /// <summary>Deletes the group; every member gets a group report (5) in their system conversation.</summary>
        public static void DismissGroup(string group_id, string op_user)
        {
            lock (Gate)
            {
                if (!groups.TryGetValue(group_id, out var g)) return;
                groups.Remove(group_id);
                foreach (var id in g.Ids()) Report(id, group_id, 5, op_user);
            }
        }

        /// <summary>The same user signed in elsewhere: ends this session if it is theirs.</summary>
        public static void KickOffline(string user_id)
        {
            lock (Gate)
            {
                if (session == null || session != user_id) return;
                session = null;
                TimNative.FireKickedOffline();
            }
        }

        public static List<string> GroupMembers(string group_id)
        {
            lock (Gate) return groups.TryGetValue(group_id, out var g) ? g.Ids() : new List<string>();
        }

        public static string GroupName(string group_id)
        {
            lock (Gate) return groups.TryGetValue(group_id, out var g) ? g.Name : null;
        }

        public static bool HasConversation(string user_id, string conv_id)
        {
            lock (Gate) return convs.TryGetValue(user_id, out var list) && list.Any(c => c.Id == conv_id);
        }

        /// <summary>Text contents of a conversation as user_a sees it, oldest first.
        /// conv_id is a user id (C2C), a group id, or "" (the system conversation).</summary>
        public static List<string> HistoryTexts(string user_a, string conv_id)
        {
            lock (Gate)
            {
                int type = conv_id == "" ? 3 : (groups.ContainsKey(conv_id) || conv_id.StartsWith("group_")) ? 2 : 1;
                return HistoryOf(Key(user_a, conv_id, type))
                    .Select(r => string.Concat(((JArray)r.Msg["message_elem_array"]).OfType<JObject>()
                        .Where(e => (int?)e["elem_type"] == 0).Select(e => (string)e["text_elem_content"])))
                    .Where(t => t.Length > 0).ToList();
            }
        }

        // ---------------- the service's core (callers hold Gate) ----------------

        internal static bool KnownUser(string id) => id != null && users.ContainsKey(id);

        internal static JObject Profile(string id) => users.TryGetValue(id ?? "", out var p) ? (JObject)p.DeepClone()
            : new JObject { ["user_profile_identifier"] = id, ["user_profile_nick_name"] = "", ["user_profile_face_url"] = "" };

        internal static bool Sensitive(string text) =>
            !string.IsNullOrEmpty(text) && SensitiveWords.Any(w => !string.IsNullOrEmpty(w) && text.Contains(w));

        static string Key(string viewer, string convId, int type) =>
            type == 1 ? "c2c:" + string.Join("|", new[] { viewer, convId }.OrderBy(x => x, StringComparer.Ordinal))
            : type == 2 ? "grp:" + convId : "sys:" + viewer;

        internal static List<Rec> HistoryOf(string key)
        {
            if (!history.TryGetValue(key, out var list)) history[key] = list = new List<Rec>();
            return list;
        }

        internal static Conv ConvOf(string user, string id, int type, bool create)
        {
            if (!convs.TryGetValue(user, out var list)) convs[user] = list = new List<Conv>();
            var c = list.Find(x => x.Id == id && x.Type == type);
            if (c == null && create) list.Add(c = new Conv { Id = id, Type = type });
            return c;
        }

        /// <summary>The user's conversation, created if missing with the history's last message.</summary>
        internal static Conv OpenConv(string user, string id, int type)
        {
            var c = ConvOf(user, id, type, false);
            if (c == null) { c = ConvOf(user, id, type, true); c.Last = HistoryOf(Key(user, id, type)).LastOrDefault(); }
            return c;
        }

        internal static void DeleteConv(string user, string id, int type)
        {
            if (convs.TryGetValue(user, out var list)) list.RemoveAll(c => c.Id == id && c.Type == type);
        }

        /// <summary>At most n messages of a conversation as viewer sees them, newest first.</summary>
        internal static JArray Messages(string viewer, string convId, int type, int n) =>
            new JArray(HistoryOf(Key(viewer, convId, type)).AsEnumerable().Reverse().Take(n).Select(r => View(r, viewer)));

        /// <summary>Removes a message from a conversation's history; conversations showing it fall back to the one before.</summary>
        internal static void DeleteMessage(string viewer, string convId, int type, string msgId)
        {
            var list = HistoryOf(Key(viewer, convId, type));
            var r = list.Find(x => (string)x.Msg["message_msg_id"] == msgId);
            if (r == null) return;
            list.Remove(r);
            foreach (var c in convs.Values.SelectMany(l => l).Where(c => c.Last == r)) c.Last = list.LastOrDefault();
        }

        /// <summary>A stored message as viewer sees it: C2C conversation id is the peer, is_from_self relative to viewer.</summary>
        internal static JObject View(Rec r, string viewer)
        {
            var m = (JObject)r.Msg.DeepClone();
            string from = (string)m["message_sender"];
            m["message_is_from_self"] = from == viewer;
            if ((int)m["message_conv_type"] == 1) m["message_conv_id"] = from == viewer ? r.To : from;
            m["message_sender_profile"] = Profile(from);
            return m;
        }

        internal static JObject ConvJson(Conv c, string viewer) => new JObject
        {
            ["conv_id"] = c.Id,
            ["conv_type"] = c.Type,
            ["conv_unread_num"] = c.Unread,
            ["conv_is_has_lastmsg"] = c.Last != null,
            ["conv_last_msg"] = c.Last == null ? JValue.CreateNull() : View(c.Last, viewer)
        };

        internal static IEnumerable<Conv> ConvList(string user) =>
            (convs.TryGetValue(user, out var list) ? list : new List<Conv>()).OrderByDescending(c => c.Last?.Seq ?? 0);

        /// <summary>
        /// Stamps and stores a message from `from` in conversation (type, to), makes it the last message of
        /// the sender's and each receiver's conversation (creating them; unread +1 if countUnread), and hands
        /// it to the session user through the receive callbacks if they are a receiver.
        /// </summary>
        static Rec Post(string from, int type, string to, JObject m, IEnumerable<string> receivers, bool countUnread)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + TimeOffset;
            m["message_msg_id"] = Guid.NewGuid().ToString("N");
            m["message_conv_id"] = type == 3 ? "" : to;
            m["message_conv_type"] = type;
            m["message_sender"] = from;
            if (!(m["message_elem_array"] is JArray)) m["message_elem_array"] = new JArray();
            if ((long?)m["message_client_time"] is null or 0) m["message_client_time"] = now;
            m["message_server_time"] = now;
            m["message_status"] = 2;
            m["message_is_from_self"] = false;
            m["message_priority"] ??= 1;
            var r = new Rec { Msg = m, To = to, Seq = ++seq };
            HistoryOf(type == 3 ? "sys:" + to : Key(from, to, type)).Add(r);
            if (KnownUser(from) && type != 3) ConvOf(from, to, type, true).Last = r;
            foreach (var u in receivers.Where(KnownUser).Distinct())
            {
                if (u == from) continue;
                var c = ConvOf(u, type == 1 ? from : type == 2 ? to : "", type, true);
                c.Last = r;
                if (countUnread) c.Unread++;
                if (u == session) TimNative.Push(View(r, u));
            }
            return r;
        }

        /// <summary>Sends a user's message (C2C or group) after the service's checks; answers the stored message as the sender sees it.</summary>
        internal static Result Send(string from, string convId, int type, JObject m)
        {
            if (m["message_elem_array"] is JArray elems && elems.OfType<JObject>()
                    .Any(e => (int?)e["elem_type"] == 0 && Sensitive((string)e["text_elem_content"])))
                return Err(80001, "sensitive word");
            List<string> receivers;
            if (type == 1)
            {
                if (!KnownUser(convId)) return Err(6011, "unknown receiver");
                receivers = new List<string> { convId };
            }
            else if (type == 2)
            {
                if (!groups.TryGetValue(convId ?? "", out var g)) return Err(10010, "unknown group");
                if (g.Find(from) == null) return Err(10007, "not a group member");
                receivers = g.Ids();
            }
            else return Err(6017, "invalid conversation type");
            return Ok(View(Post(from, type, convId, m, receivers, true), from));
        }

        /// <summary>A group tip (elem type 5) from the service, stored in the group's history and pushed to receivers.</summary>
        static void Tip(Group g, int tipType, string op, IEnumerable<string> changed, JArray changes, IEnumerable<string> receivers)
        {
            var e = new JObject
            {
                ["elem_type"] = 5,
                ["group_tips_elem_tip_type"] = tipType,
                ["group_tips_elem_group_id"] = g.Id,
                ["group_tips_elem_group_name"] = g.Name,
                ["group_tips_elem_op_user_info"] = Profile(op),
                ["group_tips_elem_changed_user_info_array"] = new JArray(changed.Select(Profile)),
                ["group_tips_elem_group_change_info_array"] = changes ?? new JArray()
            };
            Post(AdminId, 2, g.Id, new JObject { ["message_elem_array"] = new JArray(e) }, receivers, false);
        }

        /// <summary>A group report (elem type 8: 4 kicked, 5 dissolved) to a user's system conversation.</summary>
        static void Report(string user, string groupId, int reportType, string op)
        {
            var e = new JObject
            {
                ["elem_type"] = 8,
                ["group_report_elem_report_type"] = reportType,
                ["group_report_elem_group_id"] = groupId,
                ["group_report_elem_op_user"] = op ?? ""
            };
            Post(AdminId, 3, user, new JObject { ["message_elem_array"] = new JArray(e) }, new[] { user }, true);
        }

        internal static JObject GroupJson(Group g) => new JObject
        {
            ["group_detial_info_group_id"] = g.Id,
            ["group_detial_info_group_name"] = g.Name,
            ["group_detial_info_face_url"] = g.Face,
            ["group_detial_info_group_type"] = g.Type,
            ["group_detial_info_owener_identifier"] = g.Owner,
            ["group_detial_info_member_num"] = g.Members.Count
        };

        internal static JObject MemberJson(Member m) => new JObject
        {
            ["group_member_info_identifier"] = m.Id,
            ["group_member_info_name_card"] = m.Card,
            ["group_member_info_member_role"] = m.Role,
            ["group_member_info_nick_name"] = Profile(m.Id)["user_profile_nick_name"]
        };

        internal static Group FindGroup(string id) => groups.TryGetValue(id ?? "", out var g) ? g : null;
        internal static IEnumerable<Group> GroupsOf(string user) => groups.Values.Where(g => g.Find(user) != null);

        internal static Result DoCreateGroup(string owner, string name, int type, string face, IEnumerable<string> members)
        {
            if (!KnownUser(owner)) return Err(6011, "unknown owner");
            if (Sensitive(name)) return Err(80001, "sensitive word");
            var g = new Group { Id = "group_" + (++groupSeq), Name = name ?? "", Face = face ?? "", Type = type, Owner = owner };
            g.Members.Add(new Member { Id = owner, Role = 400 });
            foreach (var id in members.Where(KnownUser).Distinct())
                if (g.Find(id) == null) g.Members.Add(new Member { Id = id, Role = 200 });
            groups[g.Id] = g;
            foreach (var id in g.Ids()) ConvOf(id, g.Id, 2, true);
            return Ok(new JObject { ["create_group_result_groupid"] = g.Id });
        }

        internal static Result Join(string groupId, string id)
        {
            var g = FindGroup(groupId);
            if (g == null) return Err(10010, "unknown group");
            if (g.Find(id) == null) g.Members.Add(new Member { Id = id, Role = 200 });
            ConvOf(id, g.Id, 2, true);
            return Ok();
        }

        internal static Result Invite(string groupId, string op, IEnumerable<string> ids, bool admin = false)
        {
            var g = FindGroup(groupId);
            if (g == null) return Err(10010, "unknown group");
            if (g.Find(op) == null && !admin) return Err(10007, "not a group member");
            var results = new JArray();
            var added = new List<string>();
            foreach (var id in ids)
            {
                int res = !KnownUser(id) ? 0 : g.Find(id) != null ? 2 : 1;
                if (res == 1)
                {
                    g.Members.Add(new Member { Id = id, Role = 200 });
                    ConvOf(id, g.Id, 2, true);
                    added.Add(id);
                }
                results.Add(new JObject { ["group_invite_member_result_identifier"] = id, ["group_invite_member_result_result"] = res });
            }
            if (added.Count > 0) Tip(g, 1, op, added, null, g.Ids());
            return Ok(results);
        }

        internal static Result Quit(string groupId, string id)
        {
            var g = FindGroup(groupId);
            if (g == null) return Err(10010, "unknown group");
            var m = g.Find(id);
            if (m == null) return Err(10007, "not a group member");
            // The owner of a work group (type 1) may leave it, and it then has no owner.
            if (id == g.Owner && g.Type != 1) return Err(10009, "the owner can't quit the group");
            if (id == g.Owner) g.Owner = null;
            g.Members.Remove(m);
            Tip(g, 2, id, new[] { id }, null, g.Ids());
            return Ok();
        }

        internal static Result Kick(string groupId, string op, IEnumerable<string> ids, bool admin = false)
        {
            var g = FindGroup(groupId);
            if (g == null) return Err(10010, "unknown group");
            if (op != g.Owner && !admin) return Err(10007, "only the owner may remove members");
            var results = new JArray();
            var kicked = new List<string>();
            foreach (var id in ids)
            {
                var m = g.Find(id);
                bool ok = m != null && id != g.Owner;
                if (ok) { g.Members.Remove(m); kicked.Add(id); }
                results.Add(new JObject { ["group_delete_member_result_identifier"] = id, ["group_delete_member_result_result"] = ok ? 1 : 0 });
            }
            if (kicked.Count > 0)
            {
                Tip(g, 3, op, kicked, null, g.Ids().Append(op));
                foreach (var id in kicked) Report(id, g.Id, 4, op);
            }
            return Ok(results);
        }

        /// <summary>Changes a group's name (flag 1) and/or face url (flag 8) and pushes an info-change tip.</summary>
        internal static Result ModifyGroup(string groupId, string op, int flag, string name, string face, bool admin = false)
        {
            var g = FindGroup(groupId);
            if (g == null) return Err(10010, "unknown group");
            if (g.Find(op) == null && !admin) return Err(10007, "not a group member");
            if ((flag & 1) != 0 && Sensitive(name)) return Err(80001, "sensitive word");
            var changes = new JArray();
            if ((flag & 1) != 0)
            {
                g.Name = name ?? "";
                changes.Add(new JObject { ["group_tips_group_change_info_flag"] = 1, ["group_tips_group_change_info_value"] = g.Name });
            }
            if ((flag & 8) != 0)
            {
                g.Face = face ?? "";
                changes.Add(new JObject { ["group_tips_group_change_info_flag"] = 4, ["group_tips_group_change_info_value"] = g.Face });
            }
            if (changes.Count > 0) Tip(g, 6, op, new string[0], changes, g.Ids());
            return Ok();
        }

        /// <summary>Sets a member's name card (flag 8); the member themself or the owner may.</summary>
        internal static Result ModifyMember(string groupId, string op, string id, int flag, string card)
        {
            var g = FindGroup(groupId);
            if (g == null) return Err(10010, "unknown group");
            var m = g.Find(id);
            if (m == null || (op != id && op != g.Owner)) return Err(10007, "not allowed");
            if ((flag & 8) != 0) m.Card = card ?? "";
            return Ok();
        }
    }
}
