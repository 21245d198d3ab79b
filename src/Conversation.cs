/*
 * Holds one row of the chat list as a bindable model, where each setter stores its value and
 * raises a change notification. Setting the head image, conversation type or group tag also runs
 * an auto-fill step. That step derives avatar text, colour, group labels and visibility from the
 * current type, tag, title and image, so the derived fields depend on the order in which
 * properties are assigned. ChartControlManager creates, sorts and updates these objects.
 */
using System;

namespace DalviTra
{
    public class Conversation : BaseModel
    {
        /// <summary>
        /// Starts empty, so a new instance never has a null id or title.
        /// </summary>
        private string _id="";
        /// <summary>
        /// 会话标识
        /// </summary>
        public string id
        {
            get { return _id; }
            set { _id = value; RaisePropertyChanged("id"); }
        }

        private string _title = "";
        /// <summary>
        /// 会话标题
        /// </summary>
        public string title
        {
            get { return _title; }
            set { _title = value; RaisePropertyChanged("title"); }
        }

        private string _head_Image = "";
        /// <summary>
        /// 会话头像url
        /// </summary>
        public string head_Image
        {
            get { return _head_Image; }
            set
            {
                // The value is stored before auto-fill runs, because auto-fill reads head_Image to
                // decide whether a text avatar is needed.
                _head_Image = value;
                // 设置自动完成   
                AutofillFuncation();
                RaisePropertyChanged("head_Image");
            }
        }

        private TIMSDK.TIMConvType _convType;
        /// <summary>
        /// 会话类型
        /// </summary>
        public TIMSDK.TIMConvType convType
        {
            get { return _convType; }
            set
            {
                // Stored first so the auto-fill switch sees the new type.
                _convType = value;
                // 设置自动完成   
                AutofillFuncation();
                RaisePropertyChanged("convType");
            }
        }

        private TIMSDK.TIMGroupType _tag;
        /// <summary>
        /// 群组二级类型
        /// </summary>
        public TIMSDK.TIMGroupType tag
        {
            get { return _tag; }
            set
            {
                // A tag change only matters for group conversations; auto-fill ignores the tag for
                // other types.
                _tag = value;
                // 设置自动完成 
                AutofillFuncation();
                RaisePropertyChanged("tag");
            }
        }

        /// <summary>
        /// Starts as an empty message rather than null, so code that reads its server time works on
        /// a fresh instance.
        /// </summary>
        private TIMSDK.Message _lastmessageObj = new TIMSDK.Message();
        /// <summary>
        /// 最新一条消息
        /// </summary>
        public TIMSDK.Message lastmessageObj
        {
            get { return _lastmessageObj; }
            set { _lastmessageObj = value; RaisePropertyChanged("lastmessageObj"); }
        }


        private string _lastMessage;
        /// <summary>
        /// 最新一条消息
        /// </summary>
        public string lastMessage
        {
            get { return _lastMessage; }
            set { _lastMessage = value; RaisePropertyChanged("lastMessage"); }
        }

        /// <summary>
        /// Holds the unread count, which CreateConversation caps at 99.
        /// </summary>
        private long _messageCount;
        /// <summary>
        /// 未读消息数量
        /// </summary>
        public Int64 messageCount
        {
            get { return _messageCount; }
            set { _messageCount = value; RaisePropertyChanged("messageCount"); }
        }

        private string _time;
        /// <summary>
        /// 消息时间
        /// </summary>
        public string time
        {
            get { return _time; }
            set
            {
                _time = value;
                RaisePropertyChanged("time");
            }
        }

        /// <summary>
        /// Set by the sort in ChartControlManager: true for server-pinned entries and false for the
        /// rest.
        /// </summary>
        private bool _isUpperTopConversation = false;
        public bool IsUpperTopConversation
        {
            get { return _isUpperTopConversation; }
            set {
                _isUpperTopConversation = value;

                RaisePropertyChanged("IsUpperTopConversation");
            }
        }

