using System;
using DalviTra;

namespace TIMSDK
{
    /// <summary>
    /// SDK回调的分发：每个回调在UI线程上只交给其标记所属控制器的事件。
    /// </summary>
    public class FuncationCallBack
    {
        public static event Action<TIMCommCallbackUserData, string> LoginReceiveEvent;
        public static event Action<TIMCommCallbackUserData, string> ConvReceiveEvent;
        public static event Action<TIMCommCallbackUserData, string> MessageReceiveEvent;
        public static event Action<TIMCommCallbackUserData, string> GroupReceiveEvent;
        public static event Action<TIMCommCallbackUserData, string> UserReceiveEvent;
        public static event Action<string> KickedOfflineEvent;
        public static event Action<TIMRecvNewMsgCallbackUserData, string> ReceiveNewMsgEvent;

        /// <summary>
        /// 通用回调
        /// </summary>
        public static void CommCallBack(TIMCommCallbackUserData tag, string json_str)
        {
            DispatcherHelper.BeginInvoke(() =>
            {
                switch (tag)
                {
                    case TIMCommCallbackUserData.TIMLogin:
                    case TIMCommCallbackUserData.TIMLogout:
                        LoginReceiveEvent?.Invoke(tag, json_str);
                        break;
                    case TIMCommCallbackUserData.TIMCreateConv:
                    case TIMCommCallbackUserData.TIMGetConvList:
                        ConvReceiveEvent?.Invoke(tag, json_str);
                        break;
                    case TIMCommCallbackUserData.TIMDeleteConv:
                        ConvReceiveEvent?.Invoke(tag, json_str);
                        MessageReceiveEvent?.Invoke(tag, json_str);
                        break;
                    case TIMCommCallbackUserData.TIMMsgSendNewMsg:
                    case TIMCommCallbackUserData.TIMMsgGetMessageList:
                    case TIMCommCallbackUserData.TIMMsgRevoke:
                    case TIMCommCallbackUserData.TIMMsgReportReaded:
                    case TIMCommCallbackUserData.TIMMsgBatchSend:
                        MessageReceiveEvent?.Invoke(tag, json_str);
                        break;
                    case TIMCommCallbackUserData.data_get_user_profile:
                        UserReceiveEvent?.Invoke(tag, json_str);
                        break;
                    default:
                        if (tag.ToString().StartsWith("TIMGroup"))
                        {
                            GroupReceiveEvent?.Invoke(tag, json_str);
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// 账号在别处登录
        /// </summary>
        public static void KickedOfflineCallBack()
        {
            DispatcherHelper.BeginInvoke(() => KickedOfflineEvent?.Invoke(""));
        }

        /// <summary>
        /// 收到新消息
        /// </summary>
        public static void RecvNewMsgCallBack(string json_msg_array)
        {
            DispatcherHelper.BeginInvoke(() => ReceiveNewMsgEvent?.Invoke(TIMRecvNewMsgCallbackUserData.TIMRecvNewMsg, json_msg_array));
        }
    }
}
