using System;
using GalaSoft.MvvmLight.Messaging;

namespace DalviTra
{
    /// <summary>
    /// 消息总线：以消息编号为令牌收发 MsgBase
    /// </summary>
    public class MessengerHelper
    {
        public static void Register(object recipient, object msgId, Action<MsgBase> action)
        {
            // Delivery needs a token equal to msgId and a message of exactly MsgBase. The
            // recipient is held weakly, so it must be kept alive elsewhere.
            Messenger.Default.Register<MsgBase>(recipient, msgId, action);
        }

        public static void Send(object msgId, object data = null, Action<object> callBack = null)
        {
            Send(new MsgBase() { msgId = msgId, data = data, callBack = callBack });
        }

        public static void Send(MsgBase msg)
        {
            // Reaches only recipients registered with an equal token. With none registered, the
            // send does nothing.
            Messenger.Default.Send(msg, msg.msgId);
        }
    }

    /// <summary>
    /// 发给演示窗口的消息：演示窗口是主程序的窗口，和主程序的其他窗口一样经消息总线收发
    /// </summary>
    public class WindowMessageHelper
    {
        public static void SendToDalviTraPresentation(WindowMessageType type, object data, object tag = null)
        {
            // Travels on the same bus with the WindowMessageType value as token, so receivers
            // register with that value.
            MessengerHelper.Send(new MsgBase() { msgId = type, data = data, tag = tag });
        }
    }

    /// <summary>
    /// 提示：由 CloudEducationContainerView 短暂显示
    /// </summary>
    public class TipManager
    {
        public static void Tips(string text)
        {
            MessengerHelper.Send(CommonEvents.Tips, text);
        }
    }
}
