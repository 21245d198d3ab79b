/*
 * Tests of sign-in, sign-out and window requests that drive the IM view model through the shared
 * Host. Each test's constructor calls Start, which signs the seeded user in if needed and drains
 * work left over from the previous test, so every test begins signed in with RenewToken true.
 * Tests cause events through the stub IM server, the messenger or the presentation-window channel,
 * pump the UI queue with WaitUntil or Settle, and then assert on view-model state and on the host
 * events collected in Received.
 */
using System.Collections.Generic;
using System.Linq;
using Stubs;
using TIMSDK;
using Xunit;
using static DalviTra.Tests.Host;

namespace DalviTra.Tests
{
    /// <summary>
    /// Re-login, sign-out, the presentation window's requests, the live page and the host's window events.
    /// </summary>
    public class SessionTests
    {
        /// <summary>
        /// A test that signs out or sets RenewToken to false leaves the next test signed in again,
        /// because the constructor runs before every test.
        /// </summary>
        public SessionTests() => Start();

        /// <summary>
        /// Equals on the boxed id matches both the type and the value, so an id never matches a
        /// member of a different enum that has the same number.
        /// </summary>
        private static bool Got(object id) => Received.Any(m => id.Equals(m.msgId));

        [Fact]
        public void KickedOffline_RenewsTokenSignsInAgainAndHandlesEachMessageOnce()
        {
            string peer = NewUser("同事");
            TimServer.SendText(peer, Me, 1, "一");
            WaitUntil(() => Conv(peer) != null);
            Open(Conv(peer));

            // Clearing first means Got only sees events raised by this kick, not events from the
            // sign-in in Start.
            Received.Clear();
            TimServer.KickOffline(Me);
            WaitUntil(() => Got(WindowMessageType.TimReLoginSuccess) && TimServer.CurrentUser == Me && VM.IsTimLogin);
            // After the re-login, the selection is dropped and the message pane must stay empty,
            // while the conversation itself is still listed.
            WaitUntil(() => VM.SelectedConversation == null && Conv(peer) != null);
            Settle(1000);
            Assert.Empty(VM.MessageDataItem);

            // The count must rise by exactly one. A message handled twice after the re-login would
            // raise it by two.
            long before = Conv(peer).messageCount;
            TimServer.SendText(peer, Me, 1, "二");
            WaitUntil(() => Conv(peer).lastMessage == "二");
            Settle();
            Assert.Equal(before + 1, Conv(peer).messageCount);

            // With the token refused, the kick must leave the user signed out, with no re-login
            // event sent.
            RenewToken = false;
            Received.Clear();
            TimServer.KickOffline(Me);
            Settle(1500);
            Assert.False(VM.IsTimLogin);
            Assert.Null(TimServer.CurrentUser);
            Assert.False(Got(WindowMessageType.TimReLoginSuccess));

            RenewToken = true;
            // While signed out, opening the search pop-up must start a fresh login.
            VM.OpenSearchPopUpCommand.Execute(null);
            WaitUntil(() => TimServer.CurrentUser == Me && VM.IsTimLogin && Got(WindowMessageType.TimReLoginSuccess));
        }

        [Fact]
        public void SignOut_ClosesPopupsSignsOutClearsAndDetaches_ThenDoesNothing()
        {
            // Setting the flag lets the test check that sign-out closes the popup.
            VM.IsOpenGrouMore = true;
            SignOut();
            Assert.False(VM.IsOpenGrouMore);
            Assert.Null(TimServer.CurrentUser);
            Assert.Empty(VM.ConversationDataItem);
            Assert.Null(VM.SelectedConversation);

            // Signed in behind the plug-in's back: its handlers are off, so nothing loads.
            TimNative.Login(Me, "sig", (c, d, j, u) => { }, null);
            // The plug-in's handlers are detached, so asking for the list directly must add
            // nothing.
            ControlManager.TIMConvGetConvList();
            Settle();
            Assert.Empty(VM.ConversationDataItem);
            TimNative.Logout((c, d, j, u) => { }, null);

            // A second destroy request made after sign-out must raise no TimTryDestory event.
            Received.Clear();
            WindowMessageHelper.SendToDalviTraPresentation(WindowMessageType.TimDestoryForward, null);
            Settle();
            Assert.False(Got(HomeEvents.TimTryDestory));
        }

