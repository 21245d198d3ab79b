/*
 * Turns conversation answers from the IM SDK into changes on the shared IMVM conversation list. A
 * create answer either selects a conversation that is already listed, or builds a new one, adds it
 * on the dispatcher thread and asks for user profile or group info for its id 200 ms later. A list
 * answer first adds a system-type entry when none came, then builds and sorts every conversation.
 * Only after that sort does it fetch profiles and group info and hook the new-message callback.
 * ActivelyCreate is shared with whoever starts a create and decides whether the new conversation
 * takes the selection.
 */
using System.Collections.Generic;
using System.Linq;
using TIMSDK;

namespace DalviTra
{
    public class ConversationReceiveController
    {
        /// <summary>
        /// Set before asking for a conversation to be created so the new conversation gets
        /// selected; it is cleared 200 ms after the next created conversation is added, or at once
        /// when the created conversation is already listed.
        /// </summary>
        public static bool ActivelyCreate = false;

        /// <summary>
        /// 对话回调
        /// </summary>
        /// <param name="funcation_tag"></param>
        /// <param name="json_str"></param>
        public static void FuncationCallBack_ConvReceiveEvent(TIMCommCallbackUserData funcation_tag, string json_str)
        {
            // This is a plain substring test on the raw JSON, so an error reply for any tag is
            // dropped without telling the user.
            if (json_str.Contains("ERROR_CODE"))
            {
                return;
            }
            switch (funcation_tag)
            {
                case TIMCommCallbackUserData.TIMCreateConv:
                    var conv_info = NewtonJson.DeserializeObject<TIMSDK.ConvInfo>(json_str);
                    CreateConversation(conv_info);
                    // The change notice is raised right after CreateConversation returns, while
                    // the add to the collection may still be waiting on the dispatcher.
                    RefreshData();
                    break;

                // Nothing is removed from the list here; only the change notice for the bound
                // collection is raised.
                case TIMCommCallbackUserData.TIMDeleteConv:
                   
                    RefreshData();
                    break;

                case TIMCommCallbackUserData.TIMGetConvList:
                    var convInfo_list = NewtonJson.DeserializeObject<List<TIMSDK.ConvInfo>>(json_str);
                    GetConversationList(convInfo_list);
                    break;
            }
        }

        /// <summary>
        /// Raises PropertyChanged for ConversationDataItem on the shared IMVM, so bound views read
        /// the collection again.
        /// </summary>
        private static void RefreshData()
        {
            IMVM.Instance.RaisePropertyChanged("ConversationDataItem");
        }

        /// <summary>
        /// 创建本地对话
        /// </summary>
        /// <param name="convInfo"></param>
        public static void CreateConversation(ConvInfo convInfo)
        {
            // A null result changes nothing, and ActivelyCreate keeps its value until a later
            // create answer clears it.
            if (convInfo == null)
            {
                return;
            }
            // When the conversation is already listed, it is selected, checked and re-sorted, and
            // ActivelyCreate is cleared at once; no profile or group info is requested.
            var conversation = ChartControlManager.GetConversationByTimID(convInfo.conv_id);
            if (conversation != null)
            {
                IMVM.Instance.SelectedConversation = conversation;
                conversation.isChecked = true;
                ChartControlManager.SortWhithOpConversation(IMVM.Instance.ConversationDataItem.ToList(), false);
                ActivelyCreate = false;
                return;
            }
            List<string> user_id_array = new List<string>();
            List<string> group_id_array = new List<string>();
            // The id goes into one of the two lists according to its type; a system conversation
            // goes into neither, so the delayed lookup sends nothing for it.
            if (convInfo.conv_type == TIMConvType.tim_c2c)
            {
                user_id_array.Add(convInfo.conv_id);
            }
            if (convInfo.conv_type == TIMConvType.tim_group)
            {
                group_id_array.Add(convInfo.conv_id);
            }
            var conv = ChartControlManager.CreateConversation(convInfo);
            // A conversation with no last message is stamped with the current time, so it has a
            // message time when it is sorted.
            if (string.IsNullOrEmpty(conv.lastMessage))
            {
                conv.lastmessageObj.message_server_time = TimeHelper.GetTimeStamp();
            }
            // The collection is bound to the UI, so it is changed only on the dispatcher thread.
            // An earlier create answer for the same id may have added it by then.
            DispatcherHelper.BeginInvoke(() =>
            {
                if (ChartControlManager.GetConversationByTimID(conv.id) != null)
                {
                    return;
                }
                IMVM.Instance.ConversationDataItem.Add(conv);
                // Only when ActivelyCreate is set does the new conversation take over the
                // selection. A create sent by ReceiveNewMsgController leaves ActivelyCreate as it
                // is, so if nothing set it, the conversation is added without changing the
                // selection.
                if (ActivelyCreate == true)
                {
                    ChartControlManager.ClearConvsersationSelected();
                    IMVM.Instance.SelectedConversation = conv;
                    conv.isChecked = true;
                }
                ChartControlManager.SortWhithOpConversation(IMVM.Instance.ConversationDataItem.ToList(), false);
                IMVM.Instance.CheckConversationEmpty();
            });
            // After 200 ms, profile or group details are requested for the new id. ActivelyCreate
            // is then cleared, so a later create takes the selection only if it is set again.
            TimerHelper.Deley(200, () =>
            {
                if (user_id_array.Count != 0)
                {
                    ControlManager.TIMProfileGetUserProfileList(user_id_array);
                }
                if (group_id_array.Count != 0)
                {
                    ControlManager.TIMGroupGetGroupInfoList(group_id_array);
                }
                ActivelyCreate = false;
            });
        }

