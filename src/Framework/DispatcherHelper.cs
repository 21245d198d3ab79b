/*
 * Threading helpers: a captured synchronization context for posting work to the UI thread, a
 * fire-and-forget wrapper around Task.Run, and a keyed delay that runs only the latest request per
 * key. TimerHelper posts through DispatcherHelper, so its actions reach the UI thread only after
 * Initialize was called on that thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DalviTra
{
    /// <summary>
    /// 把操作投递到UI线程（Initialize 时捕获的同步上下文）；未初始化时直接执行
    /// </summary>
    public class DispatcherHelper
    {
        private static SynchronizationContext context;

        public static void Initialize()
        {
            // Must run on the UI thread; on a plain thread Current is null, and every BeginInvoke
            // then runs inline.
            context = SynchronizationContext.Current;
        }

        public static void BeginInvoke(Action action)
        {
            if (context == null)
            {
                // Without a context, the action runs synchronously on the caller's thread.
                action();
                return;
            }
            context.Post(_ => action(), null);
        }

        public static void BeginBackGroundInvoke(Action action)
        {
            // Posts to the same captured context, so this also runs on the UI thread.
            BeginInvoke(action);
        }
    }

    public class AsynHelper
    {
        public static void AsynDo(Action action)
        {
            // The returned Task is discarded, so an exception thrown by action is never observed
            // here.
            Task.Run(action);
        }
    }

    public class TimerHelper
    {
        private static readonly Dictionary<string, object> lastCalls = new Dictionary<string, object>();

        /// <summary>
        /// ms 毫秒后在UI线程执行一次；同一 key 的后一次调用取代尚未执行的前一次
        /// </summary>
        public static void Deley(int ms, Action action, string key = null)
        {
            // A fresh object identifies this call and is compared by reference later.
            var call = new object();
            if (key != null)
            {
                lock (lastCalls) { lastCalls[key] = call; }
            }
            Task.Delay(ms).ContinueWith(t => DispatcherHelper.BeginInvoke(() =>
            {
                if (key != null)
                {
                    lock (lastCalls)
                    {
                        // With key "save", calls at 0 ms and 100 ms of 500 ms each: the first
                        // fires at 500, finds the second's token and returns; the second runs at
                        // 600 and removes the entry. Calls without a key always run.
                        if (!lastCalls.TryGetValue(key, out var latest) || latest != call) return;
                        lastCalls.Remove(key);
                    }
                }
                action();
            }));
        }
    }
}
