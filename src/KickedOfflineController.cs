using TIMSDK;

namespace DalviTra
{
    /// <summary>
    /// Handles the account being signed in elsewhere and signs back in automatically.
    /// </summary>
    public class KickedOfflineController
    {
        /// <summary>
        /// 账号被踢下线回调
        /// </summary>
        /// <param name="json_str"></param>
        public static void FuncationCallBack_KickedOfflineEvent(string json_str)
        {
            if (json_str.Contains("ERROR_CODE"))
            {
                return;
            }

            // Cleared first so the login callback that follows counts as a fresh login and loads
            // the conversation list again.
            IMVM.Instance.IsTimLogin = false;
            ReLoginTIM();
        }

        public static void ReLoginTIM()
        {
            // The token is renewed before sign-in; if that fails nothing more is attempted.
            MessengerHelper.Send(CommonEvents.ReloginConfigToken, null, (success) =>
            {
                if ((bool)success == true)
                {
                    ControlManager.TIMLogin(Config.login_user_id, Config.login_user_sig);

                    // After 500 ms all chat state is cleared and the conversation list is fetched
                    // again from the server; the presentation window hears of it only when the
                    // sign-in has succeeded by then.
                    TimerHelper.Deley(500, () =>
                    {
                        IMVM.Instance.HideAllPopUpCommand.Execute(null);
                        IMVM.Instance.ConversationDataItem.Clear();
                        IMVM.Instance.CheckConversationEmpty();
                        IMVM.Instance.SelectedConversation = null;
                        IMVM.Instance.MessageDataItem.Clear();
                        ControlManager.TIMConvGetConvList();
                        if (IMVM.Instance.IsTimLogin)
                        {
                            WindowMessageHelper.SendToDalviTraPresentation(WindowMessageType.TimReLoginSuccess, null);
                        }

                    });
                }
            });
        }
    }
}
