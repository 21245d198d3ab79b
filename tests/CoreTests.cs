/*
 * Checks the core chat flow of the view model against the stubbed chat service: signing in,
 * receiving messages into chat previews, opening a chat with its history, sending text, removing a
 * chat and reacting to group events. Each test begins with Start, sets up users, messages and
 * groups on TimServer, and waits with WaitUntil or Settle for the callbacks to reach the view
 * model before asserting. TimeOffset is set negative to date messages in the past, then set back
 * to 0 so later messages are current.
 */
using System.Linq;
using Stubs;
using TIMSDK;
using Xunit;
using static DalviTra.Tests.Host;

namespace DalviTra.Tests
{
    /// <summary>
    /// Sign in, receive, open, send, remove and the group events of the service.
    /// </summary>
    public class CoreTests
    {
        public CoreTests() => Start();

        [Fact]
        public void SignIn_LoadsProfileAndConversationsNewestFirst_AndRefusesUnknownUser()
        {
            string fresh = NewUser("新人");
            // A new user with no messages still gets one entry in the list, and the empty state is
            // shown.
            SignIn(fresh);
            Assert.Equal("新人", Config.login_user.user_profile_nick_name);
            Assert.Single(VM.ConversationDataItem);
            Assert.True(VM.IsShowConversationEmpty);

            string older = NewUser("老王"), newer = NewUser("小李");
            TimServer.TimeOffset = -600;
            TimServer.SendText(older, fresh, 1, "早");
            TimServer.TimeOffset = 0;
            TimServer.SendText(newer, fresh, 1, "晚");
            SignIn(fresh);
            // Real chats come newest first: newer, written at offset 0, comes before older,
            // written 600 back. The entry with an empty id stays last.
            Assert.Equal(new[] { newer, older, "" }, VM.ConversationDataItem.Select(c => c.id));
            Assert.False(VM.IsShowConversationEmpty);

            SignOut();
            // A sign-in request for a user the service does not know. After 1500 ms the view model
            // must not be signed in and must have no chats.
            MessengerHelper.Send(HomeEvents.TriggerIMLogin, "{\"sdk_app_id\":1,\"login_user_id\":\"nobody\",\"login_user_sig\":\"x\"}");
            Settle(1500);
            Assert.False(VM.IsTimLogin);
            Assert.Empty(VM.ConversationDataItem);
            // Detach the handlers of the refused attempt through the program's own sign-out.
            VM.IsTimLogin = true;
            SignOut();
        }

        [Fact]
        public void Receive_UpdatesPreviewAndUnread_AppendsWhenOpen_DropsLiveNotice()
        {
            string peer = NewUser("张老师");
            // The first message creates the chat, with that text as its preview and an unread
            // count of 1. The second message raises the count to 2.
            TimServer.SendText(peer, Me, 1, "第一条");
            WaitUntil(() => Conv(peer) != null);
            var conv = Conv(peer);
            Assert.Equal("第一条", conv.lastMessage);
            Assert.Equal(1, conv.messageCount);

            TimServer.SendText(peer, Me, 1, "第二条");
            WaitUntil(() => conv.lastMessage == "第二条");
            Assert.Equal(2, conv.messageCount);

            // With the count set by hand to 99, a new message updates the preview but leaves the
            // count at 99, as asserted.
            conv.messageCount = 99;
            TimServer.SendText(peer, Me, 1, "第三条");
            WaitUntil(() => conv.lastMessage == "第三条");
            Assert.Equal(99, conv.messageCount);

            // Three custom messages: a live notice, an empty body and a body that is not JSON.
            // None of them changes the preview, and the service history still holds only the three
            // texts.
            TimServer.SendCustom(peer, Me, 1, "{\"live_id\":42}");
            TimServer.SendCustom(peer, Me, 1, "");
            TimServer.SendCustom(peer, Me, 1, "不是JSON");
            Settle();
            Assert.Equal("第三条", conv.lastMessage);
            Assert.Equal(3, TimServer.HistoryTexts(Me, peer).Count);

            // While the chat is open, incoming messages are added to the message list as well.
            Open(conv);
            TimServer.SendText(peer, Me, 1, "打开时");
            WaitUntil(() => VM.MessageDataItem.Any(m => m.message_elem_array.Count > 0 && m.message_elem_array[0].text_elem_content == "打开时"));
            // The emoji in the text is replaced in the preview by the bracketed marker the assert
            // expects.
            TimServer.SendText(peer, Me, 1, "好的⭐");
            WaitUntil(() => conv.lastMessage == "好的[表情]");
            // A burst comes in one callback: each message of it shows; from someone new it makes one chat.
            TimServer.SendTexts(peer, Me, 1, "连发一", "连发二");
            WaitUntil(() => VM.MessageDataItem.Count(m => m.message_elem_array.FirstOrDefault()?.text_elem_content?.StartsWith("连发") == true) == 2);
            string other = NewUser("连发者");
            TimServer.SendTexts(other, Me, 1, "一", "二");
            WaitUntil(() => Conv(other)?.lastMessage == "二");
            Settle();
            Assert.Single(VM.ConversationDataItem, c => c.id == other);
        }

