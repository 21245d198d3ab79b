/*
 * Applies message answers from the IM SDK to the selected conversation, its message list and the
 * conversation order kept in IMVM. A sent message updates its conversation's last message and
 * re-sorts the list. It selects that conversation if nothing was selected, and is appended to the
 * open chat after a tip row reading "刚刚" when the last shown item is more than 5 minutes old.
 * Batch-send results go through the same steps for each recipient. A history answer is rebuilt
 * with time tip rows, sorted by server time and made the new MessageDataItem. Messages in private
 * live groups are also passed to the presentation window through SendAvChatMessage, and
 * old_message holds a message for the failure path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TIMSDK;

namespace DalviTra
{
    public class MessageReceiveController
    {
        /// <summary>
        /// 选中对话
        /// </summary>
        private static Conversation selectedConversation
        {
            get
            { return IMVM.Instance.SelectedConversation; }
        }

        /// <summary>
        /// 消息回调
        /// </summary>
        /// <param name="funcation_tag"></param>
        /// <param name="json_str"></param>
        public static void FuncationCallBack_MessageReceiveEvent(TIMCommCallbackUserData funcation_tag, string json_str)
        {
            // On error 80001, the message in old_message goes through the normal send path as
            // unsent and from self, with result false and code "80001", and is then forgotten. Any
            // other error only reaches SendAvChatMessage, which tells the presentation window for
            // private live groups, and keeps old_message.
            if (json_str.Contains("ERROR_CODE"))
            {
                if (json_str.Contains("80001"))
                {
                    TipManager.Tips("消息包含敏感词汇,发送失败!");

                    old_message.message_status = TIMMsgStatus.tim_unsend;
                    old_message.message_is_from_self = true;
                    SendMessage(old_message, false, "80001");
                    old_message = null;
                }
                else
                {
                    SendAvChatMessage(old_message, false, "");
                }
                return;
            }
            switch (funcation_tag)
            {
                case TIMCommCallbackUserData.TIMMsgSendNewMsg:
                    var msgSend = NewtonJson.DeserializeObject<TIMSDK.Message>(json_str);
                    SendMessage(msgSend);
                    break;

                case TIMCommCallbackUserData.TIMMsgGetMessageList:
                    var message_list = NewtonJson.DeserializeObject<List<TIMSDK.Message>>(json_str);
                    GetConversationMessageList(message_list);
                    break;

                case TIMCommCallbackUserData.TIMMsgRevoke:
                    break;

                // The unread count is cleared on whichever conversation is selected when this
                // answer arrives.
                case TIMCommCallbackUserData.TIMMsgReportReaded:
                    if (selectedConversation != null)
                    {
                        selectedConversation.messageCount = 0;
                    }
                    break;

                // Deleting a conversation forgets the kept message.
                case TIMCommCallbackUserData.TIMDeleteConv:
                    old_message = null;
                    break;

                case TIMCommCallbackUserData.TIMMsgBatchSend:
                    var batch_result_list = NewtonJson.DeserializeObject<List<MsgBatchSendResult>>(json_str);
                    SendBatchMessage(batch_result_list);
                    break;
            }
        }

        /// <summary>
        /// 记录老消息  用于消息自动发送
        /// </summary>
        public static TIMSDK.Message old_message { get; set; }

        /// <summary>
        /// 发送对话新消息
        /// </summary>
        /// <param name="message"></param>
        private static void SendMessage(TIMSDK.Message message, bool result = true, string resultCode = "")
        {
            if (message == null)
            {
                return;
            }

            // The presentation-window check runs before the list lookup, so a message for a
            // conversation that is not listed still reaches it.
            SendAvChatMessage(message, result, resultCode);

            //确定对话是否存在
            var conv = ChartControlManager.GetConversationByTimID(message.message_conv_id);
            // For a conversation that is not listed, nothing else changes.
            if (conv == null)
            {
                return;
            }

            //改变对话的消息;
            ChartControlManager.UpdateConversationLastMessage(conv, message);

            //对话排序
            ChartControlManager.SortWhithOpConversation(IMVM.Instance.ConversationDataItem.ToList(), false);

            //如果没有选中，则把这个对话变为选中
            if (selectedConversation == null)
            {
                // The newly selected conversation is also the sent message's own, so the block
                // below appends the message to it.
                IMVM.Instance.SelectedConversation = conv;
                IMVM.Instance.SelectedConversation.isChecked = true;
            }
            //选中是同一个对话就显示

            if (selectedConversation != null && conv.id == selectedConversation.id)
            {
                if (IMVM.Instance.MessageDataItem.Count != 0)
                {
                    TIMSDK.Message last_msg = IMVM.Instance.MessageDataItem.Last();
                    if (last_msg != null)
                    {
                        // The gap is measured from the last shown item to now, not to the new
                        // message. For example, last item at 10:00 and now 10:07 gives Floor(7.x)
                        // = 7 > 5, so a tip is added; at 10:05:30 it gives 5, so none is added.
                        var lastDateTime = TimeHelper.GetDateTime(Convert.ToDouble(last_msg.message_server_time.ToString()));
                        var ts = DateTime.Now - lastDateTime;
                        var totalMinutes = Math.Floor(Math.Abs(ts.TotalMinutes));
                        //消息间隔大于5分钟显示最近的事件
                        if (totalMinutes > 5)
                        {
                            // The tip row gets no server time and is placed just before the
                            // message, without sorting.
                            IMVM.Instance.MessageDataItem.Add(new TIMSDK.Message() { IsTip = true, TipContent = "刚刚" });
                        }
                    }
                }
                IMVM.Instance.MessageDataItem.Add(message);
                MessengerHelper.Send(HomeEvents.ScrollViewScollToEnd);
            }
        }

        /// <summary>
        /// 获取对话消息记录回调
        /// </summary>
        /// <param name="messageList"></param>
        private static void GetConversationMessageList(List<TIMSDK.Message> messageList)
        {
            if (messageList == null)
            {
                return;
            }
            if (messageList.Count == 0)
            {
                return;
            }

            List<string> id_array = new List<string>();

            List<TIMSDK.Message> list = new List<TIMSDK.Message>();

            // Messages with an empty sender are left out of the rebuilt list entirely.
            foreach (var message in messageList)
            {
                //这个地方现在是为了区分撤回消息 则添加消息发送人的值;
                if (!string.IsNullOrEmpty(message.message_sender))
                {
                    // The sender id is copied into the profile identifier, so a later profile
                    // answer can be matched to this message.
                    message.message_sender_profile.user_profile_identifier = message.message_sender;
                    // Find returns null when the id is absent, so each sender is added to id_array
                    // once.
                    if (string.IsNullOrEmpty(id_array.Find(e => e == message.message_sender_profile.user_profile_identifier)))
                    {
                        id_array.Add(message.message_sender_profile.user_profile_identifier);
                    }

                    //判断两条消息是否超过5分钟,超过五分钟显示 刚刚啊,多久前啊的消息;
                    if (message != messageList.First())
                    {
                        // The neighbour is the entry before this one in the original list, even
                        // when that entry was left out for having no sender.
                        int index = messageList.IndexOf(message);
                        TIMSDK.Message last_msg = messageList[index - 1];
                        if (last_msg != null)
                        {
                            var lastDateTime = TimeHelper.GetDateTime(Convert.ToDouble(last_msg.message_server_time.ToString()));
                            var ts = lastDateTime - TimeHelper.GetDateTime(Convert.ToDouble(message.message_server_time.ToString()));
                            var totalMinutes = Math.Floor(Math.Abs(ts.TotalMinutes));
                            // For example, neighbours at 12:00 and 12:07 give Floor(7) = 7 ≥ 5. A
                            // tip is added with GetTimeBefore of the neighbour's time, and its
                            // server time is this message's plus 1, so sorting places it right
                            // after this message.
                            if (totalMinutes >= 5)
                            {
                                list.Add(new TIMSDK.Message() { IsTip = true, TipContent = TimeHelper.GetTimeBefore(lastDateTime),message_sender_profile=Config.login_user,message_server_time=message.message_server_time+1});
                            }
                        }
                    }

                    list.Add(message);
                }
            }
            // Profiles are requested once for all distinct senders collected above.
            if (id_array.Count != 0)
            {
                //拿到消息发送者的UserProfile后对UI进行数据绑定
                ControlManager.TIMProfileGetUserProfileList(id_array);
            }
            // The sort is ascending by server time; tip rows rank by the time they were given.
            list.Sort((TIMSDK.Message a, TIMSDK.Message b) => a.message_server_time.CompareTo(b.message_server_time));
            ChartControlManager.UpdateConversationChartMessage(list);
            // The old collection is replaced, not refilled, after UpdateConversationChartMessage
            // has seen the sorted list.
            IMVM.Instance.MessageDataItem = new System.Collections.ObjectModel.ObservableCollection<TIMSDK.Message>(list);
            MessengerHelper.Send(HomeEvents.ScrollViewScollToEnd);

            if (selectedConversation != null)
            {
                // Reporting read here leads to the read answer, which zeroes the selected
                // conversation's unread count.
                ControlManager.TIMMsgReportReaded(selectedConversation.id, selectedConversation.convType);
            }
        }

        /// <summary>
        /// 发送批量消息回调;
        /// </summary>
        /// <param name="resultList"></param>
        private static void SendBatchMessage(List<MsgBatchSendResult> resultList)
        {
            if (resultList == null)
            {
                return;
            }
            // An empty result list changes nothing.
            if (resultList.Count == 0)
            {
                return;
            }
            foreach (var result in resultList)
            {
                //确定对话是否存在
                var conv = ChartControlManager.GetConversationByTimID(result.msg_batch_send_result_identifier);
                // Each result's identifier is looked up as a conversation id; recipients that are
                // not listed are skipped.
                if (conv != null)
                {
                    //改变对话的消息;
                    ChartControlManager.UpdateConversationLastMessage(conv, result.msg_batch_send_result_msg);

                    //对话排序
                    ChartControlManager.SortWhithOpConversation(IMVM.Instance.ConversationDataItem.ToList(), false);

                    //选中是同一个对话就显示
                    if (selectedConversation?.id == conv.id)
                    {
                        // The 5-minute tip rule matches SendMessage, but a batch result never
                        // selects a conversation and never goes to SendAvChatMessage.
                        if (IMVM.Instance.MessageDataItem.Count != 0)
                        {
                            TIMSDK.Message last_msg = IMVM.Instance.MessageDataItem.Last();
                            if (last_msg != null)
                            {
                                var lastDateTime = TimeHelper.GetDateTime(Convert.ToDouble(last_msg.message_server_time.ToString()));
                                var ts = DateTime.Now - lastDateTime;
                                var totalMinutes = Math.Floor(Math.Abs(ts.TotalMinutes));
                                //消息间隔大于5分钟显示最近的事件
                                if (totalMinutes > 5)
                                {
                                    IMVM.Instance.MessageDataItem.Add(new TIMSDK.Message() { IsTip = true, TipContent = "刚刚" });
                                }
                            }
                        }
                        IMVM.Instance.MessageDataItem.Add(result.msg_batch_send_result_msg);
                        MessengerHelper.Send(HomeEvents.ScrollViewScollToEnd);
                    }
                }
            }
        }

        /// <summary>
        /// 发送可视消息
        /// </summary>
        /// <param name="message"></param>
        public static void SendAvChatMessage(TIMSDK.Message message, bool result = true, string resultCode = "")
        {
            if (message == null)
            {
                return;
            }
            var conv = ChartControlManager.GetConversationByTimID(message.message_conv_id);
            // Only conversations tagged as private live groups are forwarded; every other
            // conversation returns with nothing sent.
            if (conv != null && conv.tag == TIMGroupType.tim_group_private_live)
            {
                SendMessage sendMessage = new SendMessage();
                sendMessage.result = result;
                sendMessage.resultCode = resultCode;
                sendMessage.id = message.message_conv_id;
                // Each text element overwrites content, so the last one wins. For example, text
                // "a", an image, then text "b" sends "b"; with no text element, content stays
                // unset.
                foreach (var Elem in message.message_elem_array)
                {
                    if (Elem.elem_type == TIMElemType.tim_text)
                    {
                        sendMessage.content = Elem.text_elem_content;
                    }
                }
                WindowMessageHelper.SendToDalviTraPresentation(WindowMessageType.SendMessage, sendMessage);
            }
        }
    }
}
