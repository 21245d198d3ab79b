/*
 * Keeps IMVM.IsTimLogin in step with the SDK's login and logout answers, and ignores error
 * replies. A login answer while IsTimLogin is false sets it and schedules two requests: the user's
 * own profile after 500 ms and the conversation list after 600 ms. A repeated login answer while
 * the flag is already set schedules nothing.
 */
using System.Collections.Generic;
using TIMSDK;

namespace DalviTra
{
    public class LoginReceiveController
    {
        /// <summary>
        /// 登陆回调
        /// </summary>
        /// <param name="funcation_tag"></param>
        /// <param name="json_str"></param>
        public static void FuncationCallBack_LoginReceiveEvent(TIMCommCallbackUserData funcation_tag, string json_str)
        {
            if (json_str.Contains("ERROR_CODE"))
            {
                return;
            }
            switch (funcation_tag)
            {
                case TIMCommCallbackUserData.TIMLogin:
                    if (!IMVM.Instance.IsTimLogin)
                    {
                        IMVM.Instance.IsTimLogin = true;
                        // Both timers start together, so the profile request is scheduled 100 ms
                        // ahead of the list request.
                        TimerHelper.Deley(500, () => 
                        {
                            ControlManager.TIMProfileGetUserProfileList(new List<string>() { Config.login_user_id });
                        });
                        TimerHelper.Deley(600, () =>
                        {
                            ControlManager.TIMConvGetConvList();
                        });               
                    }
                    break;
                case TIMCommCallbackUserData.TIMLogout:
                    IMVM.Instance.IsTimLogin = false;
                    break;
            }
        }
    }
}
