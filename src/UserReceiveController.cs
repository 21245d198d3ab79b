/*
 * Applies user profiles returned by the TIM SDK to the chat data held in IMVM. The callback drops
 * any reply whose JSON contains "ERROR_CODE" and handles only profile-fetch replies, which it
 * deserializes into a list. That list then updates conversation titles and avatars, the sender
 * names and avatars of messages outside one-to-one chats, the stored profile of the logged-in
 * user, and the names and avatars in both group contact lists. An entry with no nickname is shown
 * as "未知".
 */
using DalviTra;
using TIMSDK;
using System.Collections.Generic;

namespace DalviTra
{
    /// <summary>
    /// 设置默认昵称及头像
    /// </summary>
    public class UserReceiveController
    {

        public static void FuncationCallBack_UserReceiveEvent(TIMCommCallbackUserData funcation_tag, string json_str)
        {
            // The check is a plain substring test on the whole JSON, so a reply that contains that
            // text anywhere is ignored.
            if (json_str.Contains("ERROR_CODE"))
            {
                return;
            }
            if (funcation_tag == TIMCommCallbackUserData.data_get_user_profile)
            {
                // Replies for other callback tags are ignored.
                var userProfileList = NewtonJson.DeserializeObject<List<UserProfile>>(json_str);
                GetUserProfileList(userProfileList);
            }
        }

        private static void GetUserProfileList(List<UserProfile> userProfileList)
        {
            // A null or empty list changes nothing.
            if (userProfileList == null)
            {
                return;
            }
            if (userProfileList.Count == 0)
            {
                return;
            }
            foreach (var conv in IMVM.Instance.ConversationDataItem)
            {
                // Find returns the first profile with the matching id, so with duplicates the
                // first one wins; conversations without a match keep their title and avatar.
                var find = userProfileList.Find(t => t.user_profile_identifier == conv.id);
                if (find != null)
                {
                    if (string.IsNullOrEmpty(find.user_profile_nick_name))
                    {
                        conv.title = "未知";
                    }
                    else
                    {
                        conv.title = find.user_profile_nick_name;
                    }
                    conv.head_Image = find.user_profile_face_url;
                }
            }
            foreach (var message in IMVM.Instance.MessageDataItem)
            {
                // One-to-one messages are skipped; only other conversation types get their
                // sender's profile refreshed.
                if (message.message_conv_type != TIMConvType.TIM_C2C)
                {
                    var sender = userProfileList.Find(t =>
                   t.user_profile_identifier == message.message_sender_profile.user_profile_identifier);
                    if (sender != null)
                    {
                        message.message_sender_profile.user_profile_nick_name = sender.user_profile_nick_name;
                        message.message_sender_profile.user_profile_face_url = sender.user_profile_face_url;
                        // With no avatar URL, a text avatar is built from the first character of
                        // the nickname, so "Alice" gives "A"; with no nickname either, both name
                        // and text become "未知". The background color is set in both cases, and
                        // senders that have an avatar URL keep their head_text.
                        if (string.IsNullOrEmpty(message.message_sender_profile.user_profile_face_url))
                        {
                            if (!string.IsNullOrEmpty(message.message_sender_profile.user_profile_nick_name))
                            {
                                message.message_sender_profile.head_text = message.message_sender_profile.user_profile_nick_name?.Substring(0, 1);
                            }
                            else
                            {
                                message.message_sender_profile.user_profile_nick_name = "未知";
                                message.message_sender_profile.head_text = "未知";
                            }
                            message.message_sender_profile.head_bg_color = "#5EC6FB";
                        }
                    }
                }
            }
            // The stored login profile is replaced only when the list includes the logged-in
            // user's id.
            var mySelf = userProfileList.Find(t => t.user_profile_identifier == Config.login_user_id);
            if (mySelf != null)
            {
                Config.login_user = mySelf;
            }
            foreach (var contact in IMVM.Instance.GroupContactDataItem)
            {
                var find = userProfileList.Find(t => t.user_profile_identifier == contact.id);
                if (find != null)
                {
                    if (string.IsNullOrEmpty(find.user_profile_nick_name))
                    {
                        contact.name = "未知";
                    }
                    else
                    {
                        contact.name = find.user_profile_nick_name;
                    }
                    contact.head_Image = find.user_profile_face_url;
                }
            }
            // Applies the same rule as the list above to TakeGroupContactDataItem.
            foreach (var contact in IMVM.Instance.TakeGroupContactDataItem)
            {
                var find = userProfileList.Find(t => t.user_profile_identifier == contact.id);
                if (find != null)
                {
                    if (string.IsNullOrEmpty(find.user_profile_nick_name))
                    {
                        contact.name = "未知";
                    }
                    else
                    {
                        contact.name = find.user_profile_nick_name;
                    }
                    contact.head_Image = find.user_profile_face_url;
                }
            }
        }
    }






}
