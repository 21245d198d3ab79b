/*
 * Handles group answers from the IM SDK and applies them to the shared IMVM state around the
 * selected conversation. Error replies are dropped, except error 80001, which shows a tip.
 * Successful answers either start follow-up SDK requests or write results into IMVM. A created
 * group gets a conversation and a group_create message; a change refetches info or members.
 * Results written into IMVM include group names and faces on listed conversations, the member list
 * with the owner first, the owner and edit flags, and a short member strip. Several follow-ups run
 * on 300 to 500 ms timers and read the selected conversation when they fire, not when they were
 * scheduled.
 */
using System.Collections.Generic;
using System.Linq;
using TIMSDK;

namespace DalviTra
{
    public class GroupReceiveController
    {
        /// <summary>
        /// 当前登录用户信息
        /// </summary>
        private static UserProfile login_user_profile
        {
            // Read from Config on each access, so the nick name in the create message is the one
            // current when the timer fires.
            get { return Config.login_user; }
        }

        /// <summary>
        /// 选中对话
        /// </summary>
        private static Conversation selectedConversation
        {
            // Read on each access, so delayed calls act on whatever conversation is selected when
            // they run.
            get
            { return IMVM.Instance.SelectedConversation; }
        }

        public static void FuncationCallBack_GroupReceiveEvent(TIMCommCallbackUserData funcation_tag, string json_str)
        {
            if (json_str.Contains("ERROR_CODE"))
            {
                // Error 80001 is taken as a rejected group name; after a refused rename the title
                // typed in the view is put back to the name saved before the edit.
                if (json_str.Contains("80001"))
                {
                    TipManager.Tips("名称中包含敏感词汇,请重新输入!");
                    if (funcation_tag == TIMCommCallbackUserData.TIMGroupModifyGroupInfo)
                    {
                        IMVM.Instance.SelectedConversation.title = IMVM.Instance.old_conv_name;
                        IMVM.Instance.old_conv_name = string.Empty;
                    }
                }
                return;
            }
            switch (funcation_tag)
            {
                case TIMCommCallbackUserData.TIMGroupCreateGroup:
                    var result_group = NewtonJson.DeserializeObject<CreateGroupResult>(json_str);
                    CreateGroup(result_group);
                    break;

                case TIMCommCallbackUserData.TIMGroupModifyGroupInfo:
                    GroupModifyGroupInfo();
                    break;

                case TIMCommCallbackUserData.TIMGroupInviteMember:
                    GroupInviteMember();
                    break;

                case TIMCommCallbackUserData.TIMGroupDeleteMember:
                    var member_Infolist = NewtonJson.DeserializeObject<List<TIMSDK.GroupDeleteMemberResult>>(json_str);
                    GroupDeleteMember(member_Infolist);
                    break;

                case TIMCommCallbackUserData.TIMGroupGetGroupInfoList:
                    var getGroupInfo_list = NewtonJson.DeserializeObject<List<TIMSDK.GetGroupInfoResult>>(json_str);
                    GroupGetGroupInfoList(getGroupInfo_list);
                    break;

                case TIMCommCallbackUserData.TIMGroupGetMemberInfoList:
                    var member_infolist = NewtonJson.DeserializeObject<TIMSDK.GroupGetMemberInfoListResult>(json_str);
                    GroupGetMemberInfoList(member_infolist);
                    break;

                case TIMCommCallbackUserData.TIMGroupGetBannedList:
                    break;

                case TIMCommCallbackUserData.TIMGroupGetJoinedGroupList:
                    // Joined-group answers are used only while a search text is entered; otherwise
                    // the payload is not even deserialized.
                    if (!string.IsNullOrEmpty(IMVM.Instance.SearchText))
                    {
                        var detailInfo_list = NewtonJson.DeserializeObject<List<TIMSDK.GroupDetailInfo>>(json_str);
                        GroupGetJoinedGroupList(detailInfo_list);
                    }
                    break;
            }
        }

