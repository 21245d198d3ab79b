using System.Collections.Generic;

namespace DalviTra
{
    /// <summary>
    /// 一次后台接口调用：接口路径与参数。每个接口一个工厂方法；
    /// 每个请求都带上当前登录用户（user_id），后台据此区分置顶、常用联系人属于谁。
    /// </summary>
    public class HttpParam
    {
        public const string PathTopList = "im/top/list";
        public const string PathTopUpdate = "im/top/update";
        public const string PathGroupDismiss = "im/group/dismiss";
        public const string PathLiveGroupMemberAdd = "im/group/live/member/add";
        public const string PathContactsInfo = "organization/staff/list";
        public const string PathUserInfo = "organization/user/info";
        public const string PathCommonContactsAdd = "contacts/common/add";

        /// <summary>
        /// 接口路径（相对 HttpHelper.BaseUrl）
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// 请求参数（以 JSON 对象发送）
        /// </summary>
        public Dictionary<string, object> Params { get; private set; }

        private HttpParam(string path, Dictionary<string, object> parameters)
        {
            Path = path;
            Params = parameters ?? new Dictionary<string, object>();
            Params["user_id"] = UserInfo.User?.user_id ?? 0;
        }

        /// <summary>
        /// 置顶会话列表；type：0 全部，1 群聊，2 单聊
        /// </summary>
        public static HttpParam GettOpList(int type)
        {
            return new HttpParam(PathTopList, new Dictionary<string, object>() { { "type", type } });
        }

        /// <summary>
        /// 置顶或取消置顶；type：1 群聊，2 单聊；status：1 置顶，0 取消
        /// </summary>
        public static HttpParam UpdatetOp(string chat_id, int type, int status)
        {
            return new HttpParam(PathTopUpdate, new Dictionary<string, object>() { { "chat_id", chat_id }, { "type", type }, { "status", status } });
        }

        /// <summary>
        /// 解散群
        /// </summary>
        public static HttpParam DisMissGroup(string group_id)
        {
            return new HttpParam(PathGroupDismiss, new Dictionary<string, object>() { { "group_id", group_id } });
        }

        /// <summary>
        /// 组织内的人员列表；department_id 为 0 时取全部
        /// </summary>
        public static HttpParam GetContactsInfo(int department_id = 0)
        {
            return new HttpParam(PathContactsInfo, new Dictionary<string, object>() { { "department_id", department_id } });
        }

        /// <summary>
        /// 按手机号或IM账号查询人员的组织信息
        /// </summary>
        public static HttpParam GetUserInfoByPhoneOrImId(string phone, string tim_id)
        {
            return new HttpParam(PathUserInfo, new Dictionary<string, object>() { { "phone", phone }, { "tim_id", tim_id } });
        }

        /// <summary>
        /// 记为常用联系人
        /// </summary>
        public static HttpParam AddCommonlyUsedTopContacts(string uid)
        {
            return new HttpParam(PathCommonContactsAdd, new Dictionary<string, object>() { { "uid", uid } });
        }

        /// <summary>
        /// 往直播群加人（由后台调用IM服务端）
        /// </summary>
        public static HttpParam AddLiveGroupMember(string group_id, List<string> tim_ids)
        {
            return new HttpParam(PathLiveGroupMemberAdd, new Dictionary<string, object>() { { "group_id", group_id }, { "tim_ids", tim_ids ?? new List<string>() } });
        }
    }
}