        /// <summary>
        /// Starts visible. Auto-fill hides system conversations and the ordinary group tags.
        /// </summary>
        private bool _isShow = true;
        /// <summary>
        /// 展示会话，目前会话为不可见
        /// </summary>
        public bool IsShow
        {
            get
            {
                return _isShow;
            }
            set
            {
                this._isShow = value;
                RaisePropertyChanged("IsShow");
            }
        }

        private string _groupStr = null;
        /// <summary>
        /// 目前为右下角显示的群分组
        /// </summary>
        public string groupStr
        {
            get { return _groupStr; }
            set { _groupStr = value; RaisePropertyChanged("groupStr"); }
        }

        private string _tagStr = null;
        /// <summary>
        /// 目前为右上角显示的二级标识
        /// </summary>
        public string tagStr
        {
            get { return _tagStr; }
            set { _tagStr = value; RaisePropertyChanged("tagStr"); }
        }

        private string _headText = null;
        /// <summary>
        /// 目前为左侧头像的文字显示
        /// </summary>
        public string headText
        {
            get { return _headText; }
            set { _headText = value; RaisePropertyChanged("headText"); }
        }

        private string _headBackgroundColor = null;
        /// <summary>
        /// 目前为左侧头像的背景颜色
        /// </summary>
        public string headBackgroundColor
        {
            get { return _headBackgroundColor; }
            set { _headBackgroundColor = value; RaisePropertyChanged("headBackgroundColor"); }
        }

        /// <summary>
        /// ChartControlManager.ClearConvsersationSelected clears this for every entry.
        /// </summary>
        private bool _isChecked = false;
        /// <summary>
        /// 是否选中当前会话
        /// </summary>
        public bool isChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("isChecked");
            }
        }

        //私有的扩展方法，主要由于会话的类型以及群组的自定义类型，更改会话列表显示的内容
        private void AutofillFuncation()
        {
            // Only assigns fields and never resets them. For example, moving from the research tag
            // to the private tag leaves tagStr as it was set before.
            switch (convType)
            {
                case TIMSDK.TIMConvType.TIM_C2C:
                    // A one-to-one chat without an image gets the first character of its title as
                    // avatar text, or a placeholder when the title is empty. With an image, only
                    // visibility changes.
                    if (string.IsNullOrEmpty(head_Image))
                    {
                        if (!string.IsNullOrEmpty(title))
                        {
                            headText = title?.Substring(0, 1);
                        }
                        else
                        {
                            headText = "未知";
                        }
                        headBackgroundColor = "#5EC6FB";//同默认会话背景色
                    }
                    IsShow = true;
                    break;
                case TIMSDK.TIMConvType.TIM_GROUP:
                    // Group tags not listed here leave every derived field as it was.
                    switch (tag)
                    {
                        case TIMSDK.TIMGroupType.TIM_GROUP_PRIVATE:
                        case TIMSDK.TIMGroupType.TIM_GROUP_AVCHATROOM:
                        case TIMSDK.TIMGroupType.TIM_GROUP_BCHATROOM:
                            headText = "群组";
                            groupStr = "普通群";
                            headBackgroundColor = "#5EC6FB";//同默认会话背景色
                            IsShow = false;
                            break;
                        case TIMSDK.TIMGroupType.TIM_GROUP_RESEARCH:
                            headText = "教研";
                            tagStr = "教研";
                            groupStr = "教研群";
                            headBackgroundColor = "#5EC6FB";//同默认会话背景色
                            IsShow = true;
                            break;
                        case TIMSDK.TIMGroupType.TIM_GROUP_LIVE:
                            headText = "直播";
                            tagStr = "直播";
                            groupStr = "直播群";
                            headBackgroundColor = "#FCA20D";
                            IsShow = true;
                            break;
                    }
                    break;
                case TIMSDK.TIMConvType.TIM_SYSTEM_CONV:
                    IsShow = false;
                    break;
                default:
                    break;
            }
        }
    }
}
