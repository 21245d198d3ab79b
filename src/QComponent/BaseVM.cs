using System.Collections.Generic;
using DalviTra;
using GalaSoft.MvvmLight;

namespace QComponent.Base
{
    /// <summary>
    /// 视图模型基类：Register 的消息交给 ProcessEvent
    /// </summary>
    public class BaseVM : ViewModelBase
    {
        public void Register(List<dynamic> ids)
        {
            foreach (var id in ids)
            {
                MessengerHelper.Register(this, (object)id, new System.Action<MsgBase>(ProcessEvent));
            }
        }

        public virtual void ProcessEvent(MsgBase msg)
        {
        }

        public void Send(object msgId, object data = null)
        {
            MessengerHelper.Send(msgId, data);
        }
    }

    /// <summary>
    /// 单例
    /// </summary>
    public class SingletonVM<T> where T : new()
    {
        private static T instance;
        public static T Instance
        {
            get { return instance == null ? instance = new T() : instance; }
        }
    }
}
