/*
 * Covers group work done through the staff picker and the confirm dialog: starting a one-to-one
 * chat or a group draft, editing the draft's members, the settings of an open group, quitting,
 * dissolving, and forwarding a message. Picker and Confirm are single shared instances, so
 * OpenPicker cancels any picker left over before it runs the action that opens a new one. Tests
 * tick staff by TimId, confirm, and then wait for the view model and the stubbed services to show
 * the result. Unique adds four hex characters from a new Guid, so each group can be told apart by
 * its title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;
using TIMSDK;
using Xunit;
using static DalviTra.Tests.Host;

namespace DalviTra.Tests
{
    /// <summary>
    /// Starting chats and groups through the staff picker, the group settings, quitting and
    /// dissolving through the confirm dialog, and forwarding.
    /// </summary>
    public class GroupTests
    {
        public GroupTests() => Start();

        private static AddPersonnelVM Picker => AddPersonnelVM.Instance;
        private static ConfirmDialogVM Confirm => ConfirmDialogVM.Instance;

        /// <summary>Runs what opens the picker and waits until it shows its list.</summary>
        private static void OpenPicker(Action open)
        {
            // Cancel runs first so that a picker left open by an earlier step is closed before the
            // next one opens.
            Picker.CancelClick.Execute(null);
            open();
            WaitUntil(() => Picker.IsShow);
        }

        private static void Tick(params string[] ids)
        {
            // Only listed ids that are present get ticked, and ids not in the list are skipped
            // silently. Nothing is ever unticked here.
            foreach (var item in Picker.StaffDataItem.Where(i => ids.Contains(i.Info.TimId)))
                item.IsChecked = true;
        }

        private static List<string> Ticked() => Picker.StaffDataItem.Where(i => i.IsChecked).Select(i => i.Info.TimId).ToList();

        /// <summary>
        /// For example, "设置" followed by the first four characters of a Guid written without
        /// hyphens.
        /// </summary>
        private static string Unique(string name) => name + Guid.NewGuid().ToString("N").Substring(0, 4);

        /// <summary>A group of two made on the service, shown in the list and opened.</summary>
        private static string OpenGroup(string owner, string other, string name, TIMGroupType type)
        {
            string group = TimServer.CreateGroup(owner, name, (int)type, other);
            // The first message always comes from whichever member is not me, so the group reaches
            // my list as an incoming chat.
            TimServer.SendText(owner == Me ? other : owner, group, 2, "hi");
            WaitUntil(() => Conv(group)?.title == name && Conv(group).tag == type);
            Open(Conv(group));
            // The member list must show the owner first, then the other member.
            WaitUntil(() => VM.GroupContactDataItem.Select(c => c.id).SequenceEqual(new[] { owner, other }));
            return group;
        }

        /// <summary>Creates the draft under a name the service refuses: the tip shows, and nothing throws.</summary>
        private static void CreateRefused()
        {
            Received.Clear();
            // A name containing a sensitive word. Creation must end in the tip alone, and Settle
            // lets any pending callbacks finish before the caller asserts.
            VM.CreateConversation.title = "违禁词测试群";
            VM.CreateGroupCommand.Execute(null);
            WaitUntil(() => Tips().Contains("名称中包含敏感词汇,请重新输入!"));
            Settle();
        }

        [Fact]
        public void StartChat_PickerHasMeTicked_OneOpensTheirChat_SeveralOpenANamedDraft_RefusedNameOnlyTips()
        {
            SignIn(Me); // anew: no chat open
            OpenPicker(() => VM.AddGroupChatCommand.Execute(null));
            // Two ticks make a group draft. Its refused creation leaves no chat selected.
            Tick("u1002", "u1003");
            Picker.ConfirmClick.Execute(null);
            CreateRefused();
            Assert.Null(VM.SelectedConversation);

            OpenPicker(() => VM.AddGroupChatCommand.Execute(null));
            Assert.Equal(SendMessageType.NULL, Picker.SendType);
            // A fresh picker has no send type and ticks only me. It lists every seeded person.
            Assert.Equal(new[] { Me }, Ticked());
            Assert.Equal(BackendServer.Seed.Count, Picker.StaffDataItem.Count);
            // With one person ticked besides me, their one-to-one chat opens instead of a draft.
            // The backend records 1007 as the first common contact.
            Tick("u1007");
            Picker.ConfirmClick.Execute(null);
            Assert.False(Picker.IsShow);
            WaitUntil(() => VM.SelectedConversation?.id == "u1007" && VM.SelectedConversation.convType == TIMConvType.C2C);
            Assert.False(VM.IsOpenGrouCreate);
            WaitUntil(() => BackendServer.GetCommonContacts(UserInfo.User.user_id).FirstOrDefault() == 1007);

            OpenPicker(() => VM.AddGroupChatCommand.Execute(null));
            Tick("u1002", "u1003", "u1004");
            Picker.ConfirmClick.Execute(null);
            Assert.True(VM.IsOpenGrouCreate);
            // "王明、李华、张伟、刘芳" has eleven characters: the first nine are kept.
            Assert.Equal("王明、李华、张伟、", VM.CreateConversation.title);
            // The draft lists me first, marked as main, and then the ticked people in order. The
            // first group type is selected by default.
            Assert.Equal(new[] { Me, "u1002", "u1003", "u1004" }, VM.GroupCreateContactDataItem.Select(c => c.id));
            Assert.True(VM.GroupCreateContactDataItem[0].ismain);
            Assert.Same(VM.GroupTypeDataItem[0], VM.SelectedCreateConversationData);
            Assert.Equal(VM.GroupTypeDataItem[0].Type, VM.CreateConversation.tag);
            string title = VM.SelectedConversation.title;
            // A refused creation leaves the chat already open, u1007, selected and its title
            // unchanged.
            CreateRefused();
            Assert.Equal("u1007", VM.SelectedConversation.id);
            Assert.Equal(title, VM.SelectedConversation.title);
        }

        [Fact]
        public void Draft_PickerReplacesMembers_KickRemovesOne_SeeAll_CreateMakesTheGroupWithCreatorTip()
        {
            OpenPicker(() => VM.AddGroupChatCommand.Execute(null));
            Tick("u1002", "u1003");
            Picker.ConfirmClick.Execute(null);
            Assert.True(VM.IsOpenGrouCreate);

            // The member picker for a draft has the CreateGroup type and starts with the draft's
            // current members ticked.
            OpenPicker(() => VM.AddCreateGroupMembersCommand.Execute(null));
            Assert.Equal(SendMessageType.CreateGroup, Picker.SendType);
            Assert.Equal(new[] { Me, "u1002", "u1003" }, Ticked());
            // After unticking u1002 and ticking u1004 and u1005, the draft's members are replaced
            // by the new set, with me still first and main.
            Picker.StaffDataItem.First(i => i.Info.TimId == "u1002").IsChecked = false;
            Tick("u1004", "u1005");
            Picker.ConfirmClick.Execute(null);
            Assert.Equal(new[] { Me, "u1003", "u1004", "u1005" }, VM.GroupCreateContactDataItem.Select(c => c.id));
            Assert.True(VM.GroupCreateContactDataItem[0].ismain);
            Assert.Equal(5, VM.TakeCreateGroupContactDataItem.Count);

            // Index 2 is u1004. Kicking it removes u1004 from both the draft list and the shorter
            // list.
            VM.KickOutCreateGroupCommand.Execute(VM.GroupCreateContactDataItem[2]);
            Assert.Equal(new[] { Me, "u1003", "u1005" }, VM.GroupCreateContactDataItem.Select(c => c.id));
            Assert.DoesNotContain(VM.TakeCreateGroupContactDataItem, c => c.id == "u1004");
            VM.CheckCreateGroupAllMembersCommand.Execute(null);
            Assert.True(VM.IsShowCreateMember);

            string name = Unique("建群");
            VM.CreateConversation.title = name;
            // Picking the second group type makes the group TIM_GROUP_LIVE, as checked below.
            VM.SelectedCreateConversationData = VM.GroupTypeDataItem[1];
            VM.CreateGroupCommand.Execute(null);
            Assert.False(VM.IsOpenGrouCreate);
            WaitUntil(() => VM.ConversationDataItem.Any(c => c.title == name && c.lastMessage != null));
            var conv = VM.ConversationDataItem.First(c => c.title == name);
            // The new group's preview starts with the tip naming its creator.
            Assert.StartsWith("\"王明\" 发起了群聊", conv.lastMessage);
            Assert.Equal(TIMGroupType.TIM_GROUP_LIVE, conv.tag);
            Assert.Equal(new[] { Me, "u1003", "u1005" }.OrderBy(x => x), TimServer.GroupMembers(conv.id).OrderBy(x => x));
        }

        [Fact]
        public void OwnGroupSettings_OwnerFirst_RenameRefusesSensitive_NameCard_InviteLiveThroughBackend_Kick()
        {
            string name = Unique("设置");
            string group = OpenGroup(Me, "u1002", name, TIMGroupType.LIVE_GROUP);
            VM.ShowGroupMoreCommand.Execute(null);
            Assert.True(VM.IsOpenGrouMore);
            Assert.Equal(Me, VM.GroupContactDataItem[0].id);
            Assert.True(VM.IsMain);
            Assert.True(VM.IsCanEditGroup);

            Settle(); // the group info asked for above puts the title back when it lands
            // The view calls SaveGroupInfo_Name before it commits the edited title.
            Received.Clear();
            // The refused name shows the tip. Both the chat title and the service keep the old
            // name. The accepted name then reaches the service.
            VM.SaveGroupInfo_Name();
            Conv(group).title = "违禁群名";
            WaitUntil(() => Tips().Contains("名称中包含敏感词汇,请重新输入!"));
            Assert.Equal(name, Conv(group).title);
            Assert.Equal(name, TimServer.GroupName(group));
            VM.SaveGroupInfo_Name();
            Conv(group).title = name + "改";
            WaitUntil(() => TimServer.GroupName(group) == name + "改");
            Settle();

            var me = VM.MyContact;
            // The name card is set on MyContact and saved. After the member list reloads, a new
            // MyContact object carries the name card.
            me.GroupNameCard = "群主名片";
            VM.SaveMyGroupInfo_NickName();
            Settle();
            ControlManager.TIMGroupGetMemberInfoList(group);
            WaitUntil(() => VM.MyContact != me);
            Assert.Equal("群主名片", VM.MyContact.GroupNameCard);

            // Inviting to a LIVE_GROUP must make exactly one im/group/live/member/add backend
            // call, and the picker opens with the current members ticked.
            int adds = BackendServer.Calls.Count(c => c == "im/group/live/member/add");
            OpenPicker(() => VM.AddGroupMembersCommand.Execute(null));
            Assert.Equal(SendMessageType.GroupInvite, Picker.SendType);
            Assert.Equal(new[] { Me, "u1002" }, Ticked());
            Tick("u1003");
            Picker.ConfirmClick.Execute(null);
            WaitUntil(() => VM.GroupContactDataItem.Any(c => c.id == "u1003"));
            Assert.Contains("u1003", TimServer.GroupMembers(group));
            Assert.Equal(adds + 1, BackendServer.Calls.Count(c => c == "im/group/live/member/add"));

            // Kicking removes the member from the view and from the service.
            VM.KickOutGroupCommand.Execute(VM.GroupContactDataItem.First(c => c.id == "u1002"));
            WaitUntil(() => VM.GroupContactDataItem.All(c => c.id != "u1002"));
            Assert.DoesNotContain("u1002", TimServer.GroupMembers(group));
        }

        [Fact]
        public void QuitAndDisband_AskFirst_CancelKeepsTheGroup_ConfirmLeavesOrDissolves()
        {
            // Someone else's discussion group: owner first, no editing.
            string group = OpenGroup("u1002", Me, Unique("讨论"), TIMGroupType.tim_public);
            Assert.Equal("u1002", VM.GroupContactDataItem[0].id);
            Assert.False(VM.IsMain);
            Assert.False(VM.IsCanEditGroup);
            Received.Clear();
            VM.ChangeGroupHeadImageCommand.Execute(null);
            Assert.Equal(new[] { "非群主或管理员不能修改群头像" }, Tips());

            // Quitting asks first. Cancel closes the dialog and keeps the group both in my list
            // and on the service.
            VM.QuiteGroupCommand.Execute(null);
            Assert.True(Confirm.IsShow);
            Assert.Equal("您确定要退出该群吗?", Confirm.Text);
            Confirm.CancelCommand.Execute(null);
            Assert.False(Confirm.IsShow);
            Settle();
            Assert.NotNull(Conv(group));
            Assert.Contains(Me, TimServer.GroupMembers(group));
            // Confirming makes me leave the group on the service. The chat is removed and nothing
            // stays selected.
            VM.QuiteGroupCommand.Execute(null);
            Confirm.ConfirmCommand.Execute(null);
            Assert.False(Confirm.IsShow);
            WaitUntil(() => !TimServer.GroupMembers(group).Contains(Me));
            Assert.Null(Conv(group));
            Assert.Null(VM.SelectedConversation);

            // Dissolving my own group also asks first. Confirming makes one im/group/dismiss
            // backend call and deletes the group on the service.
            int dismissals = BackendServer.Calls.Count(c => c == "im/group/dismiss");
            string mine = OpenGroup(Me, "u1003", Unique("解散"), TIMGroupType.TIM_GROUP_RESEARCH);
            VM.DisbandGroupCommand.Execute(null);
            Assert.Equal("您确定要解散该群吗?", Confirm.Text);
            Confirm.CancelCommand.Execute(null);
            Settle();
            Assert.NotNull(TimServer.GroupName(mine));
            Assert.NotNull(Conv(mine));
            VM.DisbandGroupCommand.Execute(null);
            Confirm.ConfirmCommand.Execute(null);
            WaitUntil(() => Conv(mine) == null);
            Assert.Null(TimServer.GroupName(mine));
            Assert.Equal(dismissals + 1, BackendServer.Calls.Count(c => c == "im/group/dismiss"));
        }

        [Fact]
        public void Forward_GoesToEachPickedPersonButMeInBatchesOf20_CreatesTheirChats_AndTips()
        {
            string text = Unique("转发");
            string source = NewUser("来源");
            TimServer.SendText(source, Me, 1, text);
            WaitUntil(() => Conv(source) != null);
            Open(Conv(source));
            WaitUntil(() => VM.MessageDataItem.Any(m => !m.IsTip && m.message_elem_array[0].text_elem_content == text));
            // As the message menu's "转发" does.
            var msg = fastJSON.JSON.DeepCopy(VM.MessageDataItem.First(m => !m.IsTip && m.message_elem_array[0].text_elem_content == text));
            // The copy is marked as sent by me, with the signed-in profile.
            msg.message_sender = Me;
            msg.message_sender_profile = Config.login_user;

            // The forward picker starts with nothing ticked.
            OpenPicker(() => Picker.Show(SendMessageType.PersonForward, new List<Message>() { msg }));
            Assert.Empty(Ticked());
            // Twenty-one people besides me, so two batches.
            var others = Enumerable.Range(0, 21).Select(i => NewUser("收件" + i)).ToList();
            foreach (var id in others)
                Picker.StaffDataItem.Add(new PersonnelItem() { Info = new TIMPersonnelInfoModel() { TimId = id, Name = id } });
            // Me is ticked too, but it gets no forward: no chat with myself appears.
            Tick(others.Append(Me).ToArray());

            var batches = new List<int>();
            // Records how many results each batch-send callback carries.
            Action<TIMCommCallbackUserData, string> onBatch = (tag, json) =>
            {
                if (tag == TIMCommCallbackUserData.TIMMsgBatchSend)
                    batches.Add(NewtonJson.DeserializeObject<List<MsgBatchSendResult>>(json).Count);
            };
            // The handler is detached in finally, so it stops counting once this test is done.
            FuncationCallBack.MessageReceiveEvent += onBatch;
            try
            {
                Received.Clear();
                Picker.ConfirmClick.Execute(null);
                Assert.False(Picker.IsShow);
                WaitUntil(() => Tips().Contains("已转发") && batches.Count == 2);
            }
            finally
            {
                FuncationCallBack.MessageReceiveEvent -= onBatch;
            }
            // Twenty-one recipients give batches of 20 and 1. Each recipient has the text in their
            // history and a chat in my list.
            Assert.Equal(new[] { 20, 1 }, batches);
            foreach (var id in others)
            {
                Assert.Contains(text, TimServer.HistoryTexts(Me, id));
                Assert.NotNull(Conv(id));
            }
            Assert.Null(Conv(Me));
        }
    }
}
