/*
 * Enumerations that act as message identifiers on the message bus, as window-message kinds for the
 * presentation side, and as tab kinds chosen by the host.
 */
namespace DalviTra
{
    /// <summary>
    /// 主程序通用事件
    /// </summary>
    public enum CommonEvents
    {
        WindowShowChanged,
        Clear,
        ReloginConfigToken,
        Tips,
    }

    /// <summary>
    /// 首页事件。同一值的几种写法互为别名。
    /// </summary>
    public enum HomeEvents
    {
        TriggerIMLogin,
        PreSendHR,
        TimTryDestory,
        OpenLivePage,
        CancelSltStaff2,
        CancelSltStaff3,
        CancelSltStaff4,
        CancelSltStaff5,
        /// <summary>
        /// 跳转到与某人的会话（打开并滚动到该会话）
        /// </summary>
        Request_JumpConversion,
        /// <summary>
        /// Aliases share one underlying value, so a handler registered under any alias receives
        /// them all; ToString on such a value may return any of the names.
        /// </summary>
        ToChangePage = Request_JumpConversion,
        /// <summary>
        /// 聊天内容滚动到底部
        /// </summary>
        Request_ChatControlScrollToVerticalOffset,
        Request_FocusToMsgBottom = Request_ChatControlScrollToVerticalOffset,
        ScrollViewScollToEnd = Request_ChatControlScrollToVerticalOffset,
    }

    /// <summary>
    /// 与演示窗口之间的消息
    /// </summary>
    public enum WindowMessageType
    {
        TimDestoryForward,
        RequestJoinGroup,
        RequestJoinGroupResult,
        goUrlLaunch,
        SendMessage,
        ReceiveMessage,
        TimReLoginSuccess,
    }

    public enum HomeTabType
    {
        /// <summary>
        /// The only member; Program picks the tab whose TabType is IM.
        /// </summary>
        IM,
    }
}
