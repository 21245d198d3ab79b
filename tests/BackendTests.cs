/*
 * Drives the chat view model against stubbed chat and backend servers to check the jobs that call
 * the backend: pinning chats, staff and group search, the contact card, and opening a chat from an
 * outside event. Each test builds its scenario on the stubs (users, messages, pins, groups) and
 * triggers the view model through its commands or properties. It then waits with WaitUntil for the
 * asynchronous results and asserts both on the view model and on what the stubs recorded. The
 * constructor runs Start and then resets the backend stub, so recorded calls and pins begin from
 * that reset state in every test.
 */
using System.Linq;
using Stubs;
using TIMSDK;
using Xunit;
using static DalviTra.Tests.Host;

namespace DalviTra.Tests
{
    /// <summary>
    /// The jobs that go through the web backend: pins, search, the contact card and opening a chat
    /// from elsewhere.
    /// </summary>
    public class BackendTests
    {
        /// <summary>
        /// Pins and common contacts of the signed-in side are stored and read under the uid of the
        /// first seeded person.
        /// </summary>
        private static int MyUid => BackendServer.Seed[0].uid;

        public BackendTests()
        {
            Start();
            BackendServer.Reset();
        }

        /// <summary>
        /// Counts recorded backend calls whose path matches exactly. Tests compare a count taken
        /// before an action with one taken after, so earlier calls in the same test do not matter.
        /// </summary>
        private static int CallsTo(string path) => BackendServer.Calls.Count(c => c == path);

        [Fact]
        public void Pins_ComeFirstAtSignIn_ToggleReorders_AndASecondRequestInFlightDoesNothing()
        {
            string a = NewUser("置顶甲"), b = NewUser("置顶乙"), c = NewUser("普通丙"), d = NewUser("普通丁");
            // Each message is dated earlier than the next (-400, -300, -200, -100), so d is the
            // newest chat and a the oldest. Unpinned chats are expected newest first, d before c.
            TimServer.TimeOffset = -400; TimServer.SendText(a, Me, 1, "a");
            TimServer.TimeOffset = -300; TimServer.SendText(b, Me, 1, "b");
            TimServer.TimeOffset = -200; TimServer.SendText(c, Me, 1, "c");
            TimServer.TimeOffset = -100; TimServer.SendText(d, Me, 1, "d");
            TimServer.TimeOffset = 0;
            // The pins exist only on the backend before sign-in. After sign-in the asserts expect
            // them at the top, b before a, ahead of the unpinned d and c.
            BackendServer.SetPin(MyUid, a, 2, true);
            BackendServer.SetPin(MyUid, b, 2, true);

            SignIn(Me);
            var ids = VM.ConversationDataItem.Select(x => x.id).ToList();
            Assert.Equal(new[] { b, a }, ids.Take(2));
            Assert.True(ids.IndexOf(d) < ids.IndexOf(c));
            Assert.True(Conv(a).IsUpperTopConversation && !Conv(d).IsUpperTopConversation);

            Open(Conv(d));
            int before = CallsTo("im/top/update");
            // The toggle runs twice at once. The second run, made while the first request is still
            // in flight, must do nothing: only one im/top/update call is made, and d ends pinned
            // rather than pinned and unpinned again.
            VM.ChangeOpConversation.Execute(null);
            VM.ChangeOpConversation.Execute(null);
            // A chat that has just been pinned moves to the very front, ahead of the chats pinned
            // earlier.
            WaitUntil(() => VM.ConversationDataItem[0].id == d);
            Assert.Equal(new[] { d, b, a }, VM.ConversationDataItem.Take(3).Select(x => x.id));
            Assert.True(Conv(d).IsUpperTopConversation);
            Assert.Equal(before + 1, CallsTo("im/top/update"));
            Assert.Contains((d, 2), BackendServer.GetPins(MyUid));

            // A third toggle unpins d. It falls behind the two pins but stays ahead of c, because
            // its message is newer.
            VM.ChangeOpConversation.Execute(null);
            WaitUntil(() => !Conv(d).IsUpperTopConversation);
            ids = VM.ConversationDataItem.Select(x => x.id).ToList();
            Assert.Equal(new[] { b, a }, ids.Take(2));
            Assert.True(ids.IndexOf(d) > 1 && ids.IndexOf(d) < ids.IndexOf(c));
            Assert.DoesNotContain(BackendServer.GetPins(MyUid), p => p.chat_id == d);
        }