        [Fact]
        public void Open_ShowsHistoryInOrderWithTimeTipsAndNameCards_AndClearsUnread()
        {
            string a = NewUser("甲"), b = NewUser("乙");
            string group = TimServer.CreateGroup(a, "教研一组", 6, Me, b);
            TimServer.SetNameCard(group, b, "乙老师");
            // The messages are 20 seconds apart (-900 and -880), then 880 seconds later (0). Only
            // the jump before "三" gets a time tip, which gives the order 一, 二, tip, 三.
            TimServer.TimeOffset = -900;
            TimServer.SendText(a, group, 2, "一");
            WaitUntil(() => Conv(group)?.tag == TIMGroupType.LIVE_GROUP);
            TimServer.TimeOffset = -880;
            TimServer.SendText(b, group, 2, "二");
            TimServer.TimeOffset = 0;
            TimServer.SendText(a, group, 2, "三");
            WaitUntil(() => Conv(group).lastMessage == "三");
            var conv = Conv(group);
            Assert.True(conv.messageCount > 0);

            Open(conv);
            WaitUntil(() => VM.MessageDataItem.Count(m => !m.IsTip) >= 3);
            // This keeps normal messages plus tips without elements, which are the time tips.
            // Skipping to "一" ignores anything listed before the first message.
            var texts = VM.MessageDataItem.Where(m => !m.IsTip || m.message_elem_array.Count == 0)
                .Select(m => m.IsTip ? "tip" : m.message_elem_array[0].text_elem_content).ToList();
            Assert.Equal(new[] { "一", "二", "tip", "三" }, texts.Skip(texts.IndexOf("一")));
            // Sender b shows by the name card set for the group, not by nickname.
            Assert.Equal("乙老师", VM.MessageDataItem.First(m => !m.IsTip && m.message_sender == b).message_sender_profile.ShowName);
            // Opening the chat sets its unread count to 0.
            Assert.Equal(0, conv.messageCount);
        }

        [Fact]
        public void SendText_ShowsOnAnswer_SkipsBlank_MarksSensitiveAsUnsent()
        {
            string peer = NewUser("收信人");
            TimServer.SendText(peer, Me, 1, "在吗");
            WaitUntil(() => Conv(peer) != null);
            Open(Conv(peer));

            // The sent text appears as my own message once the service answers, and it becomes the
            // preview.
            VM.SendMessageCommand.Execute("你好");
            WaitUntil(() => Conv(peer).lastMessage == "你好");
            Assert.Contains(VM.MessageDataItem, m => m.message_is_from_self && m.message_elem_array[0].text_elem_content == "你好");

            // Blank text is not sent: the history keeps its two texts, the incoming one and the
            // one sent above.
            VM.SendMessageCommand.Execute("   ");
            Settle();
            Assert.Equal(2, TimServer.HistoryTexts(Me, peer).Count);

            Received.Clear();
            // A text with a sensitive word shows the failure tip and marks the last message
            // unsent. Nothing reaches the service history.
            VM.SendMessageCommand.Execute("这是敏感词");
            WaitUntil(() => Tips().Contains("消息包含敏感词汇,发送失败!"));
            Assert.Equal(TIMMsgStatus.tim_unsend, VM.MessageDataItem.Last().message_status);
            Assert.Equal(2, TimServer.HistoryTexts(Me, peer).Count);
        }

