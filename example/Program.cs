// 示例主程序（主程序一方）：读 appsettings.json，启动本机的后端与 IM 替身，经 MEF 加载 IM tab 并显示在窗口中，
// 发出 IM 登录，答复重新取登录凭证，窗口失去焦点与关闭时通知插件。
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Windows;
using DalviTra;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Example
{
    public class Program
    {
        /// <summary>
        /// 消息总线只弱引用接收者，主程序对象由此保持
        /// </summary>
        private static Program host;

        /// <summary>
        /// The contract name must match the one used by the exports. ComposeParts below fills Tabs
        /// with every part exported under it from the scanned assembly.
        /// </summary>
        [ImportMany("IHomeTabItem")]
        public IEnumerable<IHomeTabItem> Tabs { get; set; }

        private IHomeTabItem tab;

        [STAThread]
        public static void Main()
        {
            var app = new Application() { ShutdownMode = ShutdownMode.OnMainWindowClose };
            // 在 UI 线程的消息循环里组装插件：插件构造时取当前同步上下文
            app.Startup += (s, e) =>
            {
                host = new Program();
                host.Start(app);
            };
            app.Run();
        }

        private void Start(Application app)
        {
            // A missing file, a missing backend_port or a non-integer port throws here, before any
            // window exists.
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
            int port = (int)settings["backend_port"];
            Stubs.BackendServer.Start(port);
            HttpHelper.BaseUrl = "http://127.0.0.1:" + port + "/";
            BosHelper.Endpoint = (string)settings["bos_endpoint"];
            UserInfo.User = settings["user"].ToObject<UserInfo>();

            // Registered before the login request is sent, so a relogin request raised during
            // login is already answered.
            MessengerHelper.Register(this, CommonEvents.ReloginConfigToken, ReloginConfigToken);

            // The catalog covers only the assembly that defines IHomeTabItem.
            using (var catalog = new AssemblyCatalog(typeof(IHomeTabItem).Assembly))
            using (var container = new CompositionContainer(catalog))
            {
                container.ComposeParts(this);
            }
            // First throws if no exported tab has TabType IM.
            tab = Tabs.First(t => t.TabType == HomeTabType.IM);

            var window = new Window() { Title = "DalviTra IM 示例", Width = 1000, Height = 680, Content = tab.TabView };
            window.Deactivated += (s, e) => MessengerHelper.Send(CommonEvents.WindowShowChanged);
            // On close the tab is marked hidden and told so before the presentation side is asked
            // to tear down.
            window.Closed += (s, e) =>
            {
                tab.IsShowing = false;
                tab.RefreshHide();
                WindowMessageHelper.SendToDalviTraPresentation(WindowMessageType.TimDestoryForward, null);
            };
            app.MainWindow = window;
            window.Show();
            // IsShowing is set before RefreshShow is called, here and in Closed above.
            tab.IsShowing = true;
            tab.RefreshShow();

            // Sent last, once the tab is on screen. The login data travels as compact JSON text.
            MessengerHelper.Send(HomeEvents.TriggerIMLogin, settings["im_login"].ToString(Formatting.None));
        }

        /// <summary>
        /// 插件要求重新取登录凭证：示例的凭证不过期，直接答复成功
        /// </summary>
        private void ReloginConfigToken(MsgBase msg)
        {
            // callBack may be null. Answering true reports the token as usable.
            msg.callBack?.Invoke(true);
        }
    }
}
