using System.Collections.Generic;
using Stubs;

namespace TIMSDK
{
    /// <summary>
    /// SDK接口封装：参数转成JSON交给SDK，结果（出错时为 {"ERROR_CODE":..,"ERROR_DESC":..}）
    /// 连同调用的标记交给 FuncationCallBack。
    /// </summary>
    public class ControlManager
    {
        private static readonly TimCommCallback CommCallback = (code, desc, json_params, user_data) =>
        {
            if (code != 0)
            {
                json_params = NewtonJson.SerializeObject(new Dictionary<string, object>() { { "ERROR_CODE", code }, { "ERROR_DESC", desc } });
            }
            FuncationCallBack.CommCallBack((TIMCommCallbackUserData)user_data, json_params ?? "");
        };

        private static readonly System.Action<string, object> RecvNewMsgCallback = (json_msg_array, user_data) =>
        {
            FuncationCallBack.RecvNewMsgCallBack(json_msg_array);
        };

        public static void TIMInit(ulong sdk_app_id, string log_path, string config_path)
        {
            TimNative.Init(sdk_app_id, NewtonJson.SerializeObject(new { sdk_config_log_file_path = log_path, sdk_config_config_file_path = config_path }));
        }

        public static void TIMSetKickedOfflineCallback()
        {
            TimNative.SetKickedOfflineCallback(user_data => FuncationCallBack.KickedOfflineCallBack(), null);
        }

        public static void TIMAddRecvNewMsgCallback()
        {
            TimNative.AddRecvNewMsgCallback(RecvNewMsgCallback, TIMRecvNewMsgCallbackUserData.TIMRecvNewMsg);
        }

        public static void TIMRemoveRecvNewMsgCallback()
        {
            TimNative.RemoveRecvNewMsgCallback(RecvNewMsgCallback);
        }

        public static void TIMLogin(string user_id, string user_sig)
        {
            TimNative.Login(user_id, user_sig, CommCallback, TIMCommCallbackUserData.TIMLogin);
        }

        public static void TIMLogout()
        {
            TimNative.Logout(CommCallback, TIMCommCallbackUserData.TIMLogout);
        }

        #region 会话
        public static void TIMConvGetConvList()
        {
            TimNative.ConvGetConvList(CommCallback, TIMCommCallbackUserData.TIMGetConvList);
        }

        public static void TIMConvCreate(string conv_id, TIMConvType conv_type)
        {
            TimNative.ConvCreate(conv_id, (int)conv_type, CommCallback, TIMCommCallbackUserData.TIMCreateConv);
        }

        public static void TIMConvDelete(string conv_id, TIMConvType conv_type)
        {
            TimNative.ConvDelete(conv_id, (int)conv_type, CommCallback, TIMCommCallbackUserData.TIMDeleteConv);
        }
        #endregion

        #region 消息
        /// <summary>
        /// 发送消息；未给出消息对象时按会话、发送者和元素新建一条
        /// </summary>
        public static void TIMMsgSendNewMsg(string conv_id, TIMConvType conv_type, UserProfile sender, List<Elem> elem_array, Message message = null)
        {
            if (message == null)
            {
                message = new Message()
                {
                    message_conv_id = conv_id,
                    message_conv_type = conv_type,
                    message_sender = sender?.user_profile_identifier,
                    message_sender_profile = sender,
                    message_elem_array = elem_array,
                    message_priority = TIMMsgPriority.NORMAL,
                    message_is_from_self = true,
                };
            }
            TimNative.MsgSendNewMsg(conv_id, (int)conv_type, NewtonJson.SerializeObject(message), CommCallback, TIMCommCallbackUserData.TIMMsgSendNewMsg);
        }

        public static void TIMMsgGetMsgList(string conv_id, TIMConvType conv_type)
        {
            TimNative.MsgGetMsgList(conv_id, (int)conv_type, NewtonJson.SerializeObject(new { msg_getmsglist_param_count = 100 }), CommCallback, TIMCommCallbackUserData.TIMMsgGetMessageList);
        }

        public static void TIMMsgReportReaded(string conv_id, TIMConvType conv_type)
        {
            TimNative.MsgReportReaded(conv_id, (int)conv_type, "", CommCallback, TIMCommCallbackUserData.TIMMsgReportReaded);
        }

        public static void TIMMsgDelete(string conv_id, TIMConvType conv_type, Message message)
        {
            TimNative.MsgDelete(conv_id, (int)conv_type, NewtonJson.SerializeObject(new { msg_delete_param_msg = message }), CommCallback, TIMCommCallbackUserData.TIMMsgDelete);
        }

