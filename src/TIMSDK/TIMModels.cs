/*
 * Data classes that Newtonsoft.Json fills from, and writes back to, the IM SDK's JSON. Each
 * property name is the JSON key. UserProfile alone raises change notifications through BaseModel,
 * so views can bind to it; the others are plain property bags. Members marked JsonIgnore are
 * computed or set by the app for display and never round-trip. Nesting follows the JSON: a
 * ConvInfo holds its last Message, a Message holds its Elems and sender profile, and the group
 * result classes wrap detail or member records.
 */
using System.Collections.Generic;
using DalviTra;
using Newtonsoft.Json;

namespace TIMSDK
{
    // SDK数据类：属性名即SDK的JSON键名。

    /// <summary>
    /// 用户资料；head_text、head_bg_color、ShowName 仅供界面显示
    /// </summary>
    public class UserProfile : BaseModel
    {
        /// <summary>
        /// Each setter raises PropertyChanged with the property's exact name as a string, so
        /// renaming a property means changing that string too.
        /// </summary>
        private string _user_profile_identifier;
        public string user_profile_identifier
        {
            get { return _user_profile_identifier; }
            set { _user_profile_identifier = value; RaisePropertyChanged("user_profile_identifier"); }
        }

        private string _user_profile_nick_name;
        public string user_profile_nick_name
        {
            get { return _user_profile_nick_name; }
            set { _user_profile_nick_name = value; RaisePropertyChanged("user_profile_nick_name"); }
        }

        private string _user_profile_face_url;
        public string user_profile_face_url
        {
            get { return _user_profile_face_url; }
            set { _user_profile_face_url = value; RaisePropertyChanged("user_profile_face_url"); }
        }

        /// <summary>
        /// head_text, head_bg_color and ShowName lack JsonIgnore. They are written out when a
        /// UserProfile is serialized, and they are read back if the JSON has those keys.
        /// </summary>
        private string _head_text;
        public string head_text
        {
            get { return _head_text; }
            set { _head_text = value; RaisePropertyChanged("head_text"); }
        }

        private string _head_bg_color;
        public string head_bg_color
        {
            get { return _head_bg_color; }
            set { _head_bg_color = value; RaisePropertyChanged("head_bg_color"); }
        }

        private string _showName;
        public string ShowName
        {
            get { return _showName; }
            set { _showName = value; RaisePropertyChanged("ShowName"); }
        }
    }

    public class Elem
    {
        /// <summary>
        /// One flat class for every element kind. Keys absent from the JSON leave null, or 0 for
        /// enum fields, so a 0 enum here may just mean the key was missing.
        /// </summary>
        public TIMElemType elem_type { get; set; }
        public string text_elem_content { get; set; }
        public string custom_elem_data { get; set; }
        /// <summary>
        /// custom_elem_data 解析后的内容
        /// </summary>
        [JsonIgnore]
        public CustomData custom_data
        {
            // Parsed anew on every read, so edits to the returned object are not kept. Malformed
            // text gives null, while a JSON object with other keys gives a CustomData whose fields
            // are null or 0.
            get { return NewtonJson.DeserializeObject<CustomData>(custom_elem_data); }
        }
        public string image_elem_orig_path { get; set; }
        public TIMImageLevel image_elem_level { get; set; }
        public TIMGroupTipType group_tips_elem_tip_type { get; set; }
        public UserProfile group_tips_elem_op_user_info { get; set; }
        public List<UserProfile> group_tips_elem_changed_user_info_array { get; set; }
        public List<GroupTipGroupChangeInfo> group_tips_elem_group_change_info_array { get; set; }
        public TIMGroupReportType group_report_elem_report_type { get; set; }
        public string group_report_elem_group_id { get; set; }
    }

    public class Message
    {
        public string message_msg_id { get; set; }
        public string message_conv_id { get; set; }
        public TIMConvType message_conv_type { get; set; }
        public string message_sender { get; set; }
        /// <summary>
        /// Initialized so a message built in code, or one whose JSON lacks these keys, has an empty
        /// profile and element list. A JSON null for the key still sets null.
        /// </summary>
        public UserProfile message_sender_profile { get; set; } = new UserProfile();
        public List<Elem> message_elem_array { get; set; } = new List<Elem>();
        public long message_client_time { get; set; }
        public long message_server_time { get; set; }
        public bool message_is_from_self { get; set; }
        public TIMMsgStatus message_status { get; set; }
        public TIMMsgPriority message_priority { get; set; }
        /// <summary>
        /// 界面显示：时间或群提示
        /// </summary>
        [JsonIgnore]
        public bool IsTip { get; set; }
        /// <summary>
        /// Neither TipContent nor IsTip is serialized, so a copy made through JSON loses both.
        /// </summary>
        [JsonIgnore]
        public string TipContent { get; set; }
    }

    public class ConvInfo
    {
        public string conv_id { get; set; }
        public TIMConvType conv_type { get; set; }
        public long conv_unread_num { get; set; }
        public bool conv_is_has_lastmsg { get; set; }
        public Message conv_last_msg { get; set; }
    }

    public class CustomData
    {
        /// <summary>
        /// Parsed from the string in Elem.custom_elem_data. Its camelCase keys follow that payload,
        /// not SDK naming, and a missing totalMember reads as 0.
        /// </summary>
        public string businessID { get; set; }
        public string opUser { get; set; }
        public int totalMember { get; set; }
    }

    public class GroupTipGroupChangeInfo
    {
        public TIMGroupTipGroupChangeFlag group_tips_group_change_info_flag { get; set; }
        public string group_tips_group_change_info_value { get; set; }
    }

    public class CreateGroupResult
    {
        public string create_group_result_groupid { get; set; }
    }

    public class GroupDeleteMemberResult
    {
        public string group_delete_member_result_identifier { get; set; }
        public HandleGroupMemberResult group_delete_member_result_result { get; set; }
    }

    public class GroupDetailInfo
    {
        /// <summary>
        /// detial is the JSON key's own spelling; correcting it would stop these properties from
        /// filling.
        /// </summary>
        public string group_detial_info_group_id { get; set; }
        public string group_detial_info_group_name { get; set; }
        public string group_detial_info_face_url { get; set; }
        public TIMGroupType group_detial_info_group_type { get; set; }
    }

    public class GetGroupInfoResult
    {
        public GroupDetailInfo get_groups_info_result_info { get; set; }
    }

    public class GroupMemberInfo
    {
        public string group_member_info_identifier { get; set; }
        public string group_member_info_name_card { get; set; }
        public TIMGroupMemberRole group_member_info_member_role { get; set; }
    }

    public class GroupGetMemberInfoListResult
    {
        /// <summary>
        /// memeber, like detial above, is the JSON key's own spelling.
        /// </summary>
        public List<GroupMemberInfo> group_get_memeber_info_list_result_info_array { get; set; }
    }

    public class MsgBatchSendResult
    {
        public string msg_batch_send_result_identifier { get; set; }
        public Message msg_batch_send_result_msg { get; set; }
    }
}
