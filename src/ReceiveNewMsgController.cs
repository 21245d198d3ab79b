/*
 * Handles new-message pushes from the IM SDK one batch at a time and keeps IMVM's conversation
 * list and open chat in step. Each message first passes through SendRecMessage. Private live group
 * messages are also forwarded to the presentation window. C2C messages whose first element is a
 * custom element with a non-zero live_id are deleted and skipped. A message for an unknown
 * conversation triggers a create; one for the selected conversation is appended and reported read;
 * others raise the unread count, capped at 99.
 */
using System.Collections.Generic;
using System.Linq;
using TIMSDK;

namespace DalviTra
{
    public class ReceiveNewMsgController
    {
        /// <summary>
        /// 选中对话
        /// </summary>
        private static Conversation selectedConversation
        {
            get
            { return IMVM.Instance.SelectedConversation; }
        }

        public static void FuncationCallBack_ReceiveNewMsgEvent(TIMRecvNewMsgCallbackUserData funcation_tag, string json_str)
        {
            if (json_str.Contains("ERROR_CODE"))
            {
                return;
            }
            var message_list = NewtonJson.DeserializeObject<List<TIMSDK.Message>>(json_str);

            if (message_list == null)
            {
                return;
            }
            if (message_list.Count == 0)
            {
                return;
            }
            // Every message of the callback batch is handled in turn.
            foreach (var message in message_list)
            {
                // True marks a live notice: it is deleted from the SDK store and not shown.
                if (SendRecMessage(message))
                {
                    ControlManager.TIMMsgDelete(message.message_conv_id, message.message_conv_type, message);
                    continue;
                }

                // A fresh one-item list is made for each message, so each delayed profile request
                // carries only its own sender.
                List<string> user_id_array = new List<string>();

                user_id_array.Add(message.message_sender_profile.user_profile_identifier);

                //判断接收的对话是否存在
                var conv = ChartControlManager.GetConversationByTimID(message.message_conv_id);
                //创建新消息的对话
                if (conv == null)
                {
                    //当对话不存在，本地创建对话
                    ControlManager.TIMConvCreate(message.message_conv_id, message.message_conv_type);
                    // The create request has just been sent, and this message itself is not added
                    // to any list here.
                    IMVM.Instance.IsReceiveNewMsgCreateConv = true;
                }
                else
                {
                    if (selectedConversation != null && message.message_conv_id == selectedConversation.id)
                    {
                        ChartControlManager.UpdateConversationLastMessage(selectedConversation, message);
                        IMVM.Instance.MessageDataItem.Add(message);
                        // Both requests wait 100 ms. The closure keeps this message's conv, so a
                        // later change of selection doesn't redirect the read report.
                        TimerHelper.Deley(100, () =>
                        {
                            ControlManager.TIMProfileGetUserProfileList(user_id_array);
                            ControlManager.TIMMsgReportReaded(conv.id, conv.convType);
                        });
                        //对话排序
                        ChartControlManager.SortWhithOpConversation(IMVM.Instance.ConversationDataItem.ToList(), false);
                    }
                    else
                    {
                        ChartControlManager.UpdateConversationLastMessage(conv, message);

                        //更改conv数据;
                        if (conv.messageCount < 99)
                        {
                            // The count stops at 99: 98 becomes 99, and 99 stays 99.
                            conv.messageCount++;
                        }

                        // System conversations get their count raised but are not re-sorted.
                        if (conv.convType != TIMConvType.tim_system)
                        {
                            //对话排序
                            ChartControlManager.SortWhithOpConversation(IMVM.Instance.ConversationDataItem.ToList(), false);
                        }
                    }
                }
                // A scroll request is sent for every message that was not skipped, including
                // messages for other conversations.
                MessengerHelper.Send(HomeEvents.ScrollViewScollToEnd);
            }
        }

        public static bool SendRecMessage(TIMSDK.Message message)
        {
            var conv = ChartControlManager.GetConversationByTimID(message.message_conv_id);
            if (conv != null && conv.tag == TIMGroupType.tim_group_private_live)
            {
                WindowMessageHelper.SendToDalviTraPresentation(WindowMessageType.ReceiveMessage, message);
                // Private live messages are forwarded but still return false, so they are handled
                // like any other message afterwards.
                return false;
            }

            if (conv != null && conv.convType == TIMConvType.tim_c2c)
            {
                // Only the first element decides whether a C2C message is a live notice.
                var Elem = message.message_elem_array[0];
                if (Elem.elem_type == TIMElemType.tim_custorm_elem)
                {
                    var liveModel= NewtonJson.DeserializeObject<LiveNotifyModel>(Elem.custom_elem_data);
                    // A custom element counts as a live notice only when its JSON gives a non-zero
                    // live_id.
                    if (liveModel != null && liveModel.live_id!=0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
