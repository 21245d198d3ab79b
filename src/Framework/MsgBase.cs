using System;

namespace DalviTra
{
    /// <summary>
    /// 消息总线上传递的消息
    /// </summary>
    public class MsgBase
    {
        public object msgId { get; set; }
        public object data { get; set; }
        public object tag { get; set; }
        public Action<object> callBack { get; set; }
    }
}