        [Fact]
        public void Search_FindsPeopleAndJoinedGroups_ShowsStates_ClearsAndOpensResults()
        {
            var li = BackendServer.Seed.First(p => p.real_name == "李华");
            var zhou = BackendServer.Seed.First(p => p.real_name == "周婷");
            // This group holds the search term in its name and has me as a member. The group on
            // the next line also matches the term but has only zhou added, so a search must list
            // the first group alone.
            string group = TimServer.CreateGroup(BackendServer.Seed[1].tim_uid, "李华读书会", 6, Me);
            TimServer.CreateGroup(BackendServer.Seed[1].tim_uid, "李华的另一群", 6, zhou.tim_uid);
            Settle();

            // The text is changed twice in quick succession. Only one organization/staff/list call
            // is expected for both edits.
            VM.SearchText = "李";
            VM.SearchText = "李华";
            WaitUntil(() => VM.ContactGroupDataItem?.Count > 0);
            Assert.Equal(new[] { li.tim_uid }, VM.ContactDataItem.Select(x => x.id));
            Assert.Equal(new[] { group }, VM.ContactGroupDataItem.Select(x => x.id));
            // The centre border shows while both people and groups are listed, and is off in the
            // zhou search, which finds no groups.
            Assert.True(VM.IsShowSearchCenterBorder);
            Assert.False(VM.IsShowSearchNoData);
            Assert.Equal(1, CallsTo("organization/staff/list"));

            VM.SearchText = zhou.real_name;
            WaitUntil(() => VM.ContactGroupDataItem.Count == 0);
            Assert.Equal(new[] { zhou.tim_uid }, VM.ContactDataItem.Select(x => x.id));
            Assert.False(VM.IsShowSearchCenterBorder);
            Assert.False(VM.IsShowSearchNoData);

            // A term that matches nothing turns on the no-data state and empties the people list.
            VM.SearchText = "查无此人";
            WaitUntil(() => VM.IsShowSearchNoData);
            Assert.Empty(VM.ContactDataItem);

            VM.SearchText = zhou.real_name;
            WaitUntil(() => VM.ContactDataItem.Count == 1);
            // Clearing the text empties both result lists.
            VM.SearchText = "";
            WaitUntil(() => VM.ContactDataItem.Count == 0);
            Assert.Empty(VM.ContactGroupDataItem);

            VM.SearchText = zhou.real_name;
            WaitUntil(() => VM.ContactDataItem.Count == 1);
            // After Forget, picking the result must still open zhou's chat and leave that
            // conversation on the service. Picking a result also clears the search text.
            Forget(zhou.tim_uid);
            VM.CheckConversationCommand.Execute(VM.ContactDataItem[0]);
            WaitUntil(() => VM.SelectedConversation?.id == zhou.tim_uid);
            Assert.True(TimServer.HasConversation(Me, zhou.tim_uid));
            Assert.Equal("", VM.SearchText);

            VM.SearchText = "李华";
            WaitUntil(() => VM.ContactGroupDataItem?.Count > 0);
            // The list reloads (as at sign-in) while the group is asked for, so it is listed when created.
            ControlManager.TIMConvGetConvList();
            VM.CheckConversationCommand.Execute(VM.ContactGroupDataItem[0]);
            WaitUntil(() => VM.SelectedConversation?.id == group);
            // The group shows once, even though the list reload and the opening both bring it in.
            Assert.Single(VM.ConversationDataItem, x => x.id == group);

            // An existing chat opened from the results stays open when a new person writes.
            VM.SearchText = zhou.real_name;
            // The wait is for zhou to be the first result, so the click below picks the refreshed
            // list.
            WaitUntil(() => VM.ContactDataItem.FirstOrDefault()?.id == zhou.tim_uid);
            VM.CheckConversationCommand.Execute(VM.ContactDataItem[0]);
            Assert.Equal(zhou.tim_uid, VM.SelectedConversation.id);
            string stranger = NewUser("陌生人");
            TimServer.SendText(stranger, Me, 1, "你好，我是新来的");
            WaitUntil(() => Conv(stranger) != null);
            Settle();
            Assert.Equal(zhou.tim_uid, VM.SelectedConversation.id);
        }

