/*
 * Bindable choice used when creating a conversation, pairing a group type with a display name.
 * Each setter raises a change notification.
 */
using System;
using TIMSDK;

namespace DalviTra
{
    #region 创建会话时的数据对象

    public class CreateConversationData : BaseModel
    {
        /// <summary>
        /// 组织或个人
        /// </summary>
        private TIMGroupType _type;
        public TIMGroupType Type
        {
            get { return _type; }
            set
            {
                _type = value;
                this.RaisePropertyChanged("Type");
            }
        }
        /// <summary>
        /// 组织名称
        /// </summary>
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                this.RaisePropertyChanged("Name");
            }
        }
        /// <summary>
        /// 列表展示内容
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Item lists that render entries through ToString show the name, which is null until
            // set.
            return Name;
        }
    }

    #endregion
}
