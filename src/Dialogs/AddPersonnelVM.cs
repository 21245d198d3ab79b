/*
 * Shared view model for the person picker. Show fetches the contact directory over HTTP, builds
 * the selectable list with any caller-supplied people merged in as checked entries, and makes the
 * pop-up visible only when the response arrives. On confirm it collects the checked people and
 * passes them to Send under an event chosen by SendType. For two of the cases it puts the current
 * user first, and for forwarding it attaches the stored messages.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using QComponent.Base;
using TIMSDK;

namespace DalviTra
{
    /// <summary>
    /// 选人弹窗：在人事架构上勾选人员，确定后按用途发出 HomeEvents.CancelSltStaff2/3/4/5
    /// </summary>
    public class AddPersonnelVM : BaseVM
    {
        private static AddPersonnelVM instance;

        public static AddPersonnelVM Instance
        {
            // Created on first access; every caller shares this one instance, so fields such as
            // messages carry over between uses.
            get { return instance ?? (instance = new AddPersonnelVM()); }
        }

        /// <summary>
        /// 转发时要发出的消息
        /// </summary>
        private List<Message> messages;

        private bool _isShow;

        /// <summary>
        /// 是否显示
        /// </summary>
        public bool IsShow
        {
            get { return _isShow; }
            set
            {
                _isShow = value;
                RaisePropertyChanged("IsShow");
                // IsShowAddStaff is derived from IsShow, so both notifications are raised
                // together.
                RaisePropertyChanged("IsShowAddStaff");
            }
        }

        /// <summary>
        /// 弹窗可见性（即 IsShow）
        /// </summary>
        public Visibility IsShowAddStaff
        {
            get { return IsShow ? Visibility.Visible : Visibility.Collapsed; }
            // Only Visible counts as shown; Hidden and Collapsed both hide.
            set { IsShow = value == Visibility.Visible; }
        }

        private SendMessageType _sendType;

        /// <summary>
        /// 选人用途
        /// </summary>
        public SendMessageType SendType
        {
            get { return _sendType; }
            set
            {
                _sendType = value;
                RaisePropertyChanged("SendType");
            }
        }

        private ObservableCollection<PersonnelItem> _staffDataItem = new ObservableCollection<PersonnelItem>();

        /// <summary>
        /// 可选人员
        /// </summary>
        public ObservableCollection<PersonnelItem> StaffDataItem
        {
            get { return _staffDataItem; }
            set
            {
                _staffDataItem = value;
                RaisePropertyChanged("StaffDataItem");
            }
        }

        /// <summary>
        /// 选人，checkedPeople 预先勾选
        /// </summary>
        public void Show(SendMessageType type, List<TIMPersonnelInfoModel> checkedPeople)
        {
            Load(type, checkedPeople, null);
        }

        /// <summary>
        /// 选人转发消息
        /// </summary>
        public void Show(SendMessageType type, List<Message> messages)
        {
            Load(type, null, messages);
        }

        /// <summary>
        /// 取人事架构，建列表（已给的人用原对象并勾选，不在架构里的也加上），然后显示
        /// </summary>
        private void Load(SendMessageType type, List<TIMPersonnelInfoModel> checkedPeople, List<Message> messages)
        {
            SendType = type;
            // The checked-people overload passes null here, clearing messages left by an earlier
            // forward.
            this.messages = messages;
            // A null list is treated as empty so the lookups below need no null checks.
            var given = checkedPeople ?? new List<TIMPersonnelInfoModel>();
            // The list is built in the success callback; the error callback does nothing, so on
            // failure the picker stays hidden while SendType and messages keep the new values.
            HttpHelper.Post(HttpParam.GetContactsInfo(), (json, response) =>
            {
                var items = new List<PersonnelItem>();
                var seen = new HashSet<string>();
                foreach (var staff in response.GetListData<StaffInfoModel>() ?? new List<StaffInfoModel>())
                {
                    // 没有IM账号的人无法聊天，不列出；同一人只列一次
                    if (string.IsNullOrEmpty(staff.tim_uid) || !seen.Add(staff.tim_uid))
                    {
                        continue;
                    }
                    // Matched by IM id; if the caller supplied the same id twice, the first entry
                    // wins.
                    var person = given.FirstOrDefault(e => e.TimId == staff.tim_uid);
                    if (person != null)
                    {
                        // 调用方给的人可能只有姓名和IM账号
                        if (person.Id == 0) person.Id = staff.uid;
                        if (string.IsNullOrEmpty(person.Name)) person.Name = staff.real_name;
                        if (string.IsNullOrEmpty(person.Head_Image)) person.Head_Image = staff.avatar_url;
                    }
                    // The caller's own object is reused, so the fields filled in above change the
                    // caller's items, and confirming returns those same instances.
                    items.Add(new PersonnelItem()
                    {
                        Info = person ?? new TIMPersonnelInfoModel() { Id = staff.uid, Name = staff.real_name, TimId = staff.tim_uid, Head_Image = staff.avatar_url },
                        IsChecked = person != null,
                    });
                }
                // Caller-supplied people not found in the directory stay checked and go to the
                // top; a null or empty TimId is never in seen, so such people always land here.
                // For example, caller A (in the directory) and X (not) give X first, then
                // directory order with A checked.
                var missing = given.Where(e => !seen.Contains(e.TimId ?? "")).Select(e => new PersonnelItem() { Info = e, IsChecked = true });
                // Replacing the whole collection raises StaffDataItem before IsShow becomes true.
                StaffDataItem = new ObservableCollection<PersonnelItem>(missing.Concat(items));
                IsShow = true;
            }, err =>
            {
            }, true, true);
        }

        private RelayCommand _confirmClick;

        /// <summary>
        /// 确定：把勾选的人按用途发出，然后隐藏
        /// </summary>
        public RelayCommand ConfirmClick
        {
            get
            {
                return _confirmClick ?? (_confirmClick = new RelayCommand(() =>
                {
                    // Order follows the list: caller-only people first, then directory order.
                    var people = StaffDataItem.Where(e => e.IsChecked).Select(e => e.Info).ToList();
                    // SendType values without a case send nothing, but the picker is still hidden.
                    switch (SendType)
                    {
                        case SendMessageType.NULL:
                            Send(HomeEvents.CancelSltStaff2, WithCreator(people));
                            break;
                        case SendMessageType.GroupInvite:
                            Send(HomeEvents.CancelSltStaff3, people);
                            break;
                        case SendMessageType.CreateGroup:
                            Send(HomeEvents.CancelSltStaff4, WithCreator(people));
                            break;
                        case SendMessageType.PersonForward:
                            foreach (var person in people)
                            {
                                // Every person gets a reference to the same message list.
                                person.Messages = messages;
                            }
                            Send(HomeEvents.CancelSltStaff5, people);
                            break;
                    }
                    IsShow = false;
                }));
            }
        }

        private RelayCommand _cancelClick;

        /// <summary>
        /// 取消：隐藏
        /// </summary>
        public RelayCommand CancelClick
        {
            get
            {
                return _cancelClick ?? (_cancelClick = new RelayCommand(() =>
                {
                    IsShow = false;
                }));
            }
        }

        /// <summary>
        /// 建群的人员名单：创建者（自己）总在其中，排第一并标为 IsCreatePeople（IMVM 把它放到群成员首位）
        /// </summary>
        private List<TIMPersonnelInfoModel> WithCreator(List<TIMPersonnelInfoModel> people)
        {
            // The current user is looked up in the picker list by login id; if absent, a model is
            // built from UserInfo, with Id 0 when no user is set.
            var self = StaffDataItem.Select(e => e.Info).FirstOrDefault(e => e.TimId == Config.login_user_id)
                ?? new TIMPersonnelInfoModel()
                {
                    Id = UserInfo.User?.user_id ?? 0,
                    Name = UserInfo.User?.real_name,
                    TimId = Config.login_user_id,
                    Head_Image = UserInfo.User?.avatar_url
                };
            self.IsCreatePeople = true;
            // When self came from the list and was checked, Remove takes it out so it appears
            // once, at index 0.
            people.Remove(self);
            people.Insert(0, self);
            return people;
        }
    }

    /// <summary>
    /// 选人列表中的一人
    /// </summary>
    public class PersonnelItem : BaseModel
    {
        public TIMPersonnelInfoModel Info { get; set; }

        private bool _isChecked;

        /// <summary>
        /// 是否勾选
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }
    }
}