        [Fact]
        public void ContactCard_LoadsByPhoneOrImId_JoinsJobTitles_HidesSendOnOwnCard()
        {
            var card = ContactInfoVM.Instance;
            // The seeded person with two staff records. The card joins their two job titles with
            // "、".
            var li = BackendServer.Seed.First(p => p.staff.Count == 2);
            card.Show(new Contact() { id = li.tim_uid });
            WaitUntil(() => card.SelectedContact?.tim_uid == li.tim_uid);
            Assert.Equal(string.Join("、", li.staff.Select(s => s.job_title)), card.SelectedContact.job_title);
            Assert.True(card.IsShowSendMessage);

            var other = BackendServer.Seed[2];
            // The id is unknown but the phone is given, so the card still finds the person by
            // phone and takes their job title.
            card.Show(new Contact() { id = "not-known", phone = other.phone });
            WaitUntil(() => card.SelectedContact?.tim_uid == other.tim_uid);
            Assert.Equal(other.job_title, card.SelectedContact.job_title);

            var me = BackendServer.Seed[0];
            // On my own card, the send-message action is hidden.
            card.Show(new Contact() { id = Me, phone = me.phone });
            WaitUntil(() => card.SelectedContact?.tim_uid == Me);
            Assert.False(card.IsShowSendMessage);
        }

        [Fact]
        public void ToChangePage_OpensTheChat_CreatingItWhenNew_AndRecordsACommonContact()
        {
            var p = BackendServer.Seed.First(x => x.real_name == "刘芳");
            // Forget is called first, so opening has to create the chat.
            Forget(p.tim_uid);
            // The event carries only uid and tim_uid. It must open the chat, create the
            // conversation on the service and record p as a common contact.
            MessengerHelper.Send(HomeEvents.ToChangePage, new UserOrganizationInfo() { uid = p.uid, tim_uid = p.tim_uid });
            WaitUntil(() => VM.SelectedConversation?.id == p.tim_uid);
            Assert.Single(VM.ConversationDataItem, x => x.id == p.tim_uid);
            Assert.True(TimServer.HasConversation(Me, p.tim_uid));
            WaitUntil(() => BackendServer.GetCommonContacts(MyUid).Contains(p.uid));

            var q = BackendServer.Seed.First(x => x.real_name == "杨洋");
            MessengerHelper.Send(HomeEvents.ToChangePage, new UserOrganizationInfo() { uid = q.uid, tim_uid = q.tim_uid });
            WaitUntil(() => VM.SelectedConversation?.id == q.tim_uid);
            // Going back to p after q reuses p's entry rather than adding a second one. The first
            // two common contacts are then p and q, in either order.
            MessengerHelper.Send(HomeEvents.ToChangePage, new UserOrganizationInfo() { uid = p.uid, tim_uid = p.tim_uid });
            WaitUntil(() => VM.SelectedConversation?.id == p.tim_uid);
            Assert.Single(VM.ConversationDataItem, x => x.id == p.tim_uid);
            WaitUntil(() => BackendServer.GetCommonContacts(MyUid).Take(2).OrderBy(x => x).SequenceEqual(new[] { p.uid, q.uid }.OrderBy(x => x)));
        }
    }
}