        [Fact]
        public void PresentationWindow_JoinsGroupSendsTextAndHearsTheLiveClass()
        {
            string teacher = NewUser("主讲");
            string group = TimServer.CreateGroup(teacher, "直播课堂", 6);
            Received.Clear();
            WindowMessageHelper.SendToDalviTraPresentation(WindowMessageType.RequestJoinGroup, group);
            // Single is called with no wait, so the join result must be posted during the send
            // call itself, and only once.
            var result = Received.Single(m => WindowMessageType.RequestJoinGroupResult.Equals(m.msgId));
            Assert.True((bool)result.data);
            Assert.Equal(group, result.tag);
            WaitUntil(() => TimServer.GroupMembers(group).Contains(Me));

            TimServer.SendText(teacher, group, 2, "欢迎");
            // The group was created with type 6, so the conversation is tagged LIVE_GROUP. The
            // next text must then reach the presentation window as ReceiveMessage.
            WaitUntil(() => Conv(group)?.tag == TIMGroupType.LIVE_GROUP);
            TimServer.SendText(teacher, group, 2, "开始上课");
            WaitUntil(() => Received.Any(m => WindowMessageType.ReceiveMessage.Equals(m.msgId)
                && ((Message)m.data).message_elem_array[0].text_elem_content == "开始上课"));

            // The text is trimmed before it is sent. The blank text is not sent at all, and the
            // text with a sensitive word fails with code 80001, so the history holds three texts.
            WindowMessageHelper.SendToDalviTraPresentation(WindowMessageType.goUrlLaunch, "  举手 ", group);
            WaitUntil(() => Received.Any(m => m.data is SendMessage s && s.content == "举手" && s.result && s.id == group));
            WindowMessageHelper.SendToDalviTraPresentation(WindowMessageType.goUrlLaunch, "  ", group);
            WindowMessageHelper.SendToDalviTraPresentation(WindowMessageType.goUrlLaunch, "有敏感词", group);
            WaitUntil(() => Received.Any(m => m.data is SendMessage s && !s.result && s.resultCode == "80001"));
            Assert.Equal(new[] { "欢迎", "开始上课", "举手" }, TimServer.HistoryTexts(Me, group));
        }

        [Fact]
        public void LivePage_GetsMembersAndTheGroupIdOfALiveGroupOnly()
        {
            string teacher = NewUser("班主任");
            string live = TimServer.CreateGroup(teacher, "直播群", 6, Me);
            string research = TimServer.CreateGroup(teacher, "教研群", 5, Me);
            foreach (var id in new[] { live, research })
            {
                TimServer.SendText(teacher, id, 2, "好");
                // The wait lasts until the tag has moved past tim_public, so Open sees the group's
                // real type.
                WaitUntil(() => Conv(id) != null && Conv(id).tag != TIMGroupType.tim_public);
            }
            var pages = new List<Dictionary<string, dynamic>>();
            foreach (var id in new[] { live, research })
            {
                Open(Conv(id));
                Received.Clear();
                VM.ToLivePageCommand.Execute(null);
                // Single requires exactly one OpenLivePage event per command.
                pages.Add((Dictionary<string, dynamic>)Received.Single(m => HomeEvents.OpenLivePage.Equals(m.msgId)).data);
            }
            // The live group's page carries its id and two members, the teacher and Me. The type 5
            // group's page has no group id key.
            Assert.Equal(live, pages[0]["群组ID"]);
            Assert.Equal(2, ((IEnumerable<Contact>)pages[0]["群组人员"]).Count());
            Assert.False(pages[1].ContainsKey("群组ID"));
        }

        [Fact]
        public void WindowEvents_CloseThePopupsTheyName()
        {
            VM.IsOpenSearchPop = VM.IsOpenAddAction = true;
            // WindowShowChanged closes both popups, while Clear below closes only the search
            // popup.
            MessengerHelper.Send(CommonEvents.WindowShowChanged);
            Assert.False(VM.IsOpenSearchPop || VM.IsOpenAddAction);

            VM.IsOpenSearchPop = VM.IsOpenAddAction = true;
            MessengerHelper.Send(CommonEvents.Clear);
            Assert.False(VM.IsOpenSearchPop);
            Assert.True(VM.IsOpenAddAction);
        }
    }
}
