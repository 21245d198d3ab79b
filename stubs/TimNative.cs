// Stand-in for the native IM SDK and its cloud service: the SDK's entry points as the app calls
// them. Parameters and results are JSON strings; each call returns 0 (taken) and answers later
// through its callback on a thread-pool thread, like the native SDK. The service's state and its
// rules live in TimServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public delegate void TimCommCallback(int code, string desc, string json_params, object user_data);

    public static class TimNative
    {
        static readonly List<KeyValuePair<Action<string, object>, object>> recv = new List<KeyValuePair<Action<string, object>, object>>();
        static Action<object> kicked;
        static object kickedData;

        static readonly object queueLock = new object();
        static Task queue = Task.CompletedTask;

        /// <summary>Runs a callback later on a thread-pool thread; callbacks run one at a time, in the order queued.</summary>
        static void Later(Action a)
        {
            lock (queueLock) queue = queue.ContinueWith(_ =>
            {
                try { a(); }
                catch (Exception e) { Console.Error.WriteLine("IM stand-in: a callback threw: " + e); }
            }, TaskScheduler.Default);
        }

        /// <summary>Runs one call against the service under its lock and queues the answer to cb.</summary>
        static int Call(TimCommCallback cb, object ud, Func<string, TimServer.Result> f, bool needLogin = true)
        {
            TimServer.Result r;
            lock (TimServer.Gate)
            {
                string me = TimServer.session;
                if (needLogin && me == null) r = TimServer.Err(6014, "not logged in");
                else
                {
                    try { r = f(me); }
                    catch (Exception e) when (e is JsonException || e is InvalidCastException || e is FormatException || e is ArgumentException)
                    {
                        r = TimServer.Err(6017, "invalid parameter: " + e.Message);
                    }
                }
            }
            if (cb != null) Later(() => cb(r.Code, r.Desc, r.Json, ud));
            return 0;
        }

        static JObject Obj(string json) => string.IsNullOrWhiteSpace(json) ? new JObject() : (JObject)TimServer.Parse(json);
        static List<string> Ids(JToken t) => t is JArray a ? a.Select(x => (string)x).ToList() : new List<string>();

        /// <summary>While set, pushes are held here to go out together (TimServer.SendTexts).</summary>
        internal static List<JObject> held;

        /// <summary>Hands messages for the session user to every receive callback, in one array.</summary>
        internal static void Push(params JObject[] msgs)
        {
            if (held != null) { held.AddRange(msgs); return; }
            string json = new JArray(msgs).ToString(Formatting.None);
            var targets = recv.ToList();
            Later(() => { foreach (var t in targets) t.Key(json, t.Value); });
        }

        internal static void FireKickedOffline()
        {
            var cb = kicked; var data = kickedData;
            if (cb != null) Later(() => cb(data));
        }

        // ---------------- setup and login ----------------

        /// <summary>Nothing to set up in memory: the app id and the log paths are taken and unused.</summary>
        public static int Init(ulong sdk_app_id, string json_sdk_config) => 0;

        public static int Login(string user_id, string user_sig, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, _ =>
            {
                if (!TimServer.KnownUser(user_id)) return TimServer.Err(6208, "unknown user");
                TimServer.session = user_id;
                return TimServer.Ok();
            }, needLogin: false);

        public static int Logout(TimCommCallback cb, object user_data) =>
            Call(cb, user_data, _ => { TimServer.session = null; return TimServer.Ok(); });

        public static void SetKickedOfflineCallback(Action<object> cb, object user_data)
        {
            lock (TimServer.Gate) { kicked = cb; kickedData = user_data; }
        }

        public static void AddRecvNewMsgCallback(Action<string, object> cb, object user_data)
        {
            lock (TimServer.Gate)
                if (cb != null && !recv.Any(x => x.Key == cb)) recv.Add(new KeyValuePair<Action<string, object>, object>(cb, user_data));
        }

        public static void RemoveRecvNewMsgCallback(Action<string, object> cb)
        {
            lock (TimServer.Gate) recv.RemoveAll(x => x.Key == cb);
        }

        // ---------------- conversations ----------------

        public static int ConvGetConvList(TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me => TimServer.Ok(new JArray(TimServer.ConvList(me).Select(c => TimServer.ConvJson(c, me)))));

        public static int ConvCreate(string conv_id, int conv_type, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me => TimServer.Ok(TimServer.ConvJson(TimServer.OpenConv(me, conv_id ?? "", conv_type), me)));

        public static int ConvDelete(string conv_id, int conv_type, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me => { TimServer.DeleteConv(me, conv_id ?? "", conv_type); return TimServer.Ok(); });

        // ---------------- messages ----------------

        public static int MsgSendNewMsg(string conv_id, int conv_type, string json_msg, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me => TimServer.Send(me, conv_id, conv_type, Obj(json_msg)));

        public static int MsgGetMsgList(string conv_id, int conv_type, string json_get_msg_param, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me =>
            {
                int n = (int?)Obj(json_get_msg_param)["msg_getmsglist_param_count"] ?? 100;
                return TimServer.Ok(TimServer.Messages(me, conv_id ?? "", conv_type, n));
            });

        public static int MsgReportReaded(string conv_id, int conv_type, string json_msg_param, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me =>
            {
                var c = TimServer.ConvOf(me, conv_id ?? "", conv_type, false);
                if (c != null) c.Unread = 0;
                return TimServer.Ok();
            });

        public static int MsgDelete(string conv_id, int conv_type, string json_msgdel_param, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me =>
            {
                string id = (string)Obj(json_msgdel_param)["msg_delete_param_msg"]?["message_msg_id"];
                TimServer.DeleteMessage(me, conv_id ?? "", conv_type, id);
                return TimServer.Ok();
            });

        public static int MsgBatchSend(string json_batch_send_param, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me =>
            {
                var p = Obj(json_batch_send_param);
                var msg = p["msg_batch_send_param_msg"] as JObject ?? new JObject();
                var results = new JArray();
                foreach (var id in Ids(p["msg_batch_send_param_identifier_array"]))
                {
                    var r = TimServer.Send(me, id, 1, (JObject)msg.DeepClone());
                    results.Add(new JObject
                    {
                        ["msg_batch_send_result_identifier"] = id,
                        ["msg_batch_send_result_code"] = r.Code,
                        ["msg_batch_send_result_desc"] = r.Desc,
                        ["msg_batch_send_result_msg"] = r.Data ?? JValue.CreateNull()
                    });
                }
                return TimServer.Ok(results);
            });

        // ---------------- profiles ----------------

        public static int ProfileGetUserProfileList(string json_get_user_profile_list_param, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me => TimServer.Ok(new JArray(
                Ids(Obj(json_get_user_profile_list_param)["friendship_getprofilelist_param_identifier_array"])
                    .Where(TimServer.KnownUser).Select(TimServer.Profile))));

        // ---------------- groups ----------------

        public static int GroupCreate(string json_group_create_param, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me =>
            {
                var p = Obj(json_group_create_param);
                var members = (p["create_group_param_group_member_array"] as JArray ?? new JArray())
                    .Select(m => (string)m["group_member_info_identifier"]);
                return TimServer.DoCreateGroup(me, (string)p["create_group_param_group_name"],
                    (int?)p["create_group_param_group_type"] ?? 0, (string)p["create_group_param_face_url"], members);
            });

        /// <summary>
        /// hello_msg is ignored in this stub, unlike the SDK, which sends it with the join request
        /// as the applicant's message.
        /// </summary>
        public static int GroupJoin(string group_id, string hello_msg, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me => TimServer.Join(group_id, me));

        public static int GroupQuit(string group_id, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me => TimServer.Quit(group_id, me));

        public static int GroupInviteMember(string json_group_invite_param, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me =>
            {
                var p = Obj(json_group_invite_param);
                return TimServer.Invite((string)p["group_invite_member_param_group_id"], me, Ids(p["group_invite_member_param_identifier_array"]));
            });

        public static int GroupDeleteMember(string json_group_delete_param, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me =>
            {
                var p = Obj(json_group_delete_param);
                return TimServer.Kick((string)p["group_delete_member_param_group_id"], me, Ids(p["group_delete_member_param_identifier_array"]));
            });

        public static int GroupGetJoinedGroupList(TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me => TimServer.Ok(new JArray(TimServer.GroupsOf(me).Select(TimServer.GroupJson))));

        public static int GroupGetGroupInfoList(string json_group_getinfo_param, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me => TimServer.Ok(new JArray(
                Ids(string.IsNullOrWhiteSpace(json_group_getinfo_param) ? null : TimServer.Parse(json_group_getinfo_param))
                    .Select(TimServer.FindGroup).Where(g => g != null)
                    .Select(g => new JObject
                    {
                        ["get_groups_info_result_code"] = 0,
                        ["get_groups_info_result_desc"] = "",
                        ["get_groups_info_result_info"] = TimServer.GroupJson(g)
                    }))));

        public static int GroupModifyGroupInfo(string json_group_modifyinfo_param, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me =>
            {
                var p = Obj(json_group_modifyinfo_param);
                return TimServer.ModifyGroup((string)p["group_modify_info_param_group_id"], me, (int?)p["group_modify_info_param_modify_flag"] ?? 0,
                    (string)p["group_modify_info_param_group_name"], (string)p["group_modify_info_param_face_url"]);
            });

        public static int GroupGetMemberInfoList(string json_group_getmeminfos_param, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me =>
            {
                var g = TimServer.FindGroup((string)Obj(json_group_getmeminfos_param)["group_get_members_info_list_param_group_id"]);
                if (g == null) return TimServer.Err(10010, "unknown group");
                // This stub always returns every member in one page with next_seq 0, unlike the
                // SDK, which can page large member lists and returns a nonzero next_seq when more
                // remain.
                return TimServer.Ok(new JObject
                {
                    ["group_get_memeber_info_list_result_next_seq"] = 0,
                    ["group_get_memeber_info_list_result_info_array"] = new JArray(g.Members.Select(TimServer.MemberJson))
                });
            });

        public static int GroupModifyMemberInfo(string json_group_modifymeminfo_param, TimCommCallback cb, object user_data) =>
            Call(cb, user_data, me =>
            {
                var p = Obj(json_group_modifymeminfo_param);
                return TimServer.ModifyMember((string)p["group_modify_member_info_group_id"], me, (string)p["group_modify_member_info_identifier"],
                    (int?)p["group_modify_member_info_modify_flag"] ?? 0, (string)p["group_modify_member_info_name_card"]);
            });
    }
}