        /// <summary>
        /// 创建群组
        /// </summary>
        /// <param name="result"></param>
        private static void CreateGroup(CreateGroupResult result)
        {
            if (result == null)
            {
                return;
            }
            // The new group id is first turned into a conversation. 500 ms later, a custom element
            // is sent into it.
            ControlManager.TIMConvCreate(result.create_group_result_groupid, TIMConvType.tim_group);
            TimerHelper.Deley(500, () =>
            {
                // The custom data carries businessID "group_create" and the current user's nick
                // name as opUser, serialized to JSON.
                List<Elem> elemArray = new List<Elem>() { new Elem() { elem_type = TIMElemType.tim_custorm_elem, custom_elem_data = NewtonJson.SerializeObject(new CustomData() { businessID = "group_create", opUser = login_user_profile.user_profile_nick_name }) } };
                ControlManager.TIMMsgSendNewMsg(result.create_group_result_groupid, TIMConvType.tim_group, login_user_profile, elemArray);
            });
        }

        /// <summary>
        /// After a successful change, the selected group's info is fetched again so the title and
        /// face come from the server. The conversation is reported read, and the saved pre-edit
        /// name is cleared, the same as after a refused rename.
        /// </summary>
        private static void GroupModifyGroupInfo()
        {
            if (selectedConversation != null)
            {
                ControlManager.TIMGroupGetGroupInfoList(new List<string>() { selectedConversation.id });
                ControlManager.TIMMsgReportReaded(selectedConversation.id, selectedConversation.convType);
                IMVM.Instance.old_conv_name = string.Empty;
            }
        }

        private static void GroupInviteMember()
        {
            // Both member collections are emptied before the refetch, so the view holds no old
            // members until GroupGetMemberInfoList fills them again.
            IMVM.Instance.GroupContactDataItem.Clear();
            IMVM.Instance.TakeGroupContactDataItem.Clear();
            ControlManager.TIMGroupGetMemberInfoList(selectedConversation.id);
            // The read report waits 500 ms and uses the conversation selected at that time.
            TimerHelper.Deley(500, () =>
            {
                ControlManager.TIMMsgReportReaded(selectedConversation.id, selectedConversation.convType);
            });
        }

        private static void GroupDeleteMember(List<TIMSDK.GroupDeleteMemberResult> resultList)
        {
            if (resultList == null)
            {
                return;
            }
            // An empty result sends no read report either.
            if (resultList.Count == 0)
            {
                return;
            }

            foreach (var member_Info in resultList)
            {
                // Only members whose removal succeeded are taken out of the full list and the
                // short strip; failed entries leave both unchanged.
                if (member_Info.group_delete_member_result_result == TIMSDK.HandleGroupMemberResult.tim_group_modify_success)
                {
                    IMVM.Instance.GroupContactDataItem.Remove(ChartControlManager.GetContactByTimID(member_Info.group_delete_member_result_identifier));
                    IMVM.Instance.TakeGroupContactDataItem.Remove(ChartControlManager.GetContactTakeByTimID(member_Info.group_delete_member_result_identifier));
                }
            }
            TimerHelper.Deley(500, () =>
            {
                ControlManager.TIMMsgReportReaded(selectedConversation.id, selectedConversation.convType);
            });
        }

        private static void GroupGetGroupInfoList(List<GetGroupInfoResult> groupinfoList)
        {
            if (groupinfoList == null)
            {
                return;
            }
            if (groupinfoList.Count == 0)
            {
                return;
            }

            // After 300 ms, every listed conversation is matched by group id. Conversations
            // without a match keep their title, face and tag, and groups in the answer that are
            // not listed are ignored.
            TimerHelper.Deley(300, () =>
            {
                foreach (var conv in IMVM.Instance.ConversationDataItem)
                {
                    GetGroupInfoResult groupInfo = groupinfoList.Find(e => e.get_groups_info_result_info.group_detial_info_group_id == conv.id);
                    if (groupInfo != null)
                    {
                        conv.title = groupInfo.get_groups_info_result_info.group_detial_info_group_name;
                        conv.head_Image = groupInfo.get_groups_info_result_info.group_detial_info_face_url;
                        // The tag keeps the group type, which GroupGetMemberInfoList and
                        // MessageReceiveController compare with tim_public and
                        // tim_group_private_live.
                        conv.tag = groupInfo.get_groups_info_result_info.group_detial_info_group_type;
                    }
                }
            });
        }

