using Newtonsoft.Json.Linq;

namespace TIMSDK
{
    /// <summary>
    /// IM登录数据（来自 HomeEvents.TriggerIMLogin）
    /// </summary>
    public class Config
    {
        public static ulong sdk_app_id { get; set; }
        public static string login_user_id { get; set; }
        public static string login_user_sig { get; set; }
        /// <summary>
        /// 当前登录用户资料，由 UserReceiveController 设置
        /// </summary>
        public static UserProfile login_user { get; set; }

        public static void Init(string json)
        {
            var data = JObject.Parse(json);
            sdk_app_id = (ulong)data["sdk_app_id"];
            login_user_id = (string)data["login_user_id"];
            login_user_sig = (string)data["login_user_sig"];
        }
    }
}
