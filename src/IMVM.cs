/*
 * Runs the instant-messaging page as one shared view model that turns app-wide messages and user
 * commands into TIM SDK calls through ControlManager and HTTP calls through HttpHelper.
 * ProcessEvent receives the registered messages: a login trigger initializes TIM once, subscribes
 * the receive controllers to FuncationCallBack events and logs in, while the destroy message logs
 * out, clears state and unsubscribes them. Setting SelectedConversation is what requests profiles,
 * group info, members and message history for the chat panel. Many commands first check IsTimLogin
 * and call KickedOfflineController.ReLoginTIM instead of acting. Apart from TIMGroupJoin, no SDK
 * return value is used here, so collections such as GroupContactDataItem and the search results
 * built by GetQueryContactData are filled by code outside this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using TIMSDK;
using fastJSON;
using QComponent;
using QComponent.Base;
using System.Windows;
using System.IO;
using System.Security.Cryptography;
using DalviTra.Emoji.Wpf;
using System.Collections.ObjectModel;
using System.Threading;
using FileMode = System.IO.FileMode;

namespace DalviTra
{
    /// <summary>
    /// Event-driven view model: the base class receives the message ids passed to Register, and
    /// ProcessEvent dispatches them. The properties below are bound by the view, and the commands
    /// are created lazily on first read and then cached in their backing fields.
    /// </summary>
    public class IMVM : HomeMenuBaseVM
    {
        /// <summary>
        /// Shared instance. Both the lazy getter and the constructor assign it, so the most
        /// recently constructed IMVM is the one Instance returns.
        /// </summary>
        protected static IMVM instance = null;

        /// <summary>
        /// Creates an IMVM on first access when none exists yet. Because the constructor also
        /// assigns instance, constructing one directly replaces whatever Instance returned before.
        /// </summary>
        public static IMVM Instance { get { return instance == null ? instance = new IMVM() : instance; } }

        public IMVM()
        {
            instance = this;
            // Every id handled by the switch in ProcessEvent appears in this list. A new case
            // added there also needs its id added here before ProcessEvent will see it.
            Register(new List<dynamic>() {
                CommonEvents.WindowShowChanged,
                HomeEvents.TriggerIMLogin,
                HomeEvents.CancelSltStaff2,
                HomeEvents.CancelSltStaff3,
                HomeEvents.CancelSltStaff4,
                HomeEvents.ToChangePage,
                HomeEvents.CancelSltStaff5,
                WindowMessageType.TimDestoryForward,
                WindowMessageType.RequestJoinGroup,
                WindowMessageType.goUrlLaunch,
                CommonEvents.Clear,
            });
            // The first entry (TIM_GROUP_RESEARCH) is the default group type, because opening the
            // group-creation panel selects GroupTypeDataItem[0]. CreateGroup reads the Type of the
            // current selection into the draft conversation's tag.
            GroupTypeDataItem = new ObservableCollection<CreateConversationData>()
            {
                new CreateConversationData() { Name = "教研群", Type = TIMGroupType.TIM_GROUP_RESEARCH },
                new CreateConversationData() { Name = "直播群", Type = TIMGroupType.TIM_GROUP_LIVE },
            };
        }

        /// <summary>
        /// Calls the base handler first and then switches on msgId. The shape of msg.data depends
        /// on the id: a string for the login trigger and group join, a
        /// List&lt;TIMPersonnelInfoModel&gt; for the staff-selection results, a
        /// UserOrganizationInfo for page changes, and text plus a group id in msg.tag for
        /// goUrlLaunch.
        /// </summary>
        public override void ProcessEvent(MsgBase msg)
        {
            base.ProcessEvent(msg);
            switch (msg.msgId)
            {
                case CommonEvents.WindowShowChanged:
                    ChartControlManager.WindowDeActivedHidePop();
                    break;

                case CommonEvents.Clear:
                    IsOpenSearchPop = false;
                    break;

                case HomeEvents.TriggerIMLogin:
                    // The pinned-conversation list is requested straight away, outside the delayed
                    // block, so it runs even when TIM is already logged in.
                    ChartControlManager.GetOpConversationsList();
                    //连接tim
                    TimerHelper.Deley(500, () =>
                    {
                        // Nothing in this block sets IsTimLogin. The guard only skips the work
                        // once something else has set it, so two triggers that both arrive before
                        // then will both subscribe and log in.
                        if (!IsTimLogin)
                        {
                            //初始化数据
                            Config.Init(msg.data.ToString());
                            //登录到tim服务器
                            if (!IsInit)
                            {
                                // TIM is initialized at most once per instance because IsInit is
                                // only ever set to true. A later logout and relogin goes straight
                                // to the subscriptions and login call.
                                ControlManager.TIMInit(Config.sdk_app_id, FileManager.GetLogPathHasNotFile(), FileManager.GetLogPathHasNotFile());
                                ControlManager.TIMSetKickedOfflineCallback();
                                IsInit = true;
                            }
                            // These six subscriptions are matched by the unsubscriptions in the
                            // TimDestoryForward branch. Each pass through this block adds another
                            // copy of every handler, so login and destroy have to stay paired.
                            FuncationCallBack.LoginReceiveEvent += LoginReceiveController.FuncationCallBack_LoginReceiveEvent;
                            FuncationCallBack.ConvReceiveEvent += ConversationReceiveController.FuncationCallBack_ConvReceiveEvent;
                            FuncationCallBack.MessageReceiveEvent += MessageReceiveController.FuncationCallBack_MessageReceiveEvent;
                            FuncationCallBack.GroupReceiveEvent += GroupReceiveController.FuncationCallBack_GroupReceiveEvent;
                            FuncationCallBack.UserReceiveEvent += UserReceiveController.FuncationCallBack_UserReceiveEvent;
                            FuncationCallBack.KickedOfflineEvent += KickedOfflineController.FuncationCallBack_KickedOfflineEvent;
                            // The user id and signature come from Config.Init a few lines above,
                            // so Init must run before the login call. The request for the HR
                            // structure preload is sent right after the login call and does not
                            // wait for the login to succeed.
                            ControlManager.TIMLogin(Config.login_user_id, Config.login_user_sig);
                            //预加载人事架构
                            Send(HomeEvents.PreSendHR);
                        }
                    });
                    break;
                case HomeEvents.CancelSltStaff2:
                    // The as cast gives null when data is not a List<TIMPersonnelInfoModel>.
                    // CreateGroup enumerates the list without a null check, so this id has to
                    // carry such a list.
                    List<TIMPersonnelInfoModel> model2 = msg.data as List<TIMPersonnelInfoModel>;
                    CreateGroup(model2);
                    break;

                case HomeEvents.CancelSltStaff3:
                    List<TIMPersonnelInfoModel> model3 = msg.data as List<TIMPersonnelInfoModel>;
                    // Invites the selected people into SelectedConversation, which must be set
                    // when this message arrives.
                    GroupInviteMember(model3);
                    break;

                case HomeEvents.CancelSltStaff4:
                    List<TIMPersonnelInfoModel> model4 = msg.data as List<TIMPersonnelInfoModel>;
                    // Replaces the draft member list of the group being created with the selected
                    // people.
                    CreateGroupInviteMember(model4);
                    break;
                case HomeEvents.ToChangePage:
                    UserOrganizationInfo staff = msg.data as UserOrganizationInfo;
                    // The chat is opened and the contact is recorded as commonly used.
                    if (staff != null && msg.data != null)
                    {
                        // Two steps open the chat. SelectedConversationForChart selects the
                        // conversation if it is already listed, or asks the SDK to create it.
                        // SelectedConver then reports the uid as a commonly used contact and
                        // selects the conversation by tim id after a short delay, which covers the
                        // case where it had to be created.
                        SelectedConversationForChart(staff.tim_uid, TIMConvType.C2C);
                        SelectedConver(staff.tim_uid, staff.uid.ToString());
                    }
                    break;

                case HomeEvents.CancelSltStaff5:
                    List<TIMPersonnelInfoModel> dynamicobj = msg.data as List<TIMPersonnelInfoModel>;
                    // Forwards one message to many people. It builds a recipient list without the
                    // logged-in user, creates any C2C conversation not yet known to
                    // ChartControlManager, and then sends in batches on a background thread.
                    if (dynamicobj != null && msg.data != null)
                    {
                        //创建会话组
                        var l = new List<string>();
                        Message old_message = null;
                        foreach (var item in dynamicobj)
                        {
                            // The logged-in user is skipped by comparing against the profile
                            // identifier in Config.login_user, so a forward never targets oneself.
                            if (item.TimId != Config.login_user.user_profile_identifier)
                            {
                                if (old_message == null)
                                {
                                    // Only the Messages list of the first non-self entry is read.
                                    // That one message is sent to every recipient, and the
                                    // Messages of all later entries are ignored.
                                    old_message = item.Messages[0];
                                }
                                l.Add(item.TimId);
                                // A missing local C2C conversation is created before sending, so
                                // the forwarded message has a conversation to appear in.
                                if (ChartControlManager.GetConversationByTimID(item.TimId) == null)
                                {
                                    ConversationReceiveController.CreateConversation(new ConvInfo()
                                    {
                                        conv_id = item.TimId,
                                        conv_type = TIMConvType.C2C
                                    });
                                }
                            }
                        }
                        //发送消息
                        List<List<string>> listGroup = new List<List<string>>();
                        // Splits recipients into groups of 20. With 45 ids: i=0, j=20 takes
                        // indexes 0 to 19; i=20, j=40 takes 20 to 39; i=40, j=60 takes only 40 to
                        // 44 because Take stops at the list end. That gives three batches of 20,
                        // 20 and 5.
                        int j = 20;
                        for (int i = 0; i < l.Count; i += 20)
                        {
                            var cList = new List<string>();
                            cList = l.Take(j).Skip(i).ToList();
                            j += 20;
                            listGroup.Add(cList);
                        }

                        // Runs off the UI thread so the 500 ms pause after each batch does not
                        // freeze the window. The final tip is marshalled back through
                        // DispatcherHelper because it touches the UI.
                        AsynHelper.AsynDo(() =>
                        {
                            foreach (var item in listGroup)
                            {
                                // The result of each batch send is not checked, so the forwarded
                                // tip is shown even if a batch fails.
                                ControlManager.TIMMsgBatchSend(item, old_message);
                                Thread.Sleep(500);
                            }

                            DispatcherHelper.BeginInvoke(() =>
                            {
                                TipManager.Tips("已转发");
                            });
                        });
                    }
                    break;

                case WindowMessageType.TimDestoryForward:
                    // Only acts when logged in, so a second destroy message is ignored.
                    if (IsTimLogin)
                    {
                        HideAllPopUpCommand.Execute(null);
                        ControlManager.TIMLogout();
                        // IsTimLogin is cleared before SelectedConversation is set to null. The
                        // setter therefore skips its SDK requests and its queued message clear for
                        // the null value, and MessageDataItem is cleared directly instead.
                        IsTimLogin = false;
                        ConversationDataItem.Clear();
                        // Run after the list is cleared, so the empty-state placeholder is shown.
                        CheckConversationEmpty();
                        SelectedConversation = null;
                        MessageDataItem.Clear();
                        ControlManager.TIMRemoveRecvNewMsgCallback();
                        // The handlers are removed 300 ms after logout rather than immediately,
                        // and TimTryDestory is sent only after they are all detached.
                        TimerHelper.Deley(300, () =>
                        {
                            FuncationCallBack.LoginReceiveEvent -= LoginReceiveController.FuncationCallBack_LoginReceiveEvent;
                            FuncationCallBack.ConvReceiveEvent -= ConversationReceiveController.FuncationCallBack_ConvReceiveEvent;
                            FuncationCallBack.MessageReceiveEvent -= MessageReceiveController.FuncationCallBack_MessageReceiveEvent;
                            FuncationCallBack.GroupReceiveEvent -= GroupReceiveController.FuncationCallBack_GroupReceiveEvent;
                            FuncationCallBack.UserReceiveEvent -= UserReceiveController.FuncationCallBack_UserReceiveEvent;
                            // No handler is added to ReceiveNewMsgEvent in this class. Removing a
                            // handler that is not attached leaves a C# event unchanged.
                            FuncationCallBack.ReceiveNewMsgEvent -= ReceiveNewMsgController.FuncationCallBack_ReceiveNewMsgEvent;
                            FuncationCallBack.KickedOfflineEvent -= KickedOfflineController.FuncationCallBack_KickedOfflineEvent;
                            Send(HomeEvents.TimTryDestory);
                        });
                    }
                    break;
                case WindowMessageType.RequestJoinGroup:
                    // The join result is sent back to the presentation window together with the
                    // group id, so the receiver can match the reply to its request. The two
                    // branches differ only in the boolean.
                    if (ControlManager.TIMGroupJoin((string)msg.data))
                    {
                        WindowMessageHelper.SendToDalviTraPresentation(WindowMessageType.RequestJoinGroupResult, true, (string)msg.data);
                    }
                    else
                    {
                        WindowMessageHelper.SendToDalviTraPresentation(WindowMessageType.RequestJoinGroupResult, false, (string)msg.data);
                    }
                    break;
                case WindowMessageType.goUrlLaunch:
                    {
                        // msg.data is the text and msg.tag is the target group id. Both are cast
                        // to string, and the text is trimmed before it is checked and sent.
                        string text = ((string)msg.data).Trim();
                        if (string.IsNullOrEmpty(text))
                        {
                            // This break leaves the switch, so blank text sends nothing.
                            break;
                        }
                        List<Elem> elem_array = new List<Elem>()
                        {
                            new Elem()
                            {
                                elem_type = TIMElemType.TEXT,
                                text_elem_content = text
                            }
                        };

                        // A local copy of the outgoing message, stamped with the client time for
                        // both timestamps and marked as from self. It is built the same way as in
                        // SendMessageCommand, except that the conversation is always a group
                        // chosen by msg.tag.
                        var tim_msg = new Message()
                        {
                            message_elem_array = elem_array,
                            message_conv_id = (string)msg.tag,
                            message_conv_type = TIMConvType.GROUP,
                            message_sender = Config.login_user_id,
                            message_priority = TIMMsgPriority.NORMAL,
                            message_client_time = Tools.GetTimeStamp(true),
                            message_server_time = Tools.GetTimeStamp(true),
                            message_is_from_self = true,
                            message_sender_profile = Config.login_user
                        };
                        // The local copy is stored in MessageReceiveController.old_message before
                        // sending, and the same object is passed to the send call, as
                        // SendMessageCommand does.
                        MessageReceiveController.old_message = tim_msg;
                        ControlManager.TIMMsgSendNewMsg((string)msg.tag, TIMConvType.GROUP, Config.login_user, elem_array, tim_msg);
                    }
                    break;
            }
        }

        #region 属性

        //TIM初始化
        public bool IsInit { get; set; }

        //是否登陆成功
        public bool IsTimLogin { get; set; }

        //是否是收到服务器消息创建会话
        public bool IsReceiveNewMsgCreateConv { get; set; } = false;

        #region 人事架构
        /// <summary>
        /// Public integer array with no reads or writes in this class.
        /// </summary>
        public int[] AgencyIds;
        #endregion


        #region 左侧搜索
        /// <summary>
        /// 人事纸构
        /// </summary>
        public List<StaffInfoModel> StaffList { get; set; } = new List<StaffInfoModel>();

        private string _searchText;

        /// <summary>
        /// 会话搜索文本
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            // Each assignment schedules SearchContact 500 ms later under the key IM_ConvSearch.
            // SearchContact reads SearchText when it runs, so the search uses the text held at
            // that moment rather than the value assigned here.
            set
            {
                _searchText = value;
                TimerHelper.Deley(500, () =>
                {
                    SearchContact();
                },
                "IM_ConvSearch");
                // Change notification is raised on every assignment, even when the value is
                // unchanged, and the delayed search is rescheduled in the same way.
                RaisePropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// 显示常用联系人搜索userlist数据加载中
        /// </summary>
        private bool isShowLodingQueryContactPic;

        /// <summary>
        /// 显示常用联系人搜索userlist数据加载中
        /// </summary>
        public bool IsShowLodingQueryContactPic { get => isShowLodingQueryContactPic; set => Set(ref isShowLodingQueryContactPic, value); }

        private bool _isOpenSearchPop;

        /// <summary>
        /// 搜索弹出开关
        /// </summary>
        public bool IsOpenSearchPop
        {
            get { return _isOpenSearchPop; }
            set
            {
                _isOpenSearchPop = value;
                RaisePropertyChanged("IsOpenSearchPop");
            }
        }

        private bool _isOpenAddAction;

        /// <summary>
        /// 添加import弹出开关
        /// </summary>
        public bool IsOpenAddAction
        {
            get { return _isOpenAddAction; }
            set
            {
                _isOpenAddAction = value;
                RaisePropertyChanged("IsOpenAddAction");
            }
        }

        private bool _isShowConversationEmpty = false;

        /// <summary>
        /// 显示会话为空
        /// </summary>
        public bool IsShowConversationEmpty
        {
            get { return _isShowConversationEmpty; }
            set
            {
                _isShowConversationEmpty = value;
                RaisePropertyChanged("IsShowConversationEmpty");
            }
        }

        /// <summary>
        /// Starts as an empty collection, not null. The setter replaces the whole collection, which
        /// views bound to the old instance notice only through the property change.
        /// </summary>
        private ObservableCollection<Conversation> _conversationDataItem = new ObservableCollection<Conversation>();

        /// <summary>
        ///  左侧搜索返回数据集合
        /// </summary>
        public ObservableCollection<Conversation> ConversationDataItem
        {
            get { return _conversationDataItem; }
            set
            {
                _conversationDataItem = value;
                RaisePropertyChanged("ConversationDataItem");
            }
        }

        private Conversation _selectedConversation;

        /// <summary>
        /// 当前选中的会话
        /// </summary>
        public Conversation SelectedConversation
        {
            get { return _selectedConversation; }
            // No equality check: assigning the current conversation again reloads everything. The
            // create-group panel and the live button are reset first. Closing the create panel
            // also clears SelectedCreateConversationData through its setter.
            set
            {
                _selectedConversation = value;
                IsOpenGrouCreate = false;
                IsShowLiveButton = false;
                RaisePropertyChanged("SelectedConversation");

                if (IsTimLogin)
                {
                    // The clear is queued on the dispatcher rather than run inline, so it executes
                    // after this setter has returned.
                    DispatcherHelper.BeginInvoke(() =>
                    {
                        MessageDataItem.Clear();
                    });

                    if (value != null)
                    {
                        // C2C conversations request the peer's profile; group conversations
                        // request group info and show the live button.
                        if (value.convType == TIMConvType.C2C)
                        {
                            ControlManager.TIMProfileGetUserProfileList(new List<string>() { SelectedConversation.id });
                        }
                        if (value.convType == TIMConvType.GROUP)
                        {
                            ControlManager.TIMGroupGetGroupInfoList(new List<string>() { SelectedConversation.id });

                            IsShowLiveButton = true;
                            // tag is cast to TIMGroupType here, so group conversations must carry
                            // a TIMGroupType in tag. GetQueryContactData and CreateGroup both set
                            // it that way. For a LIVE_GROUP the member list request is issued
                            // twice, once here and once below.
                            if (TIMGroupType.LIVE_GROUP == (TIMGroupType)value.tag)
                            {
                                ControlManager.TIMGroupGetMemberInfoList(SelectedConversation.id);
                            }
                        }
                        // History is requested for every conversation type once the type-specific
                        // requests have been made.
                        ControlManager.TIMMsgGetMsgList(value.id, value.convType);
                        if (value.convType == TIMConvType.GROUP)
                        {
                            ControlManager.TIMGroupGetMemberInfoList(value.id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draft for the group being created. CreateGroupCommand sends its title, head_Image and
        /// tag, ChangeCreateGroupHeadImageCommand fills head_Image, and
        /// SelectedCreateConversationData copies the chosen type into tag.
        /// </summary>
        private Conversation _createConversation;

        /// <summary>
        /// 创建会话
        /// </summary>
        public Conversation CreateConversation
        {
            get { return _createConversation; }
            set
            {
                _createConversation = value;
                RaisePropertyChanged("CreateConversation");
            }
        }

        /// <summary>
        /// Null until the first search fills it. SearchContact uses null-conditional calls on it
        /// for that reason.
        /// </summary>
        private ObservableCollection<Conversation> _contactDataItem;
        /// <summary>
        ///  联系人数据集合
        /// </summary>
        public ObservableCollection<Conversation> ContactDataItem
        {
            get { return _contactDataItem; }
            set
            {
                _contactDataItem = value;
                RaisePropertyChanged("ContactDataItem");
            }
        }

        private ObservableCollection<Conversation> _contactGroupDataItem;
        /// <summary>
        /// 联系人群数据集合
        /// </summary>
        public ObservableCollection<Conversation> ContactGroupDataItem
        {
            get { return _contactGroupDataItem; }
            set
            {
                _contactGroupDataItem = value;
                RaisePropertyChanged("ContactGroupDataItem");
            }
        }

        private bool _isShowSearchNoData;

        /// <summary>
        /// 显示没有搜索到数据
        /// </summary>
        public bool IsShowSearchNoData
        {
            get { return _isShowSearchNoData; }
            set
            {
                _isShowSearchNoData = value;
                RaisePropertyChanged("IsShowSearchNoData");
            }
        }

        private bool _isShowSearchCenterBorder;

        /// <summary>
        /// 显示搜索结果间的分割线
        /// </summary>
        public bool IsShowSearchCenterBorder
        {
            get { return _isShowSearchCenterBorder; }
            set
            {
                _isShowSearchCenterBorder = value;
                RaisePropertyChanged("IsShowSearchCenterBorder");
            }
        }

        /// <summary>
        /// 主面板MARGIN
        /// </summary>
        public Thickness PanelMargin
        {
            get
            {
                // The layout and color getters below all branch on the same DalviTraTypeParams
                // product type. They are recomputed on each read, and no change notification is
                // raised for them, so a binding sees the value in effect when it reads.
                if (DalviTraTypeParams.Instance.DalviTraType == DalviTraTypeParam.xuexijz)
                {
                    return new Thickness(0, 0, 0, 0);
                }
                else
                {
                    return new Thickness(0, 19, 0, 0);
                }
            }
        }

        /// <summary>
        /// 主面板BORDER
        /// </summary>
        public Thickness PanelBorder
        {
            get
            {
                if (DalviTraTypeParams.Instance.DalviTraType == DalviTraTypeParam.xuexijz)
                {
                    return new Thickness(0, 0, 0, 0);
                }
                else
                {
                    return new Thickness(0, 1, 0, 0);
                }
            }
        }

        /// <summary>
        /// 选中颜色
        /// </summary>
        public string SelectedColor
        {
            get
            {
                if (DalviTraTypeParams.Instance.DalviTraType == DalviTraTypeParam.xuexijz)
                {
                    // The selected color is also passed to the right-click menus as their
                    // highlight color.
                    return "#417FF9";
                }
                else
                {
                    return "#13C2C2";
                }
            }
        }

        /// <summary>
        /// 聊天背景颜色
        /// </summary>
        public string ChartBackgroundColor
        {
            get
            {
                if (DalviTraTypeParams.Instance.DalviTraType == DalviTraTypeParam.xuexijz)
                {
                    return "#FFFFFF";
                }
                else
                {
                    return "#C9F2F2";
                }
            }
        }

        /// <summary>
        /// 聊天边框颜色
        /// </summary>
        public string ChartBorderColor
        {
            get
            {
                if (DalviTraTypeParams.Instance.DalviTraType == DalviTraTypeParam.xuexijz)
                {
                    return "#417FF9";
                }
                else
                {
                    return "#A4E6E6";
                }
            }
        }

        private RelayCommand _openSearchPopUpCommand;

        /// <summary>
        /// 打开搜索弹出
        /// </summary>
        public RelayCommand OpenSearchPopUpCommand
        {
            get
            {
                return _openSearchPopUpCommand ?? (_openSearchPopUpCommand = new RelayCommand(() =>
                {
                    // When not logged in, the command calls ReLoginTIM and returns without opening
                    // anything. The same guard opens many of the commands below.
                    if (!IsTimLogin){
                        KickedOfflineController.ReLoginTIM();
                        return;
                    }
                    // The popup is opened 100 ms later rather than immediately.
                    TimerHelper.Deley(100, () => { IsOpenSearchPop = true; });
                }));
            }
        }


        private RelayCommand _closeSearchCommand;

        /// <summary>
        /// 关闭搜索弹出
        /// </summary>
        public RelayCommand CloseSearchCommand
        {
            get
            {
                return _closeSearchCommand ?? (_closeSearchCommand = new RelayCommand(() =>
                {
                    if (!IsTimLogin)
                    {
                        KickedOfflineController.ReLoginTIM();
                        return;
                    }
                    // Clearing the text schedules SearchContact, which empties both result lists
                    // and shows the no-data state.
                    SearchText = string.Empty;
                    IsOpenSearchPop = false;
                }));
            }
        }

        private RelayCommand _openAddActionPopUpCommand;

        /// <summary>
        /// 打开新建菜单
        /// </summary>
        public RelayCommand OpenAddActionPopUpCommand
        {
            get
            {
                return _openAddActionPopUpCommand ?? (_openAddActionPopUpCommand = new RelayCommand(() =>
                {
                    if (!IsTimLogin)
                    {
                        KickedOfflineController.ReLoginTIM();
                        return;
                    }
                    IsOpenAddAction = true;
                    // Opening the new-chat menu closes the search popup, so the two are never open
                    // together.
                    IsOpenSearchPop = false;
                }));
            }
        }

        private RelayCommand _addGroupChatCommand;

        /// <summary>
        /// 打开发起聊天
        /// </summary>
        public RelayCommand AddGroupChatCommand
        {
            get
            {
                return _addGroupChatCommand ?? (_addGroupChatCommand = new RelayCommand(() =>
                {
                    IsOpenAddAction = false;
                    // Seeds the staff picker with the logged-in user flagged IsCreatePeople.
                    // CreateGroup and CreateGroupInviteMember use that flag to move the creator to
                    // the front of the member list.
                    var newitem = new List<TIMPersonnelInfoModel>() { new TIMPersonnelInfoModel()
                    {
                         Id = UserInfo.User.user_id,
                         IsCreatePeople = true,
                         Name = UserInfo.User.real_name,
                         TimId = Config.login_user_id,
                         Head_Image = UserInfo.User.avatar_url
                    } };
                    AddPersonnelVM.Instance.Show(SendMessageType.NULL, newitem);
                }));
            }
        }


        private RelayCommand<Conversation> _selectedConversationCommand;

        /// <summary>
        /// 选择左侧会话
        /// </summary>
        public RelayCommand<Conversation> SelectedConversationCommand
        {
            get
            {
                return _selectedConversationCommand ?? (_selectedConversationCommand = new RelayCommand<Conversation>((data) =>
                {
                    IsOpenGrouMore = false;
                    // The expanded member list collapses only when switching to a different
                    // conversation. The assignment below still runs for the same one and reloads
                    // it through the setter.
                    if (SelectedConversation != data)
                    {
                        IsShowMoreMember = false;
                    }
                    SelectedConversation = data;
                }));
            }
        }

        private RelayCommand<Conversation> _closeConversationCommand;

        /// <summary>
        /// 关闭会话
        /// </summary>
        public RelayCommand<Conversation> CloseConversationCommand
        {
            get
            {
                return _closeConversationCommand ?? (_closeConversationCommand = new RelayCommand<Conversation>((data) =>
                {
                    // The conversation is deleted in the SDK and removed locally. The selection is
                    // then cleared even if a different conversation was selected. data must be
                    // non-null.
                    ControlManager.TIMConvDelete(data.id, data.convType);
                    ConversationDataItem.Remove(data);
                    SelectedConversation = null;
                    // ObservableCollection.Remove already notifies; this extra property
                    // notification makes bindings re-read the collection as a whole.
                    RaisePropertyChanged("ConversationDataItem");
                    CheckConversationEmpty();
                }));
            }
        }

        /// <summary>
        /// 检测会话是否为空
        /// </summary>
        public void CheckConversationEmpty()
        {
            // Shows the empty state when the list is null or empty, or when its only entry is a
            // SYSTEM conversation. For example, [SYSTEM] shows it, while [SYSTEM, C2C] hides it.
            if (ConversationDataItem == null || ConversationDataItem.Count == 0)
            {
                IsShowConversationEmpty = true;
                return;
            }
            else if (ConversationDataItem.Count == 1 && ConversationDataItem[0].convType == TIMConvType.SYSTEM)
            {
                IsShowConversationEmpty = true;
                return;
            }

            IsShowConversationEmpty = false;
        }

        private RelayCommand<FrameworkElement> _selectedContactCommand;

        /// <summary>
        /// 选择联系人
        /// </summary>
        public RelayCommand<FrameworkElement> SelectedContactCommand
        {
            get
            {
                return _selectedContactCommand ?? (_selectedContactCommand = new RelayCommand<FrameworkElement>((element) =>
                {
                    IsOpenSearchPop = false;
                    // Fills department, phone and job title on the group member lists from
                    // StaffList. When StaffList is still empty those fields are filled later by an
                    // HTTP callback, after the info view has already opened.
                    RefreshStaffListWithContactList();
                    // The clicked element's Tag must be a Contact. The view is placed relative to
                    // the element with no offset.
                    OpenUserInfoView(element, (Contact)element.Tag);
                }));
            }
        }

        private RelayCommand<FrameworkElement> _selectedContactRightCommand;

        /// <summary>
        /// 选择联系人右侧
        /// </summary>
        public RelayCommand<FrameworkElement> SelectedContactRightCommand
        {
            get
            {
                return _selectedContactRightCommand ?? (_selectedContactRightCommand = new RelayCommand<FrameworkElement>((element) =>
                {
                    IsOpenSearchPop = false;
                    RefreshStaffListWithContactList();
                    // Same as SelectedContactCommand, but passes offsets of -300 and -160 to
                    // PositionHelper.GetAbsolutePlacement.
                    OpenUserInfoView(element, (Contact)element.Tag, -300, -160);
                }));
            }
        }

        private RelayCommand<Conversation> _checkConversationCommand;

        /// <summary>
        /// 会话搜索选择
        /// </summary>
        public RelayCommand<Conversation> CheckConversationCommand
        {
            get
            {
                return _checkConversationCommand ?? (_checkConversationCommand = new RelayCommand<Conversation>((Conversation conv) =>
                {
                    // Picks a search result: the conversation is selected or created, and clearing
                    // SearchText then schedules a search that empties the result lists.
                    SelectedConversationForChart(conv.id, conv.convType);
                    IsOpenSearchPop = false;
                    SearchText = string.Empty;
                }));
            }
        }

        /// <summary>
        /// 会话右键菜单
        /// </summary>
        private RelayCommand<FrameworkElement> _conversationMenuCommand;

        public RelayCommand<FrameworkElement> ConversationMenuCommand
        {
            get
            {
                return _conversationMenuCommand ?? (_conversationMenuCommand = new RelayCommand<FrameworkElement>((FrameworkElement element) =>
                {
                    if (!IsTimLogin){
                        KickedOfflineController.ReLoginTIM();
                        return;
                    }

                    // The element's Tag must be a Conversation. The menu always has the remove
                    // entry, adds the contact entry for C2C or the group-settings entry for GROUP,
                    // and exactly one of the pin or unpin entries depending on
                    // IsUpperTopConversation.
                    Conversation conv = (Conversation)element.Tag;
                    List<ListAlertItem> items = new List<ListAlertItem>();
                    items.Add(ListAlertItem.IMDeleteConversation);
                    if (conv.convType == TIMConvType.C2C)
                    {
                        items.Add(ListAlertItem.IMContactInfo);
                    }
                    if (conv.convType == TIMConvType.GROUP)
                    {
                        items.Add(ListAlertItem.IMGroupSetting);
                    }
                    if (conv.IsUpperTopConversation)
                    {
                        items.Add(ListAlertItem.IMUnUpperTopConversation);
                    }
                    if (!conv.IsUpperTopConversation)
                    {
                        items.Add(ListAlertItem.IMUpperTopConversation);
                    }
                    RightMenuVM.Instance.Show(items, (ListAlertItem item) =>
                    {
                        // Matches on item.Name, so the case labels must equal the display names of
                        // the ListAlertItem entries added above, character for character.
                        switch (item.Name)
                        {
                            case "移除会话":
                                CloseConversationCommand.Execute(conv);
                                break;
                            case "个人信息":
                                // Selecting the conversation first runs the SelectedConversation
                                // setter and its SDK requests. The Contact is then built from the
                                // conversation's own fields and filled in from StaffList.
                                SelectedConversation = conv;
                                SelectedConversation.isChecked = true;
                                IsOpenGrouMore = false;
                                IsOpenContactInfo = false;

                                Contact con = new Contact();
                                con.id = conv.id;
                                con.head_Image = conv.head_Image;
                                con.name = conv.title;
                                RefreshStaffListWithContact(con, conv.id);
                                OpenUserInfoView(element, con);
                                break;
                            case "群设置":
                                {
                                    SelectedConversation = conv;
                                    SelectedConversation.isChecked = true;
                                    // IsCanEditGroup starts at false for the settings panel, and
                                    // ChangeGroupHeadImageCommand refuses while it stays false.
                                    // Both member lists are cleared before the fresh group info
                                    // and member requests are issued.
                                    IsCanEditGroup = false;
                                    IsOpenGrouMore = true;
                                    GroupContactDataItem.Clear();
                                    TakeGroupContactDataItem.Clear();
                                    ControlManager.TIMGroupGetGroupInfoList(new List<string>() { conv.id });
                                    ControlManager.TIMGroupGetMemberInfoList(conv.id);
                                }
                                break;
                            case "置顶聊天":
                                {
                                    // The HTTP API takes its own conversation-type code: 2 for C2C
                                    // and 1 for GROUP. Any other type keeps 0 and sends no
                                    // request. This branch passes 1 as the third argument and the
                                    // unpin branch passes 0.
                                    int conv_type = 0;
                                    switch (conv.convType)
                                    {
                                        case TIMConvType.C2C:
                                            conv_type = 2;
                                            break;
                                        case TIMConvType.GROUP:
                                            conv_type = 1;
                                            break;
                                    }
                                    if (conv_type != 0)
                                    {
                                        HttpHelper.Post(HttpParam.UpdatetOp(conv.id, conv_type, 1), (string json, ResponseModel model) =>
                                        {
                                            // On success the list is re-sorted with the pinned
                                            // conversations. The error callback is empty, so a
                                            // failure leaves the list unchanged with no message.
                                            ChartControlManager.SortWhithOpConversation(ConversationDataItem.ToList(), true);
                                        }, (string error) =>
                                        {
                                        }, false, true);
                                    }
                                }
                                break;
                            case "取消置顶":
                                {
                                    int conv_type = 0;
                                    switch (conv.convType)
                                    {
                                        case TIMConvType.C2C:
                                            conv_type = 2;
                                            break;
                                        case TIMConvType.GROUP:
                                            conv_type = 1;
                                            break;
                                    }
                                    if (conv_type != 0)
                                    {
                                        HttpHelper.Post(HttpParam.UpdatetOp(conv.id, conv_type, 0), (string json, ResponseModel model) =>
                                        {
                                            ChartControlManager.SortWhithOpConversation(ConversationDataItem.ToList(), true);
                                        }, (string error) =>
                                        {
                                        }, false, true);
                                    }
                                }
                                break;
                        }
                    }, -20, -20, SelectedColor);
                }));
            }
        }

        //搜索
        private void SearchContact()
        {
            // Empty text clears both result lists and shows the no-data state. Otherwise only the
            // joined group list is requested; the result lists are rebuilt in GetQueryContactData,
            // which takes the group details.
            if (string.IsNullOrEmpty(SearchText))
            {
                ContactDataItem?.Clear();
                ContactGroupDataItem?.Clear();
                IsShowSearchNoData = true;
                RaisePropertyChanged("ContactDataItem");
            }
            else
            {
                IsOpenSearchPop = true;
                ControlManager.TIMGroupGetJoinedGroupList();
            }
        }

        //选中会话并通知chart
        private void SelectedConversationForChart(string id, TIMConvType convType)
        {
            // If the conversation is already listed, it becomes the only checked item and the list
            // is re-sorted. Otherwise the SDK is asked to create it, and it is selected once created.
            var conv_temp = ConversationDataItem.FirstOrDefault(r => r.id == id);
            if (conv_temp != null)
            {
                // Every listed conversation is unchecked before the target is checked, so only one
                // stays marked.
                foreach (var conv in ConversationDataItem)
                {
                    if (conv.isChecked)
                    {
                        conv.isChecked = false;
                    }
                }
                conv_temp.isChecked = true;
                SelectedConversation = conv_temp;
                // Re-sorts after selecting, passing false where the pin and unpin paths pass true.
                ChartControlManager.SortWhithOpConversation(ConversationDataItem.ToList(), false);
                RaisePropertyChanged("ConversationDataItem");
            }
            else
            {
                // The flag is set before the create request, not after. The selection for a newly
                // created conversation is made by SelectedConver's delayed lookup, not in this
                // method.
                ConversationReceiveController.ActivelyCreate = true;
                ControlManager.TIMConvCreate(id, convType);
            }
            // Runs on both paths. It also cancels the AddPersonnelVM picker through HideAllPop.
            HideAllPop();
        }

        //添加常用联系人
        private void AddCommonlyUsedTopContacts(string uId)
        {
            // Fire-and-forget: both callbacks are empty, so a failure is silent. uid may be null
            // when CreateGroup cannot find the matching staff entry.
            HttpHelper.Post(HttpParam.AddCommonlyUsedTopContacts(uId), (string result, ResponseModel response) =>
            {
            }, (string err) =>
            {
            }, false, true);
        }
        #endregion

        #region 右侧群

        private bool _isOpenGrouMore = false;

        /// <summary>
        /// 打开更多
        /// </summary>
        public bool IsOpenGrouMore
        {
            get { return _isOpenGrouMore; }
            set
            {
                _isOpenGrouMore = value;
                RaisePropertyChanged("IsOpenGrouMore");
            }
        }

        private bool _isOpenGrouCreate = false;
        /// <summary>
        /// 打开群创建
        /// </summary>
        public bool IsOpenGrouCreate
        {
            get { return _isOpenGrouCreate; }
            // Opening sets the selected group type to GroupTypeDataItem[0]; closing sets it to
            // null. The SelectedConversation setter and HideAllPop both close it, so those also
            // null the selection.
            set
            {
                _isOpenGrouCreate = value;
                if (value)
                {
                    SelectedCreateConversationData = GroupTypeDataItem[0];
                }
                else
                {
                    SelectedCreateConversationData = null;
                }
                RaisePropertyChanged("IsOpenGrouCreate");
            }
        }

        /// <summary>
        /// 是否显示直播室按钮
        /// </summary>
        private bool _isShowLiveButton;
        public bool IsShowLiveButton
        {
            get => _isShowLiveButton;
            set
            {
                _isShowLiveButton = value;
                RaisePropertyChanged("IsShowLiveButton");
            }
        }

        private string _sendContent;

        /// <summary>
        /// 发送内容
        /// </summary>
        public string SendContent
        {
            get { return _sendContent; }
            set
            {
                _sendContent = value;
                RaisePropertyChanged("SendContent");
            }
        }

        private bool _isMain;

        public bool IsMain
        {
            get { return _isMain; }
            set
            {
                _isMain = value;
                RaisePropertyChanged("IsMain");
            }
        }

        private ObservableCollection<Message> _messageDataItem = new ObservableCollection<Message>();

        /// <summary>
        /// 消息集合
        /// </summary>
        public ObservableCollection<Message> MessageDataItem
        {
            get { return _messageDataItem; }
            set
            {
                _messageDataItem = value;
                RaisePropertyChanged("MessageDataItem");
            }
        }

        private ObservableCollection<CreateConversationData> _groupTypeDataItem;
        /// <summary>
        /// 群类型
        /// </summary>
        public ObservableCollection<CreateConversationData> GroupTypeDataItem
        {
            get { return _groupTypeDataItem; }
            set
            {
                _groupTypeDataItem = value;
                RaisePropertyChanged("GroupTypeDataItem");
            }
        }

        private CreateConversationData _selectedCreateConversationData;

        /// <summary>
        /// 群类型选择数据
        /// </summary>
        public CreateConversationData SelectedCreateConversationData
        {
            get { return _selectedCreateConversationData; }
            set
            {
                _selectedCreateConversationData = value;
                // The type is copied into the draft only when both are non-null. CreateGroup sets
                // IsOpenGrouCreate before it replaces CreateConversation, so it also sets tag
                // itself on the new draft.
                if (value != null && CreateConversation != null)
                {
                    CreateConversation.tag = value.Type;
                }
                RaisePropertyChanged("SelectedCreateConversationData");
            }
        }

        private bool _isCanEditGroup;

        /// <summary>
        /// 能否编辑群消息
        /// </summary>
        public bool IsCanEditGroup
        {
            get { return _isCanEditGroup; }
            set
            {
                _isCanEditGroup = value;
                RaisePropertyChanged("IsCanEditGroup");
            }
        }

        private RelayCommand _showGroupMoreCommand;

        /// <summary>
        /// 显示更多
        /// </summary>
        public RelayCommand ShowGroupMoreCommand
        {
            get
            {
                return _showGroupMoreCommand ?? (_showGroupMoreCommand = new RelayCommand(() =>
                {
                    if (!IsTimLogin) {
                        KickedOfflineController.ReLoginTIM();
                        return;
                    }
                    IsOpenGrouMore = true;
                    // Requires a selected conversation, whose id is read directly.
                    ControlManager.TIMGroupGetGroupInfoList(new List<string>() { SelectedConversation.id });
                }));
            }
        }

        private RelayCommand _hideGroupMoreCommand;

        /// <summary>
        /// 隐藏群更多
        /// </summary>
        public RelayCommand HideGroupMoreCommand
        {
            get
            {
                return _hideGroupMoreCommand ?? (_hideGroupMoreCommand = new RelayCommand(() =>
                {
                    IsOpenGrouMore = false;
                    IsOpenGrouCreate = false;
                }));
            }
        }

        private RelayCommand _quiteGroupCommand;

        /// <summary>
        /// 退出群
        /// </summary>
        public RelayCommand QuiteGroupCommand
        {
            get
            {
                return _quiteGroupCommand ?? (_quiteGroupCommand = new RelayCommand(() =>
                {
                    if (!IsTimLogin) {
                        KickedOfflineController.ReLoginTIM();
                        return;
                    }

                    // SelectedConversation is read inside the callback, when the user confirms,
                    // not when the command ran. The callback acts only when the returned object
                    // has this class's type and res is true.
                    ConfirmDialogVM.Instance.Show(this, "您确定要退出该群吗?", (obj, res) =>
                     {
                         if (obj.GetType() == GetType())
                         {
                             if (res)
                             {
                                 IsOpenGrouMore = false;
                                 //删除会话
                                 ControlManager.TIMConvDelete(SelectedConversation.id, SelectedConversation.convType);
                                 // The local conversation is deleted before quitting the group.
                                 // The item is then removed from the list, the selection is
                                 // cleared, and the empty state is rechecked.
                                 ControlManager.TIMGroupQuit(SelectedConversation.id);
                                 ConversationDataItem.Remove(SelectedConversation);
                                 SelectedConversation = null;
                                 CheckConversationEmpty();
                             }
                         }
                     });
                }));
            }
        }

        private RelayCommand _disbandGroupCommand;

        /// <summary>
        /// 解散群
        /// </summary>
        public RelayCommand DisbandGroupCommand
        {
            get
            {
                return _disbandGroupCommand ?? (_disbandGroupCommand = new RelayCommand(() =>
                {
                    if (!IsTimLogin) {
                        KickedOfflineController.ReLoginTIM();
                        return;
                    }

                    ConfirmDialogVM.Instance.Show(this, "您确定要解散该群吗?", (obj, res) =>
                    {
                        if (obj.GetType() == GetType())
                        {
                            if (res)
                            {
                                IsOpenGrouMore = false;
                                //删除会话
                                ControlManager.TIMConvDelete(SelectedConversation.id, SelectedConversation.convType);
                                // The conversation is captured before the HTTP call, so the
                                // success callback removes the right item even if the selection
                                // changes while the request is running. The SDK conversation is
                                // deleted before the server confirms the disband.
                                var group_conv = SelectedConversation;
                                HttpHelper.Post(HttpParam.DisMissGroup(group_conv.id), (string json, ResponseModel model) =>
                                {
                                    ConversationDataItem.Remove(group_conv);
                                    SelectedConversation = null;
                                    CheckConversationEmpty();
                                }, true, true);
                            }
                        }
                    });
                }));
            }
        }

        private RelayCommand<string> _sendMessageCommand;

        /// <summary>
        /// 发送文本消息
        /// </summary>
        public RelayCommand<string> SendMessageCommand
        {
            get
            {
                return _sendMessageCommand ?? (_sendMessageCommand = new RelayCommand<string>((string content) =>
                {
                    if (!IsTimLogin) {
                        KickedOfflineController.ReLoginTIM();
                        return;
                    }
                    
                    // content must be non-null because Trim is called on it. Blank text or a
                    // selected conversation without an id sends nothing. The untrimmed content is
                    // what gets sent.
                    if (string.IsNullOrEmpty(content.Trim()) || string.IsNullOrEmpty(SelectedConversation.id)) return;
                    List<Elem> elem_array = new List<Elem>()
                    {
                        new Elem()
                        {
                            elem_type = TIMElemType.TEXT,
                            text_elem_content = content
                        }
                    };

                    // Local copy of the outgoing text message, stamped with the client time and
                    // marked as from self. It is stored in MessageReceiveController.old_message
                    // before sending, and the same object is passed to the send call.
                    var tim_msg = new Message()
                    {
                        message_elem_array = elem_array,
                        message_conv_id = SelectedConversation.id,
                        message_conv_type = SelectedConversation.convType,
                        message_sender = Config.login_user_id,
                        message_priority = TIMMsgPriority.NORMAL,
                        message_client_time = Tools.GetTimeStamp(true),
                        message_server_time = Tools.GetTimeStamp(true),
                        message_is_from_self = true,
                        message_sender_profile = Config.login_user
                    };
                    MessageReceiveController.old_message = tim_msg;
                    ControlManager.TIMMsgSendNewMsg(SelectedConversation.id, SelectedConversation.convType, Config.login_user, elem_array, tim_msg);
                }));
            }
        }

        private RelayCommand _sendImageMessageCommand;

        /// <summary>
        /// 发送图片消息
        /// </summary>
        public RelayCommand SendImageMessageCommand
        {
            get
            {
                return _sendImageMessageCommand ?? (_sendImageMessageCommand = new RelayCommand(() =>
                {
                    if (!IsTimLogin) {
                        KickedOfflineController.ReLoginTIM();
                        return;
                    }

                    // The image is sent at its original path with HD level. There is no size check
                    // and no local copy stored, and the cancel callback does nothing.
                    // SelectedConversation is read when the file has been chosen.
                    FileManager.ImportFileByType(FileManager.LocalFileType.IMG, false, (path) =>
                    {
                        List<Elem> elem_array = new List<Elem>()
                        {
                            new Elem()
                            {
                                elem_type = TIMElemType.IMAGE,
                                image_elem_orig_path = path,
                                image_elem_level = TIMImageLevel.HD
                            }
                        };
                        ControlManager.TIMMsgSendNewMsg(SelectedConversation.id, SelectedConversation.convType, Config.login_user, elem_array);
                    }, () => { });
                }));
            }
        }

        private RelayCommand _toLivePageCommand;

        /// <summary>
        /// 打开直播页面命令
        /// </summary>
        public RelayCommand ToLivePageCommand
        {
            get
            {
                return _toLivePageCommand ?? (_toLivePageCommand = new RelayCommand(() =>
                {
                    // The member list is always passed. The group id is added only for a GROUP
                    // conversation whose tag is LIVE_GROUP, so receivers must handle a dictionary
                    // without it.
                    Dictionary<string, dynamic> data = new Dictionary<string, dynamic>();
                    data.Add("群组人员", GroupContactDataItem);
                    if (SelectedConversation.convType == TIMConvType.GROUP && 
                        SelectedConversation.tag== TIMGroupType.LIVE_GROUP)
                    {
                        data.Add("群组ID", SelectedConversation.id);
                    }
                    Send(HomeEvents.OpenLivePage, data);
                }));
            }
        }

        private RelayCommand<FrameworkElement> _chartContentMenuCommand;
        /// <summary>
        /// 消息右键菜单
        /// </summary>
        public RelayCommand<FrameworkElement> ChartContentMenuCommand
        {
            get
            {
                return _chartContentMenuCommand ?? (_chartContentMenuCommand = new RelayCommand<FrameworkElement>((element) =>
                {
                    // The first element of the message decides the menu: TEXT offers copy and
                    // forward, IMAGE offers forward only, and any other type gets an empty menu.
                    Message message = (Message)element.Tag;
                    List<ListAlertItem> items = new List<ListAlertItem>();
                    switch (message.message_elem_array[0].elem_type)
                    {
                        case TIMElemType.TEXT:
                            items.Add(ListAlertItem.IMCopyElement);
                            items.Add(ListAlertItem.IMForwardElement);
                            break;
                        case TIMElemType.IMAGE:
                            items.Add(ListAlertItem.IMForwardElement);
                            break;
                        default:
                            break;
                    }
                    RightMenuVM.Instance.Show(items, (ListAlertItem item) =>
                    {
                        switch (item.Name)
                        {
                            case "复制":
                                {
                                    switch (message.message_elem_array[0].elem_type)
                                    {
                                        case TIMElemType.TEXT:
                                            // Copies the text shown in the TextReadOnly box under
                                            // the clicked element, not the message element's
                                            // content. If that box is not found, nothing is copied
                                            // and no tip appears.
                                            RichTextBoxReadOnly rtbc = UIFindHelper.FindChild<RichTextBoxReadOnly>(element, "TextReadOnly");
                                            if (rtbc != null)
                                            {
                                                Clipboard.Clear();
                                                Clipboard.SetText(rtbc.Text);
                                                TipManager.Tips("已复制到剪切板");
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                }
                            case "转发":
                                {
                                    // The forward works on a fastJSON deep copy, so setting the
                                    // logged-in user as sender does not alter the displayed
                                    // message.
                                    Message msg = fastJSON.JSON.DeepCopy(message);
                                    msg.message_sender = Config.login_user.user_profile_identifier;
                                    msg.message_sender_profile = Config.login_user;
                                    AddPersonnelVM.Instance.Show(SendMessageType.PersonForward, new List<Message>() { msg });
                                    break;
                                }
                            default:
                                break;
                        }
                    }, -20, -20, SelectedColor);
                }));
            }
        }

        private bool _isOpenContactInfo = false;

        /// <summary>
        /// 显示聊天对象资料
        /// </summary>
        public bool IsOpenContactInfo
        {
            get { return _isOpenContactInfo; }
            set
            {
                _isOpenContactInfo = value;
                RaisePropertyChanged("IsOpenContactInfo");
            }
        }

        private RelayCommand _checkSendMessageCommand;

        /// <summary>
        /// 隐藏所有POPUP
        /// </summary>
        public RelayCommand CheckSendMessageCommand
        {
            get
            {
                return _checkSendMessageCommand ?? (_checkSendMessageCommand = new RelayCommand(() =>
                {
                    // Only these two flags are closed; HideAllPop covers the others.
                    IsOpenGrouMore = false;
                    IsOpenContactInfo = false;
                }));
            }
        }

        private RelayCommand<FrameworkElement> _checkSendMessageWithChartCommand;

        /// <summary>
        /// 关于聊天PANEL内点击操作
        /// </summary>
        public RelayCommand<FrameworkElement> CheckSendMessageWithChartCommand
        {
            get
            {
                return _checkSendMessageWithChartCommand ?? (_checkSendMessageWithChartCommand = new RelayCommand<FrameworkElement>((FrameworkElement element) =>
                {
                    Message msg = (Message)element.Tag;
                    IsOpenGrouMore = false;
                    IsOpenContactInfo = false;
                    // Custom-element messages stop here, after the popups are closed. For any
                    // other message, the sender's profile (which must be non-null) is turned into
                    // a Contact and shown in the info view.
                    if (msg.message_elem_array != null && msg.message_elem_array.Count > 0 &&
                        msg.message_elem_array[0].elem_type == TIMElemType.CUSTOM)
                    {
                        return;
                    }

                    var con = new Contact();
                    con.id = msg.message_sender_profile.user_profile_identifier;
                    con.head_Image = msg.message_sender_profile.user_profile_face_url;
                    con.name = msg.message_sender_profile.user_profile_nick_name;
                    RefreshStaffListWithContact(con, msg.message_sender_profile.user_profile_identifier);
                    OpenUserInfoView(element, con, -300, -160);
                }));
            }
        }

        /// <summary>
        /// 刷新联系人详细
        /// </summary>
        private void RefreshStaffListWithContact(Contact contact, string tim_id)
        {
            // When StaffList is empty, the whole staff list is fetched with GetContactsInfo(0) and
            // replaces StaffList, and the contact is filled in the callback after the caller has
            // moved on. If the fetched list is still empty, the next call fetches again.
            if(StaffList.Count == 0)
            {
                HttpHelper.Post(HttpParam.GetContactsInfo(0), (string result, ResponseModel response) =>
                {
                    StaffList = response.GetListData<StaffInfoModel>();
                    // Matches staff by tim_uid. Department name and full name come from the first
                    // department only: a staff member in departments [A, B] gets A. Phone and job
                    // title are copied whenever a match exists.
                    var staff = StaffList.Find(e => e.tim_uid == tim_id);
                    if (staff != null)
                    {
                        if (staff.department_list != null && staff.department_list.Count > 0)
                        {
                            contact.dep_name = staff.department_list[0].name;
                            contact.dep_fullname = staff.department_list[0].full_name;
                        }
                        contact.phone = staff.phone;
                        contact.jobtitle = staff.job_title;
                    }
                }, (string err) =>
                {
                }, false, true);
            }
            else
            {
                // Cached path: the same lookup and copying as the callback above, done
                // synchronously.
                var staff = StaffList.Find(e => e.tim_uid == tim_id);
                if (staff != null)
                {
                    if (staff.department_list != null && staff.department_list.Count > 0)
                    {
                        contact.dep_name = staff.department_list[0].name;
                        contact.dep_fullname = staff.department_list[0].full_name;
                    }
                    contact.phone = staff.phone;
                    contact.jobtitle = staff.job_title;
                }
            }
        }

        /// <summary>
        /// 刷新联系人列表
        /// </summary>
        private void RefreshStaffListWithContactList()
        {
            if(StaffList.Count == 0)
            {
                // The fetch branch fills only GroupContactDataItem. GroupCreateContactDataItem is
                // filled only in the branch below, where StaffList was already loaded.
                HttpHelper.Post(HttpParam.GetContactsInfo(0), (string result, ResponseModel response) =>
                {
                    StaffList = response.GetListData<StaffInfoModel>();
                    foreach (var item in GroupContactDataItem)
                    {
                        var staff = StaffList.Find(e => e.tim_uid == item.id);
                        if (staff != null)
                        {
                            if (staff.department_list != null && staff.department_list.Count > 0)
                            {
                                item.dep_name = staff.department_list[0].name;
                                item.dep_fullname = staff.department_list[0].full_name;
                            }
                            item.phone = staff.phone;
                            item.jobtitle = staff.job_title;
                        }
                    }
                }, (string err) =>
                {
                }, false, true);
            }
            else
            {
                // Each member is updated in place, matched by tim_uid against StaffList with the
                // first department used, as in RefreshStaffListWithContact.
                foreach (var item in GroupContactDataItem)
                {
                    var staff = StaffList.Find(e => e.tim_uid == item.id);
                    if (staff != null)
                    {
                        if (staff.department_list != null && staff.department_list.Count > 0)
                        {
                            item.dep_name = staff.department_list[0].name;
                            item.dep_fullname = staff.department_list[0].full_name;
                        }
                        item.phone = staff.phone;
                        item.jobtitle = staff.job_title;
                    }
                }

                foreach (var item in GroupCreateContactDataItem)
                {
                    var staff = StaffList.Find(e => e.tim_uid == item.id);
                    if (staff != null)
                    {
                        if (staff.department_list != null && staff.department_list.Count > 0)
                        {
                            item.dep_name = staff.department_list[0].name;
                            item.dep_fullname = staff.department_list[0].full_name;
                        }
                        item.phone = staff.phone;
                        item.jobtitle = staff.job_title;
                    }
                }
            }
        }

        /// <summary>
        /// 打开个人信息面板
        /// </summary>
        private void OpenUserInfoView(FrameworkElement element, Contact contact, double offsetx = 0, double offsety = 0)
        {
            SingletonVM<QPopDialogVM>.Instance.Show(new ContactInfoView(), "", (_handler) =>
            {
                // If the info window is already open, it is only brought forward after 100 ms.
                // ContactInfoVM is not shown the new contact in that case.
                if (_handler.IsVisible)
                {
                    TimerHelper.Deley(100, () =>
                    {
                        _handler.Activate();
                    });
                    return;
                }      
                // The window is sized before the element check, so a null element leaves a sized
                // window that is never shown.
                _handler.Width = 315;
                _handler.Height = 445;         
                if (element == null) return;
                // Places the window at the element's absolute position shifted by the given
                // offsets. The contact is handed to ContactInfoVM after Show.
                Rect p = PositionHelper.GetAbsolutePlacement(element, offsetx, offsety);
                _handler.WindowStartupLocation = WindowStartupLocation.Manual;
                _handler.Left = p.X;
                _handler.Top = p.Y;
                _handler.Show();
                ContactInfoVM.Instance.Show(contact);
            }, () =>
            {
                // When the popup closes, the main window is activated again if there is one.
                Application.Current.MainWindow?.Activate();
            });
        }

        /// <summary>
        /// Same flow as the element overload, but it takes a screen position directly and has no
        /// null check before Show.
        /// </summary>
        private void OpenUserInfoView(Point pos, Contact contact)
        {
            SingletonVM<QPopDialogVM>.Instance.Show(new ContactInfoView(), "", (_handler) =>
            {
                if (_handler.IsVisible)
                {
                    TimerHelper.Deley(100, () =>
                    {
                        _handler.Activate();
                    });
                    return;
                }
                _handler.Width = 315;
                _handler.Height = 445;
                _handler.WindowStartupLocation = WindowStartupLocation.Manual;
                _handler.Left = pos.X;
                _handler.Top = pos.Y;
                _handler.Show();
                ContactInfoVM.Instance.Show(contact);
            }, () =>
            {
                Application.Current.MainWindow?.Activate();
            });
        }

        /// <summary>
        /// Holds at most six members of the draft group plus one trailing Contact with type 1, as
        /// built by CreateGroup and CreateGroupInviteMember.
        /// </summary>
        private ObservableCollection<Contact> _takeCreateGroupContactDataItem = new ObservableCollection<Contact>();

        /// <summary>
        /// 创建群组成员取前6
        /// </summary>
        public ObservableCollection<Contact> TakeCreateGroupContactDataItem
        {
            get { return _takeCreateGroupContactDataItem; }
            set
            {
                _takeCreateGroupContactDataItem = value;
                RaisePropertyChanged("TakeCreateGroupContactDataItem");
            }
        }

        private ObservableCollection<Contact> _groupCreateContactDataItem = new ObservableCollection<Contact>();

        /// <summary>
        /// 群组创建成员
        /// </summary>
        public ObservableCollection<Contact> GroupCreateContactDataItem
        {
            get { return _groupCreateContactDataItem; }
            set
            {
                _groupCreateContactDataItem = value;
                RaisePropertyChanged("GroupCreateContactDataItem");
            }
        }

        private ObservableCollection<Contact> _takeGroupContactDataItem = new ObservableCollection<Contact>();

        /// <summary>
        /// 群组成员取前6
        /// </summary>
        public ObservableCollection<Contact> TakeGroupContactDataItem
        {
            get { return _takeGroupContactDataItem; }
            set
            {
                _takeGroupContactDataItem = value;
                RaisePropertyChanged("TakeGroupContactDataItem");
            }
        }

        /// <summary>
        /// Only read and cleared in this class. Its entries are updated in place by
        /// RefreshStaffListWithContactList.
        /// </summary>
        private ObservableCollection<Contact> _groupContactDataItem = new ObservableCollection<Contact>();

        /// <summary>
        /// 群组成员
        /// </summary>
        public ObservableCollection<Contact> GroupContactDataItem
        {
            get { return _groupContactDataItem; }
            set
            {
                _groupContactDataItem = value;
                RaisePropertyChanged("GroupContactDataItem");
            }
        }

        /// <summary>
        /// Read by SaveMyGroupInfo_NickName for the member id and name card.
        /// </summary>
        private Contact _myContact;

        /// <summary>
        /// 自己在群内的权限
        /// </summary>
        public Contact MyContact
        {
            get { return _myContact; }
            set
            {
                _myContact = value;
                RaisePropertyChanged("MyContact");
            }
        }

        private bool _isShowMoreMember;
        /// <summary>
        /// 展开更多群组成员
        /// </summary>
        public bool IsShowMoreMember
        {
            get { return _isShowMoreMember; }
            set
            {
                _isShowMoreMember = value;
                RaisePropertyChanged("IsShowMoreMember");
            }
        }

        private bool _isShowCreateMember;

        /// <summary>
        /// 展开更多群创建组成员
        /// </summary>
        public bool IsShowCreateMember
        {
            get { return _isShowCreateMember; }
            set
            {
                _isShowCreateMember = value;
                RaisePropertyChanged("IsShowCreateMember");
            }
        }

        private RelayCommand _addGroupMembersCommand;

        /// <summary>
        /// 添加群成员
        /// </summary>
        public RelayCommand AddGroupMembersCommand
        {
            get
            {
                return _addGroupMembersCommand ?? (_addGroupMembersCommand = new RelayCommand(() =>
                {
                    if (!IsTimLogin) {
                        KickedOfflineController.ReLoginTIM();
                        return;
                    }

                    // Current members with a non-null id are handed to the picker as pre-selected
                    // people, flagged GroupInvite.
                    var items = new List<TIMPersonnelInfoModel>();
                    foreach (var item in GroupContactDataItem)
                    {
                        if (item.id != null)
                        {
                            var newitem = new TIMPersonnelInfoModel()
                            {
                                Name = item.name,
                                TimId = item.id
                            };
                            items.Add(newitem);
                        }
                    }
                    AddPersonnelVM.Instance.Show(SendMessageType.GroupInvite, items);
                }));
            }
        }

        private RelayCommand _addCreateGroupMembersCommand;
        /// <summary>
        /// 添加群组创建成员
        /// </summary>
        public RelayCommand AddCreateGroupMembersCommand
        {
            get
            {
                return _addCreateGroupMembersCommand ?? (_addCreateGroupMembersCommand = new RelayCommand(() =>
                {
                    var items = new List<TIMPersonnelInfoModel>();
                    // Same as AddGroupMembersCommand but for the draft group's members, flagged
                    // CreateGroup. It has no login check.
                    foreach (var item in GroupCreateContactDataItem)
                    {
                        if (item.id != null)
                        {
                            var newitem = new TIMPersonnelInfoModel()
                            {
                                Name = item.name,
                                TimId = item.id
                            };
                            items.Add(newitem);
                        }
                    }
                    AddPersonnelVM.Instance.Show(SendMessageType.CreateGroup, items);
                }));
            }
        }

        private RelayCommand _checkGroupAllMembersCommand;
        /// <summary>
        /// 查看群组全员
        /// </summary>
        public RelayCommand CheckGroupAllMembersCommand
        {
            get
            {
                return _checkGroupAllMembersCommand ?? (_checkGroupAllMembersCommand = new RelayCommand(() =>
                {
                    if (!IsTimLogin) {
                        KickedOfflineController.ReLoginTIM();
                        return;
                    }

                    IsShowMoreMember = true;
                    // Expanding the member list also refreshes member details from StaffList.
                    RefreshStaffListWithContactList();
                }));
            }
        }

        private RelayCommand _checkCreateGroupAllMembersCommand;
        /// <summary>
        /// 查看创建群组全员
        /// </summary>
        public RelayCommand CheckCreateGroupAllMembersCommand
        {
            get
            {
                return _checkCreateGroupAllMembersCommand ?? (_checkCreateGroupAllMembersCommand = new RelayCommand(() =>
                {
                    IsShowCreateMember = true;
                    RefreshStaffListWithContactList();
                }));
            }
        }

        private RelayCommand _backCommand;
        /// <summary>
        /// 返回
        /// </summary>
        public RelayCommand BackCommand
        {
            get
            {
                return _backCommand ?? (_backCommand = new RelayCommand(() =>
                {
                    IsShowMoreMember = false;
                    IsShowCreateMember = false;
                }));
            }
        }

        private RelayCommand<Contact> _kickOutGroupCommand;

        /// <summary>
        /// 驱逐群成员
        /// </summary>
        public RelayCommand<Contact> KickOutGroupCommand
        {
            get
            {
                return _kickOutGroupCommand ?? (_kickOutGroupCommand = new RelayCommand<Contact>((Contact contact) =>
                {
                    if (!IsTimLogin) {
                        KickedOfflineController.ReLoginTIM();
                        return;
                    }
                    
                    // Only the SDK removal is requested. The local member lists are not changed
                    // here.
                    ControlManager.TIMGroupDeleteMember(SelectedConversation.id, new List<string>() { contact.id });
                }));
            }
        }

        private RelayCommand<Contact> _kickOutCreateGroupCommand;
        /// <summary>
        /// 驱逐群创建成员
        /// </summary>
        public RelayCommand<Contact> KickOutCreateGroupCommand
        {
            get
            {
                return _kickOutCreateGroupCommand ?? (_kickOutCreateGroupCommand = new RelayCommand<Contact>((Contact contact) =>
                {
                    // Removes the contact from both draft lists by id. Remove does nothing when no
                    // item matches. The six-item preview is not refilled, so it can show fewer
                    // entries than the full list holds.
                    GroupCreateContactDataItem.Remove(GroupCreateContactDataItem.FirstOrDefault(e => e.id == contact.id));
                    TakeCreateGroupContactDataItem.Remove(TakeCreateGroupContactDataItem.FirstOrDefault(e => e.id == contact.id));
                }));
            }
        }

        private RelayCommand _changeGroupHeadImageCommand;
        /// <summary>
        /// 修改群组头像
        /// </summary>
        public RelayCommand ChangeGroupHeadImageCommand
        {
            get
            {
                return _changeGroupHeadImageCommand ?? (_changeGroupHeadImageCommand = new RelayCommand(() =>
                {
                    if (!IsTimLogin) {
                        KickedOfflineController.ReLoginTIM();
                        return;
                    }

                    // Only permitted while IsCanEditGroup is true; the group-settings menu path
                    // sets it to false.
                    if (!IsCanEditGroup)
                    {
                        TipManager.Tips("非群主或管理员不能修改群头像");
                        return;
                    }

                    FileManager.ImportFileByType(FileManager.LocalFileType.IMG, false, (path) =>
                     {
                         // Files over 5 MB are rejected. The image is then compressed to a temp
                         // file with a GUID name, uploaded with BosHelper.Put, and the group's
                         // face URL is set to the returned URL. Failed compression or upload ends
                         // silently.
                         if (!CheckFileSize(path, 5))
                         {
                             return;
                         }

                         var thumbnailSavePath = FileManager.GetTempPath(Guid.NewGuid().ToString());

                         var compress_result = ImageCompressHelper.CompressImageFileTo(path, thumbnailSavePath, 128, 90);
                         if (compress_result)
                         {
                             BosHelper.Put(thumbnailSavePath, (bool result, string imageUrl) =>
                             {
                                 if (result)
                                 {
                                     // SelectedConversation is read when the upload finishes, so a
                                     // selection change during the upload changes which group gets
                                     // the new face.
                                     ControlManager.TIMGroupModifyGroupInfo(SelectedConversation.id, TIMGroupModifyInfoFlag.FACE_URL, imageUrl);
                                 }
                             }, "", "ktb/usercourse/");
                         }
                     }, () => { });
                }));
            }
        }

        private RelayCommand _changeCreateGroupHeadImageCommand;

        /// <summary>
        /// 修改创建群头像
        /// </summary>
        public RelayCommand ChangeCreateGroupHeadImageCommand
        {
            get
            {
                return _changeCreateGroupHeadImageCommand ?? (_changeCreateGroupHeadImageCommand = new RelayCommand(() =>
                {
                    FileManager.ImportFileByType(FileManager.LocalFileType.IMG, false, (path) =>
                    {
                        if (!CheckFileSize(path, 5))
                        {
                            return;
                        }

                        var thumbnailSavePath = FileManager.GetTempPath(Guid.NewGuid().ToString());

                        var compress_result = ImageCompressHelper.CompressImageFileTo(path, thumbnailSavePath, 128, 90);
                        if (compress_result)
                        {
                            BosHelper.Put(thumbnailSavePath, (result, imageUrl) =>
                            {
                                if (result)
                                {
                                    // Only the draft is updated. The image URL reaches the server
                                    // when CreateGroupCommand creates the group.
                                    CreateConversation.head_Image = imageUrl;
                                }
                            }, "", "ktb/usercourse/");
                        }
                    }, () => { });
                }));
            }
        }

        /// <summary>
        /// 检测文件大小
        /// </summary>
        /// <param name="path"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private bool CheckFileSize(string path, int size)
        {
            var mb = size;
            // The limit is size MiB in bytes: 5 gives 1048576 × 5 = 5,242,880. The check uses a
            // strict greater-than, so a file of exactly that size passes.
            long filesize = 1048576 * mb;
            // FileShare.ReadWrite lets the size be read even while another process has the file
            // open for writing. A missing file makes the FileStream constructor throw.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (fs.Length > filesize)
                {
                    // The tip text is fixed and does not change with the size argument.
                    TipManager.Tips("图片大小不超过5M");
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 状态改变锁
        /// </summary>
        public bool ChangeingStatus = false;

        private RelayCommand _changeOpConversation;

        /// <summary>
        /// 置顶取消置顶
        /// </summary>
        public RelayCommand ChangeOpConversation
        {
            get
            {
                return _changeOpConversation ?? (_changeOpConversation = new RelayCommand(() =>
                {
                    if (!IsTimLogin)
                    {
                        KickedOfflineController.ReLoginTIM();
                        return;
                    }

                    // ChangeingStatus is set just before the HTTP call and cleared in both
                    // callbacks, so clicks while a request is running are ignored.
                    if (ChangeingStatus)
                    {
                        return;
                    }
                    int status = -1;
                    // A pinned conversation sends 0 and an unpinned one sends 1. The
                    // conversation-type code follows the same 2/1 mapping as the right-click menu.
                    if (SelectedConversation.IsUpperTopConversation)
                    {
                        status = 0;
                    }
                    else
                    {
                        status = 1;
                    }
                    if (status == -1)
                    {
                        return;
                    }
                    int conv_type = 0;
                    switch (SelectedConversation.convType)
                    {
                        case TIMConvType.C2C:
                            conv_type = 2;
                            break;
                        case TIMConvType.GROUP:
                            conv_type = 1;
                            break;
                    }
                    if (conv_type == 0)
                    {
                        return;
                    }
                    ChangeingStatus = true;
                    HttpHelper.Post(HttpParam.UpdatetOp(SelectedConversation.id, conv_type, status), (string json, ResponseModel model) =>
                    {
                        ChangeingStatus = false;
                        ChartControlManager.SortWhithOpConversation(ConversationDataItem.ToList(), true);
                    }, (string error) => {
                        ChangeingStatus = false;
                    }, false, true);
                }));
            }
        }

        private RelayCommand _createGroupCommand;
        /// <summary>
        /// 创建群组
        /// </summary>
        public RelayCommand CreateGroupCommand
        {
            get
            {
                return _createGroupCommand ?? (_createGroupCommand = new RelayCommand(() =>
                {
                    List<GroupMemberInfo> list = new List<GroupMemberInfo>();
                    foreach (var item in GroupCreateContactDataItem)
                    {
                        // The logged-in user is left out of the member list sent to
                        // TIMGroupCreate.
                        if (item.id != Config.login_user_id)
                        {
                            var group = new GroupMemberInfo();
                            group.group_member_info_identifier = item.id;
                            list.Add(group);
                        }
                    }
                    // Title, head image and type all come from the draft. The popups are hidden
                    // right after the request without waiting for a result.
                    ControlManager.TIMGroupCreate(CreateConversation.title, CreateConversation.head_Image, CreateConversation.tag, list);
                    HideAllPop();
                }));
            }
        }

        /// <summary>
        /// 群名备份
        /// </summary>
        public string old_conv_name;

        public void SaveGroupInfo_Name()
        {
            // The current title is copied to old_conv_name right away. The SDK rename runs 300 ms
            // later under the key SaveGroupInfo_Name and sends whatever title SelectedConversation
            // holds then.
            old_conv_name = SelectedConversation.title;
            TimerHelper.Deley(300, () =>
            {
                ControlManager.TIMGroupModifyGroupInfo(SelectedConversation.id, TIMGroupModifyInfoFlag.NAME, SelectedConversation.title);
            }, "SaveGroupInfo_Name");
        }

        public void SaveMyGroupInfo_NickName()
        {

            TimerHelper.Deley(300, () =>
            {
                // Sends the logged-in member's name card 300 ms later under the key
                // SaveGroupInfo_NameCard, reading MyContact when the timer fires.
                ControlManager.TIMGroupModifyMemberInfo(SelectedConversation.id, MyContact.id, TIMGroupMemberModifyInfoFlag.NAME_CARD, MyContact.GroupNameCard);
            }, "SaveGroupInfo_NameCard");
        }

        private RelayCommand _hideAllPopUpCommand = null;

        /// <summary>
        /// 隐藏所有POPUP
        /// </summary>
        public RelayCommand HideAllPopUpCommand
        {
            get
            {
                return _hideAllPopUpCommand ?? (_hideAllPopUpCommand = new RelayCommand(() =>
                {
                    // Does nothing while both the group-more panel and the contact info are open.
                    if (IsOpenGrouMore && IsOpenContactInfo) return;
                    HideAllPop();
                }));
            }
        }

        //隐藏弹窗
        private void HideAllPop()
        {
            // Closes every panel flag and cancels the AddPersonnelVM picker. Closing the
            // group-create panel also clears SelectedCreateConversationData.
            IsOpenSearchPop = false;
            IsOpenGrouMore = false;
            IsOpenGrouCreate = false;
            IsShowMoreMember = false;
            IsShowCreateMember = false;
            AddPersonnelVM.Instance.CancelClick.Execute(null);
        }

        #endregion

        #endregion

        #region 功能

        public override void Show(bool ifRecord = true)
        {
            base.Show(ifRecord);

            // On each show, the add-staff area of the shared AddPersonnelVM is collapsed.
            AddPersonnelVM.Instance.IsShowAddStaff = Visibility.Collapsed;
        }

        public override void Hide()
        {
            base.Hide();
            // Hiding the page also closes all of its popups.
            HideAllPop();
        }

        #region 获取自动补全数据



        public void GetQueryContactData(List<GroupDetailInfo> groupdetailinfoList)
        {
            //联系人
            var convContactDataItem = new ObservableCollection<Conversation>();
            // Turns every staff member into a C2C search result, with job_title stored in
            // lastMessage. The list is then filtered by an ordinal, case-sensitive Contains on the
            // title.
            foreach (var r in StaffList)
            {
                var newconv = new Conversation();
                newconv.id = r.tim_uid;
                newconv.convType = TIMConvType.C2C;
                newconv.title = r.real_name;
                newconv.head_Image = r.avatar_url;
                newconv.lastMessage = r.job_title;
                convContactDataItem.Add(newconv);
            }
            var convContactDataItemList = convContactDataItem.ToList().FindAll(e => e.title.Contains(SearchText));
            ContactDataItem = new ObservableCollection<Conversation>(convContactDataItemList);

            //群
            var convGroupDataItem = new ObservableCollection<Conversation>();
            // Builds group results from the given details and stores the group type in tag, which
            // the SelectedConversation setter casts to TIMGroupType.
            foreach (var r in groupdetailinfoList)
            {
                var newconv = new Conversation();
                newconv.id = r.group_detial_info_group_id;
                newconv.title = r.group_detial_info_group_name;
                newconv.convType = TIMConvType.GROUP;
                newconv.head_Image = r.group_detial_info_face_url;
                newconv.tag = r.group_detial_info_group_type;
                convGroupDataItem.Add(newconv);
            }
            var convGroupDataItemList = convGroupDataItem.ToList().FindAll(e => e.title.Contains(SearchText));
            ContactGroupDataItem = new ObservableCollection<Conversation>(convGroupDataItemList);

            //没有数据的时候
            if (ContactDataItem?.Count == 0 && ContactGroupDataItem?.Count == 0)
            {
                // No-data shows only when both lists are empty. The divider shows only when both
                // have entries: three contacts and zero groups gives no divider.
                IsShowSearchNoData = true;
            }
            else
            {
                IsShowSearchNoData = false;
            }

            //是需要线的时候
            if (ContactDataItem?.Count > 0 && ContactGroupDataItem?.Count > 0)
            {
                IsShowSearchCenterBorder = true;
            }
            else
            {
                IsShowSearchCenterBorder = false;
            }

        }
        #endregion

        #region 创建群时添加群人员历史
        private void CreateGroup(List<TIMPersonnelInfoModel> staffList)
        {
            List<GroupMemberInfo> list = new List<GroupMemberInfo>();
            string name = string.Empty;
            foreach (var item in staffList)
            {
                // Builds the default group name from every selected name, separated by 、. For Ann
                // and Bob it is Ann、Bob、, and the trailing separator is then removed. A result
                // longer than 10 characters is cut to its first 9.
                name += item.Name + "、";
                if (item.TimId != Config.login_user_id)
                {
                    GroupMemberInfo gm = new GroupMemberInfo();
                    gm.group_member_info_identifier = item.TimId;
                    list.Add(gm);
                }
            }
            if (name.Length > 0)
            {
                name = name.Substring(0, name.Length - 1);
                if (name.Length > 10)
                {
                    name = name.Substring(0, 9);
                }

            }
            // Exactly one other person opens a C2C chat instead of a group. With no other people,
            // or with two or more, the group-creation panel opens.
            if (list.Count == 1)
            {
                ControlManager.TIMConvCreate(list[0].group_member_info_identifier, TIMConvType.C2C);
                // The uid comes from the staff entry whose TimId matches. If there is no match,
                // the null-conditional yields null for AddCommonlyUsedTopContacts.
                SelectedConver(list[0].group_member_info_identifier, staffList.FirstOrDefault(r => r.TimId == list[0].group_member_info_identifier)?.Id.ToString());
                IsOpenGrouCreate = false;
            }
            else
            {
                // The panel is opened before the new draft is created, so the type set by the
                // selection setter lands on the previous draft. tag is therefore assigned again
                // just below.
                IsOpenGrouCreate = true;
                CreateConversation = new Conversation();
                CreateConversation.title = name;
                CreateConversation.convType = TIMConvType.GROUP;
                CreateConversation.tag = SelectedCreateConversationData.Type;
                List<Contact> contacts = new List<Contact>();
                foreach (var t in staffList)
                {
                    var s = new Contact();
                    s.id = t.TimId;
                    s.head_Image = t.Head_Image;
                    s.name = t.Name;
                    if (t.IsCreatePeople)
                    {
                        s.ismain = true;
                    }
                    contacts.Add(s);
                }
                // Moves the first entry flagged IsCreatePeople to the front.
                var Ismain = contacts.Find(e => e.ismain == true);
                contacts.Remove(Ismain);
                contacts.Insert(0, Ismain);
                GroupCreateContactDataItem = new ObservableCollection<Contact>(contacts);
                // Builds the preview from the first six members plus a trailing Contact with type
                // 1. For 9 members it holds 6 + 1 = 7 entries.
                var staffList2 = GroupCreateContactDataItem.ToList().Take(6).ToList();
                staffList2.Add(new Contact() { type = 1 });
                TakeCreateGroupContactDataItem = new ObservableCollection<Contact>(staffList2);
            }
        }
        private void SelectedConver(string tim_id, string uid)
        {
            // The uid is reported first. The conversation is looked up 150 ms later by tim id, and
            // if it is still missing, nothing is selected.
            AddCommonlyUsedTopContacts(uid);

            TimerHelper.Deley(150, () =>
            {
                var conver = ChartControlManager.GetConversationByTimID(tim_id);
                if (conver != null)
                {
                    SelectedConversation = conver;
                    SelectedConversation.isChecked = true;
                }
            });
        }
        #endregion

        #region 群组成员多选创建群组
        private void GroupInviteMember(List<TIMPersonnelInfoModel> staffList)
        {
            var list = new List<string>();
            for (int i = 0; i < staffList.Count; i++)
            {
                // Keeps only people who are neither the logged-in user nor already listed in
                // GroupContactDataItem. The filtered list is sent even when it is empty.
                if (staffList[i].TimId != Config.login_user_id)
                {
                    if (GroupContactDataItem.FirstOrDefault(e => e.id == staffList[i].TimId) == null)
                    {
                        list.Add(staffList[i].TimId);
                    }
                }
            }

            // Live groups add members through the HTTP API and then refresh the member list on
            // success. Other groups use the SDK invite.
            if (SelectedConversation.tag == TIMGroupType.LIVE_GROUP)
            {
                HttpHelper.Post(HttpParam.AddLiveGroupMember(SelectedConversation.id, list), (string json, ResponseModel model) =>
                {
                    ControlManager.TIMGroupGetMemberInfoList(SelectedConversation.id);
                }, (string error) => {
                }, false, true);
            }
            else
            {
                ControlManager.TIMGroupInviteMember(SelectedConversation.id, list);
            }
        }
        #endregion

        #region 创建群组时添加群组人员
        /// <summary>
        /// Replaces the draft member list with the picker result rather than merging it, using the
        /// same creator-first ordering and six-plus-placeholder preview as CreateGroup.
        /// </summary>
        private void CreateGroupInviteMember(List<TIMPersonnelInfoModel> staffList)
        {
            List<Contact> contacts = new List<Contact>();
            foreach (var t in staffList)
            {
                var s = new Contact();
                s.id = t.TimId;
                s.head_Image = t.Head_Image;
                s.name = t.Name;
                if (t.IsCreatePeople)
                {
                    s.ismain = true;
                }
                contacts.Add(s);
            }

            var Ismain = contacts.Find(e => e.ismain == true);
            contacts.Remove(Ismain);
            contacts.Insert(0, Ismain);

            GroupCreateContactDataItem = new ObservableCollection<Contact>(contacts);
            var staffList2 = GroupCreateContactDataItem.ToList().Take(6).ToList();
            staffList2.Add(new Contact() { type = 1 });
            TakeCreateGroupContactDataItem = new ObservableCollection<Contact>(staffList2);
        }
        #endregion
        #endregion
    }
}