        private static void GroupGetMemberInfoList(TIMSDK.GroupGetMemberInfoListResult result)
        {
            if (result == null)
            {
                return;
            }
            var contacts = new List<Contact>();
            var id_array = new List<string>();
            // id_array collects every member id, in the order of the answer, for the profile
            // request at the end.
            foreach (var member_Info in result.group_get_memeber_info_list_result_info_array)
            {
                Contact contact = new Contact();
                contact.id = member_Info.group_member_info_identifier;
                contact.GroupNameCard = member_Info.group_member_info_name_card;
                // Only the owner role sets ismain; any other role leaves it false.
                if (member_Info.group_member_info_member_role == TIMGroupMemberRole.tim_group_member_role_owner)
                {
                    contact.ismain = true;
                }
                contacts.Add(contact);
                id_array.Add(contact.id);
            }

            // The owner is moved to the head of the list; a group with no owner (its owner left)
            // keeps its order, and nobody in it counts as the owner.
            Contact mainContact = contacts.Find(e => e.ismain == true);
            if (mainContact != null)
            {
                contacts.Remove(mainContact);
                contacts.Insert(0, mainContact);
            }

            // When no owner is found, mainContact?.id is null, so a set login id doesn't match and
            // IsMain becomes false.
            if (mainContact?.id == Config.login_user_id)
            {
                IMVM.Instance.IsMain = true;
            }
            else
            {
                IMVM.Instance.IsMain = false;
            }

            //设置群信息权限：xchat的讨论组=仅管理员，本系统工作群=全员可设，兴趣群=仅管理员
            if (selectedConversation.tag == TIMGroupType.tim_public)
            {
                // In a public group, only the owner may edit; the else branch lets every member of
                // any other group type edit.
                if (mainContact?.id == Config.login_user_id)
                {
                    IMVM.Instance.IsCanEditGroup = true;
                }
                else
                {
                    IMVM.Instance.IsCanEditGroup = false;
                }
            }
            else
            {
                IMVM.Instance.IsCanEditGroup = true;
            }

            // A new ObservableCollection replaces the one GroupInviteMember cleared. MyContact is
            // the logged-in user's entry in it, or null when that user is not listed.
            IMVM.Instance.GroupContactDataItem = new System.Collections.ObjectModel.ObservableCollection<Contact>(contacts);
            IMVM.Instance.MyContact = IMVM.Instance.GroupContactDataItem.FirstOrDefault(e => e.id == Config.login_user_id);

            var currentContacts = new List<Contact>();
            //xchat的讨论组
            if (selectedConversation.tag == TIMGroupType.tim_public && IMVM.Instance.IsCanEditGroup)
            {
                // The strip shows at most seven tiles. For example, an editable group of 10 shows
                // the first six members (owner first) plus a Contact with type 1.
                currentContacts = IMVM.Instance.GroupContactDataItem.ToList().Take(6).ToList();
                currentContacts.Add(new Contact() { type = 1 });
            }
            if (selectedConversation.tag == TIMGroupType.tim_public && !IMVM.Instance.IsCanEditGroup)
            {
                // A public group the user can't edit shows the first seven members and no type-1
                // entry.
                currentContacts = IMVM.Instance.GroupContactDataItem.ToList().Take(7).ToList();
            }
            //本系统工作群
            if (selectedConversation.tag != TIMGroupType.tim_public)
            {
                currentContacts = IMVM.Instance.GroupContactDataItem.ToList().Take(6).ToList();
                currentContacts.Add(new Contact() { type = 1 });
            }

            IMVM.Instance.TakeGroupContactDataItem = new System.Collections.ObjectModel.ObservableCollection<Contact>(currentContacts);

            // Profiles for all members are requested after both collections are set.
            ControlManager.TIMProfileGetUserProfileList(id_array);
        }

        private static void GroupGetJoinedGroupList(List<GroupDetailInfo> groupdetailinfoList)
        {
            if (groupdetailinfoList == null)
            {
                return;
            }

            // The loading flag is set before the post and cleared in both the success and the
            // error callback.
            IMVM.Instance.IsShowLodingQueryContactPic = true;

            HttpHelper.Post(HttpParam.GetContactsInfo(), (result, response) =>
            {
                IMVM.Instance.IsShowLodingQueryContactPic = false;

                // The staff list from the response is stored before GetQueryContactData runs with
                // the joined groups; on error, neither happens.
                var userModels = response.GetListData<StaffInfoModel>();
                IMVM.Instance.StaffList = userModels;
                IMVM.Instance.GetQueryContactData(groupdetailinfoList);
            }, (err) =>
            {
                IMVM.Instance.IsShowLodingQueryContactPic = false;
            }, false, true);
        }
    }
}
