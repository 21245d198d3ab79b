using System.Collections.Generic;
using TIMSDK;

namespace DalviTra
{
    /// <summary>
    /// 群成员或联系人；type = 1 为“添加”按钮
    /// </summary>
    public class Contact : BaseModel
    {
        private string _id;
        public string id { get { return _id; } set { _id = value; RaisePropertyChanged("id"); } }

        private string _name;
        public string name { get { return _name; } set { _name = value; RaisePropertyChanged("name"); } }

        private string _head_Image;
        public string head_Image { get { return _head_Image; } set { _head_Image = value; RaisePropertyChanged("head_Image"); } }

        private string _groupNameCard;
        public string GroupNameCard { get { return _groupNameCard; } set { _groupNameCard = value; RaisePropertyChanged("GroupNameCard"); } }

        private bool _ismain;
        public bool ismain { get { return _ismain; } set { _ismain = value; RaisePropertyChanged("ismain"); } }

        public int type { get; set; }

        private string _dep_name;
        public string dep_name { get { return _dep_name; } set { _dep_name = value; RaisePropertyChanged("dep_name"); } }

        private string _dep_fullname;
        public string dep_fullname { get { return _dep_fullname; } set { _dep_fullname = value; RaisePropertyChanged("dep_fullname"); } }

        private string _phone;
        public string phone { get { return _phone; } set { _phone = value; RaisePropertyChanged("phone"); } }

        private string _jobtitle;
        public string jobtitle { get { return _jobtitle; } set { _jobtitle = value; RaisePropertyChanged("jobtitle"); } }
    }

    /// <summary>
    /// 人员的组织信息（按手机号或IM账号查询）
    /// </summary>
    public class UserOrganizationInfo
    {
        public int uid { get; set; }
        public string tim_uid { get; set; }
        public string job_title { get; set; }
        public List<StaffInfoModel> staff_info_list { get; set; }
    }

    /// <summary>
    /// 人事架构中的一名员工
    /// </summary>
    public class StaffInfoModel
    {
        public int uid { get; set; }
        public string tim_uid { get; set; }
        public string real_name { get; set; }
        public string avatar_url { get; set; }
        public string job_title { get; set; }
        public string phone { get; set; }
        public List<DepartmentInfoModel> department_list { get; set; }
    }

    public class DepartmentInfoModel
    {
        public string name { get; set; }
        public string full_name { get; set; }
    }

    /// <summary>
    /// 选人结果
    /// </summary>
    public class TIMPersonnelInfoModel
    {
        public int Id { get; set; }
        public bool IsCreatePeople { get; set; }
        public string Name { get; set; }
        public string TimId { get; set; }
        public string Head_Image { get; set; }
        /// <summary>
        /// 转发时要发给此人的消息
        /// </summary>
        public List<Message> Messages { get; set; }
    }

    /// <summary>
    /// 直播通知（单聊自定义消息）
    /// </summary>
    public class LiveNotifyModel
    {
        public long live_id { get; set; }
    }

    /// <summary>
    /// 发给演示窗口的消息结果
    /// </summary>
    public class SendMessage
    {
        public string id { get; set; }
        public string content { get; set; }
        public bool result { get; set; }
        public string resultCode { get; set; }
    }

    /// <summary>
    /// 选人用途
    /// </summary>
    public enum SendMessageType
    {
        NULL,
        GroupInvite,
        CreateGroup,
        PersonForward,
    }

    /// <summary>
    /// 右键菜单项
    /// </summary>
    public class ListAlertItem
    {
        public string Name { get; set; }

        public static readonly ListAlertItem IMDeleteConversation = new ListAlertItem() { Name = "移除会话" };
        public static readonly ListAlertItem IMContactInfo = new ListAlertItem() { Name = "个人信息" };
        public static readonly ListAlertItem IMGroupSetting = new ListAlertItem() { Name = "群设置" };
        public static readonly ListAlertItem IMUpperTopConversation = new ListAlertItem() { Name = "置顶聊天" };
        public static readonly ListAlertItem IMUnUpperTopConversation = new ListAlertItem() { Name = "取消置顶" };
        public static readonly ListAlertItem IMCopyElement = new ListAlertItem() { Name = "复制" };
        public static readonly ListAlertItem IMForwardElement = new ListAlertItem() { Name = "转发" };
    }

    /// <summary>
    /// 主程序登录用户，由主程序设置
    /// </summary>
    public class UserInfo
    {
        public static UserInfo User { get; set; }

        public int user_id { get; set; }
        public string real_name { get; set; }
        public string avatar_url { get; set; }
    }

    public enum DalviTraTypeParam
    {
        教育,
        xuexijz = 教育,
    }

    /// <summary>
    /// 程序版本类型
    /// </summary>
    public class DalviTraTypeParams
    {
        private static DalviTraTypeParams instance;
        public static DalviTraTypeParams Instance
        {
            get { return instance ?? (instance = new DalviTraTypeParams()); }
        }

        public DalviTraTypeParam DalviTraType { get; set; } = DalviTraTypeParam.教育;
    }
}
