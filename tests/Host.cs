using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Stubs;
using TIMSDK;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalviTra.Tests
{
    /// <summary>
    /// The UI thread of the tests: posted work queues up and runs on the test thread while it waits.
    /// </summary>
    public class UiContext : SynchronizationContext
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Post(d, state);

        public void RunFor(int ms)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (queue.TryTake(out var action, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
            {
                action();
            }
        }
    }

    /// <summary>
    /// Starts the plug-in once, as the host does, and answers the host's events.
    /// </summary>
    public static class Host
    {
        public static readonly UiContext Ui = new UiContext();
        public static string Me => BackendServer.Seed[0].tim_uid;
        /// <summary>What the host answers to CommonEvents.ReloginConfigToken.</summary>
        public static bool RenewToken = true;
        public static readonly List<MsgBase> Received = new List<MsgBase>();
        private static readonly object listener = new object();
        private static bool started;

        public static void Start()
        {
            SynchronizationContext.SetSynchronizationContext(Ui);
            if (!started)
            {
                started = true;
                int port = 20000 + Environment.ProcessId % 20000;
                BackendServer.Start(port);
                HttpHelper.BaseUrl = BosHelper.Endpoint = $"http://127.0.0.1:{port}/";
                var me = BackendServer.Seed[0];
                UserInfo.User = new UserInfo() { user_id = me.uid, real_name = me.real_name, avatar_url = me.avatar_url };
                MessengerHelper.Register(listener, CommonEvents.ReloginConfigToken, msg => msg.callBack(RenewToken));
                foreach (object id in new object[] { CommonEvents.Tips, HomeEvents.TimTryDestory, HomeEvents.OpenLivePage,
                    WindowMessageType.RequestJoinGroupResult, WindowMessageType.SendMessage, WindowMessageType.ReceiveMessage, WindowMessageType.TimReLoginSuccess })
                {
                    MessengerHelper.Register(listener, id, msg => Received.Add(msg));
                }
                new HomeTabCloudEducation();
            }
            RenewToken = true;
            TimServer.TimeOffset = 0;
            if (Config.login_user_id != Me || !IMVM.Instance.IsTimLogin)
            {
                SignIn(Me);
            }
            // What the test before started (delayed sends, created conversations) lands first.
            Settle(1500);
        }

        public static IMVM VM => IMVM.Instance;

        /// <summary>Runs the UI queue until the condition holds; fails after the timeout.</summary>
        public static void WaitUntil(Func<bool> condition, int timeoutMs = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Ui.RunFor(10);
            }
        }

        /// <summary>Lets pending timers and callbacks run.</summary>
        public static void Settle(int ms = 800) => Ui.RunFor(ms);

        public static void SignIn(string user)
        {
            if (IMVM.Instance.IsTimLogin)
            {
                SignOut();
            }
            MessengerHelper.Send(HomeEvents.TriggerIMLogin, $"{{\"sdk_app_id\":1400000001,\"login_user_id\":\"{user}\",\"login_user_sig\":\"sig-{user}\"}}");
            WaitUntil(() => Config.login_user?.user_profile_identifier == user && VM.ConversationDataItem.Any(c => c.convType == TIMConvType.SYSTEM));
            Settle();
        }

        public static void SignOut()
        {
            Received.Clear();
            WindowMessageHelper.SendToDalviTraPresentation(WindowMessageType.TimDestoryForward, null);
            WaitUntil(() => Received.Any(m => HomeEvents.TimTryDestory.Equals(m.msgId)));
        }

        /// <summary>A new person known to the IM service only.</summary>
        public static string NewUser(string name)
        {
            string id = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            TimServer.AddUser(id, name);
            return id;
        }

        public static Conversation Conv(string id) => VM.ConversationDataItem.FirstOrDefault(c => c.id == id);

        public static List<string> Tips() => Received.Where(m => CommonEvents.Tips.Equals(m.msgId)).Select(m => (string)m.data).ToList();

        /// <summary>Removes the conversation, if another test left one, so it starts out new.</summary>
        public static void Forget(string id)
        {
            if (Conv(id) != null)
            {
                VM.CloseConversationCommand.Execute(Conv(id));
                Settle();
            }
        }

        /// <summary>Opens a conversation the way a click on the list does and waits for its history.</summary>
        public static void Open(Conversation conv)
        {
            VM.SelectedConversationCommand.Execute(conv);
            Settle(1000);
        }
    }
}