        /// <summary>
        /// 获取对话列表
        /// </summary>
        /// <param name="convInfoList"></param>
        private static void GetConversationList(List<ConvInfo> convInfoList)
        {
            // With a null list, the method returns before the new-message callback is hooked.
            if (convInfoList == null)
            {
                return;
            }

            // This is a fresh local list, not the IMVM collection of the same name; it is only
            // handed to SortWhithOpConversation.
            List<Conversation> ConversationDataItem = new List<Conversation>();

            List<string> user_id_array = new List<string>();
            List<string> group_id_array = new List<string>();

            // Runs before the loop so that an added system entry is built into a Conversation too;
            // the caller's list is changed in place.
            CheckConvConversationList(convInfoList);

            foreach (var convInfo in convInfoList)
            {
                if (convInfo.conv_type == TIMConvType.tim_c2c)
                {
                    user_id_array.Add(convInfo.conv_id);
                }
                if (convInfo.conv_type == TIMConvType.tim_group)
                {
                    group_id_array.Add(convInfo.conv_id);
                }
                ConversationDataItem.Add(ChartControlManager.CreateConversation(convInfo));
            }
            // The profile and group lookups and the callback hook all wait for the sort's
            // completion action.
            ChartControlManager.SortWhithOpConversation(ConversationDataItem, false, () =>
            {
                IMVM.Instance.CheckConversationEmpty();
                TimerHelper.Deley(200, () =>
                {
                    if (user_id_array.Count != 0)
                    {
                        ControlManager.TIMProfileGetUserProfileList(user_id_array);
                    }
                    if (group_id_array.Count != 0)
                    {
                        ControlManager.TIMGroupGetGroupInfoList(group_id_array);
                    }
                });

                // Removing the handler before adding it keeps a single subscription when the list
                // is fetched again, for example after KickedOfflineController.ReLoginTIM asks for
                // it.
                ControlManager.TIMAddRecvNewMsgCallback();
                FuncationCallBack.ReceiveNewMsgEvent -= ReceiveNewMsgController.FuncationCallBack_ReceiveNewMsgEvent;
                FuncationCallBack.ReceiveNewMsgEvent += ReceiveNewMsgController.FuncationCallBack_ReceiveNewMsgEvent;
            });
        }

        /// <summary>
        /// 检测是否包含小助手对话,没有则加入
        /// </summary>
        /// <param name="convInfoList"></param>
        private static void CheckConvConversationList(List<ConvInfo> convInfoList)
        {
            // Only the type is checked, so one system entry with any id is enough to skip the
            // insert.
            var info = convInfoList.Find(e => e.conv_type == TIMConvType.tim_system);
            if (info == null)
            {
                ConvInfo inf = new ConvInfo()
                {
                    conv_id = "",
                    conv_type = TIMSDK.TIMConvType.tim_system
                };
                convInfoList.Add(inf);
            }
        }
    }
}
