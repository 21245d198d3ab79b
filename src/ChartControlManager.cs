/*
 * Builds and maintains the chat conversation list held by the shared IMVM view model.
 * CreateConversation turns incoming SDK conversations into Conversation objects. Each new message
 * goes through UpdateConversationLastMessage, which writes the list preview and marks tips on the
 * message; it may also edit the group contacts or drop conversations. SortWhithOpConversation then
 * rebuilds ConversationDataItem with pinned entries first. It uses the pinned ids cached in
 * OpConversationsList, which either it or GetOpConversationsList refreshes from the server. The
 * other helpers look up entries by id and clear popup or selection state, all through
 * IMVM.Instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using DalviTra;
using DalviTra.Emoji.Wpf;
using TIMSDK;

namespace DalviTra
{
    /// <summary>
    /// Holds no instance state. The only data stored here is the static pinned list; everything
    /// else lives in IMVM.Instance.
    /// </summary>
    public class ChartControlManager
    {
        #region 本地会话列表导航分类
        /// <summary>
        /// Copies the id and type from the SDK record, and gives a system conversation a fixed
        /// title and bundled image. The convType setter runs the auto-fill step while the title is
        /// still empty, so a one-to-one chat gets its avatar text from an empty title here.
        /// </summary>
        public static Conversation CreateConversation(TIMSDK.ConvInfo info)
        {
            Conversation conv = new Conversation();
            conv.id = info.conv_id;
            conv.convType = info.conv_type;
            if (conv.convType == TIMConvType.TIM_SYSTEM_CONV)
            {
                conv.title = "系统消息";
                conv.head_Image = "/DalviTra.Resource;component/Resource/Image/Home/CloudEducation/systemimg.png";
            }
            // The preview, time and unread count are filled only when the SDK reports a last
            // message; otherwise they keep their defaults.
            if (info.conv_is_has_lastmsg)
            {
                UpdateConversationLastMessage(conv,info.conv_last_msg);
                // The unread count is capped at 99: 150 becomes 99, and 7 stays 7.
                conv.messageCount = (info.conv_unread_num >= 99 ? 99 : info.conv_unread_num);
            }
            return conv;
        }

        /// <summary>
        /// Each read makes a new List copy of IMVM's group contacts. Lookups therefore work on a
        /// snapshot, and removals go to the IMVM collections directly, as the tip handling below
        /// does.
        /// </summary>
        private static List<Contact> GroupContactList
        {
            get
            {
                return IMVM.Instance.GroupContactDataItem.ToList();
            }
        } 

        /// <summary>
        /// 窗口失去焦点 隐藏搜索框 添加框
        /// </summary>
        public static void WindowDeActivedHidePop()
        {
            IMVM.Instance.IsOpenSearchPop = false;
            IMVM.Instance.IsOpenAddAction = false;
        }


        /// <summary>
        /// Cached pinned conversations from the server. It starts empty, so a sort without a
        /// refresh pins nothing until one of the two loaders has succeeded.
        /// </summary>
        public static List<OpConversation> OpConversationsList { get; set; } = new List<OpConversation>();

        /// <summary>
        /// 更新Top列表以及会话列表收到一条新消息时使用，如果更新过程中最后一条消息有变化  将刷新排序
        /// </summary>
        /// <param name="conversationsList">会话列表</param>
        /// <param name="isUpdateOpList">更新Top列表</param>
        /// <param name="action">Callback</param>
        public static void SortWhithOpConversation(List<Conversation> conversationsList, bool isUpdateOpList = false,Action action = null)
        {
            // The caller's list is changed in place. Every pinned entry is removed from it, so
            // after a successful split it holds only the unpinned conversations.
            List<Conversation> OpConvList = new List<Conversation>();
            List<Conversation> ConvList = new List<Conversation>();
            if (isUpdateOpList)
            {
                // The refresh path replaces the cache from the server reply and only then splits
                // and sorts. ConversationDataItem and the callback are therefore set from inside
                // the reply handler.
                HttpHelper.Post(HttpParam.GettOpList(0), (json, model) =>
                {
                    OpConversationsList = model.GetListData<OpConversation>();
                    foreach (var item in OpConversationsList)
                    {
                        // Pinned ids with no matching conversation are skipped. An id listed twice
                        // moves only once, because after the first move it is no longer in the
                        // list.
                        var conv = conversationsList.Find(e => e.id == item.chat_id);
                        if (conv != null)
                        {
                            conversationsList.Remove(conv);
                            conv.IsUpperTopConversation = true;
                            OpConvList.Add(conv);
                        }
                    }
                    // Everything left is unpinned. Its flag is cleared so that an entry no longer
                    // pinned on the server loses its mark.
                    foreach (var item in conversationsList)
                    {
                        item.IsUpperTopConversation = false;
                        ConvList.Add(item);
                    }
                    // Both groups sort newest first by the server time of their last message:
                    // times 200 and 100 give 200, then 100. Pinned entries come before unpinned
                    // ones whatever their times.
                    OpConvList.Sort(delegate (Conversation a, Conversation b) {
                        return b.lastmessageObj.message_server_time.CompareTo(a.lastmessageObj.message_server_time);
                    });
                    ConvList.Sort(delegate (Conversation a, Conversation b) {
                        return b.lastmessageObj.message_server_time.CompareTo(a.lastmessageObj.message_server_time);
                    });
                    List<Conversation> NewList = new List<Conversation>();
                    NewList.AddRange(OpConvList);
                    NewList.AddRange(ConvList);
                    IMVM.Instance.ConversationDataItem = new ObservableCollection<Conversation>(NewList);
                    action?.Invoke();
                }, (error) => {
                // When the request fails nothing has been moved yet. The list is shown in the
                // order given, with pin flags left as they were.
                IMVM.Instance.ConversationDataItem = new ObservableCollection<Conversation>(conversationsList);
                action?.Invoke();
                    //没有置顶数据
                }, false, true);
            }
            else
            {
                // Without a refresh, the same split and sort run at once against the cached pins.
                foreach (var item in OpConversationsList)
                {
                    var opvar = conversationsList.Find(
                        e => e.id == item.chat_id
                        );
                    if (opvar != null)
                    {
                        conversationsList.Remove(opvar);
                        opvar.IsUpperTopConversation = true;
                        OpConvList.Add(opvar);
                    }
                }
                foreach (var item in conversationsList)
                {
                    item.IsUpperTopConversation = false;
                    ConvList.Add(item);
                }
                OpConvList.Sort(delegate (Conversation a, Conversation b) {
                    return b.lastmessageObj.message_server_time.CompareTo(a.lastmessageObj.message_server_time);
                });
                ConvList.Sort(delegate (Conversation a, Conversation b) {
                    return b.lastmessageObj.message_server_time.CompareTo(a.lastmessageObj.message_server_time);
                });
                List<Conversation> NewList = new List<Conversation>();
                NewList.AddRange(OpConvList);
                NewList.AddRange(ConvList);
                IMVM.Instance.ConversationDataItem = new ObservableCollection<Conversation>(NewList);
                action?.Invoke();
            }
        }

        /// <summary>
        /// 会话有新消息来时刷新会话
        /// </summary>
        /// <param name="conv"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static bool UpdateConversationLastMessage(Conversation conv, TIMSDK.Message message)
        {
            // A null message returns false before anything changes. The method also returns false
            // for an element type not handled below, or for a custom element with an unknown
            // businessID; every other path returns true.
            if (message == null)
            {
                return false;
            }
            // With no matching conversation the preview is written to a throwaway entry.
            bool listed = conv != null;
            conv = conv ?? new Conversation();
            // Only the first element decides the preview. A message with no elements skips the
            // switch but still gets its sender fields updated and, if listed, its time.
            if (message.message_elem_array != null && message.message_elem_array.Count > 0)
            {
                Elem elem = message.message_elem_array[0];
                TIMElemType type = elem.elem_type;
                switch (type)
                {
                    case TIMElemType.TIM_TEXT_ELEM:
                        // The preview is rebuilt from scratch. It starts null so the first append
                        // yields just that piece, and it stays null if every piece is empty.
                        conv.lastMessage = null;
                        // Pieces that match the emoji pattern become a placeholder; other pieces
                        // are kept as text.
                        foreach (var s in EmojiData.MatchOne.Split(elem.text_elem_content))
                        {
                            if (!string.IsNullOrEmpty(s))
                            {
                                if (EmojiData.MatchOne.IsMatch(s))
                                {
                                    conv.lastMessage += "[表情]";
                                }
                                else
                                {
                                    conv.lastMessage += s;
                                }
                                // The limit is checked after each append, so the preview can pass
                                // 50: at 48 characters, a 10-character piece gives 58 and the loop
                                // then stops.
                                if (conv.lastMessage.Length > 50)
                                {
                                    break;
                                }
                            }
                        }
                        break;
                    case TIMElemType.TIM_IMAGE_ELEM:
                        conv.lastMessage = "[图片]";
                        break;
                    case TIMElemType.TIM_SOUND_ELEM:
                        conv.lastMessage = "[声音]";
                        break;
                    case TIMElemType.TIM_CUSTOM_ELEM:
                        // IsTip and TipContent are written on the message itself, so that same
                        // object shows as a tip. An unknown businessID, or data that is not such
                        // JSON, returns false before the sender and time are touched.
                        switch (elem.custom_data?.businessID)
                        {
                            // The creation text names the operator taken from the custom data. It
                            // is used both as the list preview and as the message's tip text.
                            case "group_create":
                                string create = string.Format("\"{0}\" 发起了群聊\r\n本群成员来自同一组织，为内部群，请放心安全沟通。", elem.custom_data.opUser);
                                conv.lastMessage = create;
                                message.IsTip = true;
                                message.TipContent = create;
                                break;
                            case "live_card":
                                conv.lastMessage = "[直播]";
                                message.IsTip = false;
                                break;
                            case "live_end":
                                // The end-of-live text inserts totalMember from the custom data
                                // and serves as both the preview and the tip text.
                                string end = string.Format("直播已结束，{0}人观看了该直播。", elem.custom_data.totalMember);
                                conv.lastMessage = end;
                                message.IsTip = true;
                                message.TipContent = end;
                                break;
                            default:
                                return false;
                        }
                        break;
                    case TIMElemType.TIM_FILE_ELEM:
                        conv.lastMessage = "[文件]";
                        break;
                    case TIMElemType.TIM_GROUP_TIPS_ELEM_TYPE:
                        TIMGroupTipType tipType = elem.group_tips_elem_tip_type;
                        switch (tipType)
                        {
                            case TIMGroupTipType.TIM_GROUP_TIPS_TYPE_INVITE:  //被邀请加入群
                                string v = "";
                                // Nicknames are joined with a full-width comma and the trailing
                                // comma is dropped: A and B give "A，B". With no users the name
                                // list stays empty.
                                foreach (UserProfile item in elem.group_tips_elem_changed_user_info_array)
                                {
                                    v += item.user_profile_nick_name + "，";
                                }
                                if (!string.IsNullOrEmpty(v))
                                {
                                    v = v.Substring(0, (v.Length - 1));
                                }
                                string ivt = "\"" + elem.group_tips_elem_op_user_info.user_profile_nick_name + "\" 邀请 \"" + v + "\" 加入群组";
                                conv.lastMessage = ivt;
                                message.TipContent = ivt;
                                break;
                            case TIMGroupTipType.TIM_GROUP_TIPS_TYPE_QUIT_GRP:  //退出群组
                                string q = "\"" + elem.group_tips_elem_op_user_info.user_profile_nick_name + "\" 退出了群组";
                                // The operator's entry is looked up by identifier and removed from
                                // both the group contact and the pending contact collections.
                                Contact item2 = GroupContactList.FirstOrDefault(e => e.id == elem.group_tips_elem_op_user_info.user_profile_identifier);
                                if (item2 != null)
                                {
                                    IMVM.Instance.GroupContactDataItem.Remove(item2);
                                    IMVM.Instance.TakeGroupContactDataItem.Remove(item2);
                                }
                                conv.lastMessage = q;
                                message.TipContent = q;
                                break;
                            case TIMGroupTipType.TIM_GROUP_TIPS_TYPE_KICKED: //被踢
                                string k = "";
                                // Every changed user's id is kept so that each one can be removed
                                // from both contact collections after the text is built.
                                List<string> AllkcikIDList = new List<string>();
                                foreach (UserProfile item3 in elem.group_tips_elem_changed_user_info_array)
                                {
                                    k += item3.user_profile_nick_name + "，";
                                    AllkcikIDList.Add(item3.user_profile_identifier);
                                }
                                if (!string.IsNullOrEmpty(k))
                                {
                                    k = k.Substring(0, (k.Length - 1));
                                }
                                string kick = "\"" + elem.group_tips_elem_op_user_info.user_profile_nick_name + "\" 将 \"" + k + "\"  踢出群组";
                                foreach (var id in AllkcikIDList)
                                {
                                    Contact item4 = GroupContactList.FirstOrDefault(e => e.id == id);
                                    if (item4 != null)
                                    {
                                        IMVM.Instance.GroupContactDataItem.Remove(item4);
                                        IMVM.Instance.TakeGroupContactDataItem.Remove(item4);
                                    }
                                }
                                conv.lastMessage = kick;
                                message.TipContent = kick;
                                break;
                            case TIMGroupTipType.TIM_GROUP_TIPS_TYPE_MODIFY_GROUP_INFO: //群信息修改
                                string m = "";
                                // Each change overwrites m, so with several changes only the last
                                // one's wording appears. A name change also retitles the
                                // conversation. With no changes m stays empty and the text is just
                                // the quoted nickname.
                                foreach (GroupTipGroupChangeInfo item in elem.group_tips_elem_group_change_info_array)
                                {
                                    switch (item.group_tips_group_change_info_flag)
                                    {
                                        case TIMGroupTipGroupChangeFlag.TIM_GROUP_TIPS_GROUP_INFO_TYPE_UNKNOWN:
                                            m = "修改了群信息";
                                            break;
                                        case TIMGroupTipGroupChangeFlag.TIM_GROUP_TIPS_GROUP_INFO_TYPE_NAME:
                                            m = "修改了群名称为 \"" + item.group_tips_group_change_info_value + "\"";
                                            conv.title = item.group_tips_group_change_info_value;
                                            break;
                                        case TIMGroupTipGroupChangeFlag.TIM_GROUP_TIPS_GROUP_INFO_TYPE_INTRODUCTION:
                                            m = "修改了群简介";
                                            break;
                                        case TIMGroupTipGroupChangeFlag.TIM_GROUP_TIPS_GROUP_INFO_TYPE_NOTIFICATION:
                                            m = "修改了群公告";
                                            break;
                                        case TIMGroupTipGroupChangeFlag.TIM_GROUP_TIPS_GROUP_INFO_TYPE_FACE_URL:
                                            m = "修改了群头像";
                                            break;
                                        case TIMGroupTipGroupChangeFlag.TIM_GROUP_TIPS_GROUP_INFO_TYPE_OWNER:
                                            m = "转让了群";
                                            break;
                                        case TIMGroupTipGroupChangeFlag.TIM_GROUP_TIPS_GROUP_INFO_TYPE_SHUT_UP_ALL:
                                            m = "修改了群信息";
                                            break;
                                    }
                                }
                                string mod = "\"" + elem.group_tips_elem_op_user_info.user_profile_nick_name + "\" " + m;
                                conv.lastMessage = mod;
                                message.TipContent = mod;
                                break;
                        }
                        // Every group tip is flagged as a tip, including tip types not handled
                        // above; those leave the preview and tip text unchanged.
                        message.IsTip = true;
                        break;
                    case TIMElemType.TIM_FACE_ELEM:
                        conv.lastMessage = "[表情]";
                        break;
                    case TIMElemType.TIM_LOCATION_ELEM:
                        conv.lastMessage = "[位置]";
                        break;
                    case TIMElemType.TIM_GROUP_REPORT_ELEM:
                        //群组系统消息
                        TIMGroupReportType ReportType = elem.group_report_elem_report_type;
                        // Group system reports never change the preview. Only kick-off and
                        // dismissal act: they delete the SDK conversation and the list entry for
                        // that group.
                        switch (ReportType)
                        {
                            case TIMGroupReportType.TIM_GROUP_SYSTEM_ADD_GROUP_REQUEST_TYPE:
                                break;
                            case TIMGroupReportType.TIM_GROUP_SYSTEM_ADD_GROUP_ACCEPT_TYPE:
                                break;
                            case TIMGroupReportType.TIM_GROUP_SYSTEM_ADD_GROUP_REFUSE_TYPE:
                                break;
                            case TIMGroupReportType.TIM_GROUP_SYSTEM_KICK_OFF_GROUP_TYPE:         //被管理员踢出群
                            {
                                TIMSDK.ControlManager.TIMConvDelete(elem.group_report_elem_group_id, TIMConvType.TIM_GROUP);
                                //删对话
                                Conversation kicked = IMVM.Instance.ConversationDataItem.FirstOrDefault(e => e.id == elem.group_report_elem_group_id);
                                // List removal is skipped when the group has no entry, but the SDK
                                // delete and the empty-list check still run.
                                if (kicked != null)
                                {
                                    IMVM.Instance.ConversationDataItem.Remove(kicked);
                                }
                                IMVM.Instance.CheckConversationEmpty();
                                break;
                            }
                            case TIMGroupReportType.TIM_GROUP_SYSTEM_DELETE_GROUP_TYPE:           //解散群
                            {
                                TIMSDK.ControlManager.TIMConvDelete(elem.group_report_elem_group_id, TIMConvType.TIM_GROUP);
                                //删对话
                                Conversation deleted = IMVM.Instance.ConversationDataItem.FirstOrDefault(e => e.id == elem.group_report_elem_group_id);
                                if (deleted != null)
                                {
                                    IMVM.Instance.ConversationDataItem.Remove(deleted);
                                }
                                IMVM.Instance.CheckConversationEmpty();
                                break;
                            }
                            case TIMGroupReportType.TIM_GROUP_SYSTEM_CREATE_GROUP_REQUEST_TYPE:
                                break;
                            case TIMGroupReportType.TIM_GROUP_SYSTEM_CREATE_GROUP_ACCEPT_TYPE:
                                break;
                            case TIMGroupReportType.TIM_GROUP_SYSTEM_CREATE_GROUP_REFUSE_TYPE:
                                break;
                            case TIMGroupReportType.TIM_GROUP_SYSTEM_INVITED_TO_GROUP_REQUEST_TYPE:
                                break;
                            case TIMGroupReportType.TIM_GROUP_SYSTEM_INVITED_TO_GROUP_ACCEPT_TYPE:
                                break;
                            case TIMGroupReportType.TIM_GROUP_SYSTEM_INVITED_TO_GROUP_REFUSE_TYPE:
                                break;
                            case TIMGroupReportType.TIM_GROUP_SYSTEM_QUIT_GROUP_TYPE:
                                break;
                            case TIMGroupReportType.TIM_GROUP_SYSTEM_GRANT_ADMIN_TYPE:
                                break;
                            case TIMGroupReportType.TIM_GROUP_SYSTEM_CANCEL_ADMIN_TYPE:
                                break;
                            case TIMGroupReportType.TIM_GROUP_SYSTEM_REVOKE_GROUP_TYPE:
                                break;
                        }
                        break;
                    case TIMElemType.TIM_VIDEO_FILE_ELEM:
                        conv.lastMessage = "[视频]";
                        break;
                    case TIMElemType.TIM_UNKNOWN_ELEM:
                        conv.lastMessage = "[未知]";
                        break;
                    default:
                        return false;
                }
            }

            // For the user's own messages, the sender profile is overwritten with the logged-in
            // profile. When there is no face URL, an initial or a placeholder plus a fixed colour
            // stand in for the avatar.
            if (message.message_is_from_self && Config.login_user != null)
            {
                message.message_sender_profile.user_profile_nick_name = Config.login_user.user_profile_nick_name;
                message.message_sender_profile.user_profile_face_url = Config.login_user.user_profile_face_url;
                if (string.IsNullOrEmpty(message.message_sender_profile.user_profile_face_url))
                {
                    if (!string.IsNullOrEmpty(message.message_sender_profile.user_profile_nick_name))
                    {
                        // The avatar text is the first character of the nickname; a nickname
                        // starting with L gives L.
                        message.message_sender_profile.head_text = message.message_sender_profile.user_profile_nick_name?.Substring(0, 1);
                    }
                    else
                    {
                        message.message_sender_profile.user_profile_nick_name = "未知";
                        message.message_sender_profile.head_text = "未知";
                    }
                    message.message_sender_profile.head_bg_color = "#5EC6FB";//同默认会话背景色
                }
            }
            // Group messages show the sender's group card when it is set, or the nickname
            // otherwise. A sender not found among group contacts keeps whatever ShowName it
            // already had.
            if (message.message_conv_type == TIMConvType.TIM_GROUP)
            {
                Contact contact = GroupContactList.Find(e => e.id == message.message_sender_profile.user_profile_identifier);
                if (contact != null)
                {
                    if (!string.IsNullOrEmpty(contact.GroupNameCard))
                    {
                        message.message_sender_profile.ShowName = contact.GroupNameCard;
                    }
                    else
                    {
                        message.message_sender_profile.ShowName = message.message_sender_profile.user_profile_nick_name;
                    }
                }
            }
            else
            {
                message.message_sender_profile.ShowName = message.message_sender_profile.user_profile_nick_name;
            }
            // With no matching conversation only the message is updated, and the method still
            // returns true.
            if (listed)
            {
                // The time is formatted from the server timestamp, and the message becomes the
                // conversation's last message, which the sort later compares.
                conv.time = TimeHelper.GetDateTimeFormatShortStringFromTimeStamp(message.message_server_time);
                conv.lastmessageObj = message;
            }
            return true;
        }

        /// <summary>
        /// Runs each message through UpdateConversationLastMessage against its conversation in
        /// IMVM, and removes from the caller's list any message it rejects.
        /// </summary>
        public static void UpdateConversationChartMessage(List<TIMSDK.Message> messageList)
        {
            for (int i = 0; i < messageList.Count; i++)
            {
                if (!UpdateConversationLastMessage(ChartControlManager.GetConversationByTimID(messageList[i].message_conv_id), messageList[i]))
                {
                    // After a removal at i the index steps back, so the message that moved into
                    // slot i is not skipped: with a, b, c and b rejected, c is checked next at
                    // index 1.
                    messageList.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// 获取会话列表中的会话
        /// </summary>
        /// <param name="Id">群组ID</param>
        /// <returns>会话实体</returns>
        public static Conversation GetConversationByTimID(string Id)
        {
            // Returns the first entry with that id, or null when there is none; the search is
            // linear over the list.
            return IMVM.Instance.ConversationDataItem.FirstOrDefault(e => e.id == Id);
        }

        /// <summary>
        /// 获取群联系人列表中的联系人
        /// </summary>
        /// <param name="Id">群组ID</param>
        /// <returns>会话实体</returns>
        public static Contact GetContactByTimID(string Id)
        {
            // Returns the first group contact with that id, or null.
            return IMVM.Instance.GroupContactDataItem.Where(e => e.id == Id).FirstOrDefault();
        }

        /// <summary>
        /// 获取待接受邀请群联系人列表中的联系人
        /// </summary>
        /// <param name="Id">群组ID</param>
        /// <returns>会话实体</returns>
        public static Contact GetContactTakeByTimID(string Id)
        {
            // Same lookup over the pending contact collection.
            return IMVM.Instance.TakeGroupContactDataItem.Where(e => e.id == Id).FirstOrDefault();
        }
        #endregion

        #region 会话列表右键菜单
        /// <summary>
        /// 获取置顶会话列表，需要调用网络接口
        /// </summary>
        public static void GetOpConversationsList()
        {
            // On success the cached pins are replaced. On error the previous cache is kept,
            // because the error handler does nothing.
            HttpHelper.Post(HttpParam.GettOpList(0), (json, model) =>
            {
                OpConversationsList = model.GetListData<OpConversation>();
            }, (error) => {
            }, false, true);
        }

        /// <summary>
        /// 清楚会话列表中的选中条目
        /// </summary>
        public static void ClearConvsersationSelected()
        {
            // Clears the selected conversation and unchecks every entry, so no row stays marked.
            IMVM.Instance.SelectedConversation = null;
            foreach(var conv in IMVM.Instance.ConversationDataItem)
            {
                conv.isChecked = false;
            }
        }
        #endregion

    }
}