        public static void TIMMsgBatchSend(List<string> identifier_array, Message message)
        {
            TimNative.MsgBatchSend(NewtonJson.SerializeObject(new { msg_batch_send_param_identifier_array = identifier_array, msg_batch_send_param_msg = message }), CommCallback, TIMCommCallbackUserData.TIMMsgBatchSend);
        }
        #endregion

        #region 资料
        public static void TIMProfileGetUserProfileList(List<string> identifier_array)
        {
            TimNative.ProfileGetUserProfileList(NewtonJson.SerializeObject(new { friendship_getprofilelist_param_identifier_array = identifier_array }), CommCallback, TIMCommCallbackUserData.data_get_user_profile);
        }
        #endregion

        #region 群组
        public static void TIMGroupCreate(string group_name, string face_url, TIMGroupType group_type, List<GroupMemberInfo> member_array)
        {
            TimNative.GroupCreate(NewtonJson.SerializeObject(new
            {
                create_group_param_group_name = group_name,
                create_group_param_group_type = group_type,
                create_group_param_face_url = face_url,
                create_group_param_group_member_array = member_array
            }), CommCallback, TIMCommCallbackUserData.TIMGroupCreateGroup);
        }

        /// <summary>
        /// 加入群组，返回SDK是否接受了调用
        /// </summary>
        public static bool TIMGroupJoin(string group_id)
        {
            return TimNative.GroupJoin(group_id, "", CommCallback, TIMCommCallbackUserData.TIMGroupJoin) == 0;
        }

        public static void TIMGroupQuit(string group_id)
        {
            TimNative.GroupQuit(group_id, CommCallback, TIMCommCallbackUserData.TIMGroupQuit);
        }

        public static void TIMGroupInviteMember(string group_id, List<string> identifier_array)
        {
            TimNative.GroupInviteMember(NewtonJson.SerializeObject(new { group_invite_member_param_group_id = group_id, group_invite_member_param_identifier_array = identifier_array }), CommCallback, TIMCommCallbackUserData.TIMGroupInviteMember);
        }

        public static void TIMGroupDeleteMember(string group_id, List<string> identifier_array)
        {
            TimNative.GroupDeleteMember(NewtonJson.SerializeObject(new { group_delete_member_param_group_id = group_id, group_delete_member_param_identifier_array = identifier_array }), CommCallback, TIMCommCallbackUserData.TIMGroupDeleteMember);
        }

        public static void TIMGroupGetJoinedGroupList()
        {
            TimNative.GroupGetJoinedGroupList(CommCallback, TIMCommCallbackUserData.TIMGroupGetJoinedGroupList);
        }

        public static void TIMGroupGetGroupInfoList(List<string> group_id_array)
        {
            TimNative.GroupGetGroupInfoList(NewtonJson.SerializeObject(group_id_array), CommCallback, TIMCommCallbackUserData.TIMGroupGetGroupInfoList);
        }

        public static void TIMGroupModifyGroupInfo(string group_id, TIMGroupModifyInfoFlag flag, string value)
        {
            TimNative.GroupModifyGroupInfo(NewtonJson.SerializeObject(new
            {
                group_modify_info_param_group_id = group_id,
                group_modify_info_param_modify_flag = flag,
                group_modify_info_param_group_name = flag == TIMGroupModifyInfoFlag.NAME ? value : null,
                group_modify_info_param_face_url = flag == TIMGroupModifyInfoFlag.FACE_URL ? value : null
            }), CommCallback, TIMCommCallbackUserData.TIMGroupModifyGroupInfo);
        }

        public static void TIMGroupGetMemberInfoList(string group_id)
        {
            TimNative.GroupGetMemberInfoList(NewtonJson.SerializeObject(new { group_get_members_info_list_param_group_id = group_id }), CommCallback, TIMCommCallbackUserData.TIMGroupGetMemberInfoList);
        }

        public static void TIMGroupModifyMemberInfo(string group_id, string identifier, TIMGroupMemberModifyInfoFlag flag, string name_card)
        {
            TimNative.GroupModifyMemberInfo(NewtonJson.SerializeObject(new
            {
                group_modify_member_info_group_id = group_id,
                group_modify_member_info_identifier = identifier,
                group_modify_member_info_modify_flag = flag,
                group_modify_member_info_name_card = name_card
            }), CommCallback, TIMCommCallbackUserData.TIMGroupModifyMemberInfo);
        }
        #endregion
    }
}
