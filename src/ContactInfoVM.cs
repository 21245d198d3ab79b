/*
 * Holds the data and commands for a contact detail panel through one shared instance. Show decides
 * whether the send-message action is offered and fetches the contact's organization info over
 * HTTP. In the response callback it merges the staff job titles into job_title and then publishes
 * the result as SelectedContact. CheckSendMessageCommand hands SelectedContact to the chat view
 * through the Request_JumpConversion message and closes open popups.
 */
using DalviTra;
using GalaSoft.MvvmLight.Command;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using QComponent.Base;

namespace DalviTra
{
    public class ContactInfoVM : BaseVM
    {
        /// <summary>
        /// Shared by the Instance getter and the constructor; because the constructor also writes
        /// it, the most recently constructed object becomes the instance.
        /// </summary>
        protected static ContactInfoVM instance;
        private UserOrganizationInfo _selectedContact;
        private RelayCommand _checkSendMessageCommand;

        /// <summary>
        /// Created lazily on first read when nothing has been constructed yet.
        /// </summary>
        public static ContactInfoVM Instance
        {
            get {
                return instance ?? (instance = new ContactInfoVM()); }
        }

        public ContactInfoVM()
        {
            instance = this;
        }
        /// <summary>
        /// Accent color as a hex string, chosen by product type: one value when DalviTraType is 教育,
        /// another for every other type.
        /// </summary>
        public string SelectedColor
        {
            get
            {
                if (DalviTraTypeParams.Instance.DalviTraType == DalviTraTypeParam.教育)
                {
                    return "#417FF9";

                }
                return "#13C2C2";
            }
        }

        public UserOrganizationInfo SelectedContact
        {
            get
            {
                return _selectedContact;
            }
            set
            {
                _selectedContact = value;
                // Raising the change lets the bound view refresh when the HTTP callback assigns a
                // new contact.
                RaisePropertyChanged("SelectedContact");
            }

        }
        private bool _isShowSendMessage = true;
        public bool IsShowSendMessage
        {
            get
            {
                return _isShowSendMessage;
            }
            set
            {
                _isShowSendMessage = value;
                RaisePropertyChanged("IsShowSendMessage");
            }
        }


        public void Show(Contact data)
        {
            // The send-message action is hidden when the shown contact is the logged-in user, so a
            // chat with oneself cannot be opened from here.
            if (data.id == TIMSDK.Config.login_user_id)
            {
                IsShowSendMessage = false;

            }
            else
            {
                IsShowSendMessage = true;
            }
            // SelectedContact changes only when the response arrives; the error callback does
            // nothing, so on failure the previous contact stays shown.
            HttpHelper.Post(HttpParam.GetUserInfoByPhoneOrImId(data.phone, data.id), (result, response) =>
            {
                var userInfo = response.GetData<UserOrganizationInfo>();
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                // Job titles from all staff entries are joined with "、", e.g. "A", "B" becomes
                // "A、B". A separator goes only between non-empty titles.
                if (userInfo.staff_info_list != null)
                {
                    foreach (var item in userInfo.staff_info_list)
                    {
                        if (builder.Length > 0 && !string.IsNullOrEmpty(item.job_title))
                        {
                            builder.Append("、");
                        }
                        builder.Append(item.job_title);
                    }
                }
                // The merged titles replace whatever job_title the response carried.
                userInfo.job_title = builder.ToString();
                SelectedContact = userInfo;
            }, err =>
            {
                 
            }, false, true);
        }
        /// <summary>
        /// 点击“发消息” 跳转聊天界面
        /// </summary>
        public RelayCommand CheckSendMessageCommand
        {
            get
            {
                // Built once and cached in the field, so every binding shares the same command.
                return _checkSendMessageCommand
                    ?? (_checkSendMessageCommand = new RelayCommand(
                                          () =>
                                          {
                                              // IMView listens for this message and scrolls its
                                              // conversation list to the item named by the
                                              // contact's tim_uid.
                                              Send(HomeEvents.Request_JumpConversion, SelectedContact);
                                              // Popups are closed 100 ms later, after the message
                                              // has been sent, and the main window is then brought
                                              // forward so the chat is visible.
                                              TimerHelper.Deley(100, () =>
                                              {
                                                  SingletonVM<QPopDialogVM>.Instance.CloseAll();
                                              });
                                              Application.Current.MainWindow?.Activate();
                                          }));
            }
        }
    }
}