        [Fact]
        public void RemoveConversation_LeavesListAndService_ThenEmptyState()
        {
            string fresh = NewUser("独行"), peer = NewUser("来客");
            SignIn(fresh);
            TimServer.SendText(peer, fresh, 1, "hi");
            WaitUntil(() => Conv(peer) != null);
            Assert.False(VM.IsShowConversationEmpty);

            // Opened and removed at once: its history answers after it has left the list.
            VM.SelectedConversationCommand.Execute(Conv(peer));
            VM.CloseConversationCommand.Execute(Conv(peer));
            Settle();
            // The chat is gone from the list and from the service, and with no chats left the
            // empty state is back.
            Assert.Null(Conv(peer));
            Assert.False(TimServer.HasConversation(fresh, peer));
            Assert.True(VM.IsShowConversationEmpty);
        }

        [Fact]
        public void GroupEvents_ShowTipsAndUpdateMembersAndTitle_AndRemoveTheGroupWhenOut()
        {
            string owner = NewUser("群主"), quitter = NewUser("退者"), kicked = NewUser("被踢"), joiner = NewUser("新成员");
            // The owner plus three members, so the open chat lists four people.
            string group = TimServer.CreateGroup(owner, "备课群", 5, Me, quitter, kicked);
            TimServer.SendText(owner, group, 2, "开会");
            WaitUntil(() => Conv(group) != null);
            Open(Conv(group));
            WaitUntil(() => VM.GroupContactDataItem.Count == 4);

            TimServer.AddMembers(group, owner, joiner);
            // Each event shows a tip in the open chat. Quitting and kicking also remove the person
            // from the member list, and renaming changes the chat title.
            WaitUntil(() => VM.MessageDataItem.Any(m => m.TipContent == "\"群主\" 邀请 \"新成员\" 加入群组"));
            TimServer.QuitGroup(group, quitter);
            WaitUntil(() => VM.MessageDataItem.Any(m => m.TipContent == "\"退者\" 退出了群组"));
            Assert.DoesNotContain(VM.GroupContactDataItem, c => c.id == quitter);
            TimServer.KickMember(group, owner, kicked);
            WaitUntil(() => VM.MessageDataItem.Any(m => m.TipContent == "\"群主\" 将 \"被踢\"  踢出群组"));
            Assert.DoesNotContain(VM.GroupContactDataItem, c => c.id == kicked);
            TimServer.RenameGroup(group, owner, "新名字");
            WaitUntil(() => Conv(group).title == "新名字");

            TimServer.KickMember(group, owner, Me);
            WaitUntil(() => Conv(group) == null);

            // The owner of a work group has left it: its members show with no owner.
            string work = TimServer.CreateGroup(owner, "工作群", 1, Me, joiner);
            TimServer.SendText(owner, work, 2, "我先走了");
            WaitUntil(() => Conv(work)?.tag == TIMGroupType.TIM_GROUP_PRIVATE);
            TimServer.QuitGroup(work, owner);
            Open(Conv(work));
            // Only me and the joiner remain after the owner quits.
            WaitUntil(() => VM.GroupContactDataItem.Count == 2);

            string other = TimServer.CreateGroup(owner, "临时群", 5, Me);
            TimServer.SendText(owner, other, 2, "在");
            WaitUntil(() => Conv(other) != null);
            // Dismissing the group removes it from my list.
            TimServer.DismissGroup(other, owner);
            WaitUntil(() => Conv(other) == null);
        }
    }
}
