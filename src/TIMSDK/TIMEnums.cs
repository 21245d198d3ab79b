/*
 * Integer enums whose values are the numbers the IM SDK puts in its JSON, so the model classes map
 * SDK fields onto them directly. Several values carry extra names that are aliases of the same
 * number. The last two enums are tags passed as user data with SDK calls, not SDK values.
 */
namespace TIMSDK
{
    /// <summary>
    /// 会话类型（与SDK数值一致）。同一值的几种写法互为别名。
    /// </summary>
    public enum TIMConvType
    {
        /// <summary>
        /// The three names share 1, and which one Enum.ToString returns for a shared value is not
        /// defined, so compare values, never names.
        /// </summary>
        TIM_C2C = 1,
        tim_c2c = TIM_C2C,
        C2C = TIM_C2C,
        TIM_GROUP = 2,
        tim_group = TIM_GROUP,
        GROUP = TIM_GROUP,
        TIM_SYSTEM_CONV = 3,
        tim_system = TIM_SYSTEM_CONV,
        SYSTEM = TIM_SYSTEM_CONV,
    }

    /// <summary>
    /// 消息元素类型
    /// </summary>
    public enum TIMElemType
    {
        /// <summary>
        /// An Elem whose JSON has no elem_type key keeps 0, which reads as a text element.
        /// </summary>
        TIM_TEXT_ELEM = 0,
        tim_text = TIM_TEXT_ELEM,
        TEXT = TIM_TEXT_ELEM,
        TIM_IMAGE_ELEM = 1,
        IMAGE = TIM_IMAGE_ELEM,
        TIM_SOUND_ELEM = 2,
        TIM_CUSTOM_ELEM = 3,
        tim_custorm_elem = TIM_CUSTOM_ELEM,
        CUSTOM = TIM_CUSTOM_ELEM,
        TIM_FILE_ELEM = 4,
        TIM_GROUP_TIPS_ELEM_TYPE = 5,
        TIM_FACE_ELEM = 6,
        TIM_LOCATION_ELEM = 7,
        TIM_GROUP_REPORT_ELEM = 8,
        TIM_VIDEO_FILE_ELEM = 9,
        /// <summary>
        /// A JSON integer not listed here, such as 11, still converts to this type as an unnamed
        /// value that matches no case.
        /// </summary>
        TIM_UNKNOWN_ELEM = 10,
    }

    /// <summary>
    /// 群组类型。直播群的三种写法是同一个值。
    /// </summary>
    public enum TIMGroupType
    {
        /// <summary>讨论组（仅群主可编辑）</summary>
        tim_public = 0,
        TIM_GROUP_PRIVATE = 1,
        TIM_GROUP_AVCHATROOM = 2,
        TIM_GROUP_BCHATROOM = 3,
        /// <summary>
        /// 4 has no name here; the numbering follows the SDK, not a count.
        /// </summary>
        TIM_GROUP_RESEARCH = 5,
        TIM_GROUP_LIVE = 6,
        LIVE_GROUP = TIM_GROUP_LIVE,
        tim_group_private_live = TIM_GROUP_LIVE,
    }

    /// <summary>
    /// Only 1, 2, 3 and 6 are named; other tip numbers arrive as unnamed values.
    /// </summary>
    public enum TIMGroupTipType
    {
        TIM_GROUP_TIPS_TYPE_INVITE = 1,
        TIM_GROUP_TIPS_TYPE_QUIT_GRP = 2,
        TIM_GROUP_TIPS_TYPE_KICKED = 3,
        TIM_GROUP_TIPS_TYPE_MODIFY_GROUP_INFO = 6,
    }

    /// <summary>
    /// Single values, not bit flags: each change entry carries one of these. 6 and 7 have no name.
    /// </summary>
    public enum TIMGroupTipGroupChangeFlag
    {
        TIM_GROUP_TIPS_GROUP_INFO_TYPE_UNKNOWN = 0,
        TIM_GROUP_TIPS_GROUP_INFO_TYPE_NAME = 1,
        TIM_GROUP_TIPS_GROUP_INFO_TYPE_INTRODUCTION = 2,
        TIM_GROUP_TIPS_GROUP_INFO_TYPE_NOTIFICATION = 3,
        TIM_GROUP_TIPS_GROUP_INFO_TYPE_FACE_URL = 4,
        TIM_GROUP_TIPS_GROUP_INFO_TYPE_OWNER = 5,
        TIM_GROUP_TIPS_GROUP_INFO_TYPE_SHUT_UP_ALL = 8,
    }

    public enum TIMGroupReportType
    {
        TIM_GROUP_SYSTEM_ADD_GROUP_REQUEST_TYPE = 1,
        TIM_GROUP_SYSTEM_ADD_GROUP_ACCEPT_TYPE = 2,
        TIM_GROUP_SYSTEM_ADD_GROUP_REFUSE_TYPE = 3,
        TIM_GROUP_SYSTEM_KICK_OFF_GROUP_TYPE = 4,
        TIM_GROUP_SYSTEM_DELETE_GROUP_TYPE = 5,
        TIM_GROUP_SYSTEM_CREATE_GROUP_REQUEST_TYPE = 6,
        TIM_GROUP_SYSTEM_CREATE_GROUP_ACCEPT_TYPE = 7,
        TIM_GROUP_SYSTEM_CREATE_GROUP_REFUSE_TYPE = 8,
        TIM_GROUP_SYSTEM_INVITED_TO_GROUP_REQUEST_TYPE = 9,
        TIM_GROUP_SYSTEM_INVITED_TO_GROUP_ACCEPT_TYPE = 10,
        TIM_GROUP_SYSTEM_INVITED_TO_GROUP_REFUSE_TYPE = 11,
        TIM_GROUP_SYSTEM_QUIT_GROUP_TYPE = 12,
        TIM_GROUP_SYSTEM_GRANT_ADMIN_TYPE = 13,
        TIM_GROUP_SYSTEM_CANCEL_ADMIN_TYPE = 14,
        TIM_GROUP_SYSTEM_REVOKE_GROUP_TYPE = 15,
    }

    /// <summary>
    /// Only the owner role is named, so code can test for owner but cannot tell other roles apart
    /// by name.
    /// </summary>
    public enum TIMGroupMemberRole
    {
        tim_group_member_role_owner = 400,
    }

    /// <summary>
    /// Written as hex powers of two, unlike the sequential enums above.
    /// </summary>
    public enum TIMGroupModifyInfoFlag
    {
        NAME = 0x01,
        FACE_URL = 0x08,
    }

    public enum TIMGroupMemberModifyInfoFlag
    {
        NAME_CARD = 0x08,
    }

    /// <summary>
    /// This and the next one-member enums name only the value the app uses; any other number still
    /// converts, unnamed.
    /// </summary>
    public enum TIMImageLevel
    {
        HD = 2,
    }

    public enum TIMMsgPriority
    {
        NORMAL = 1,
    }

    public enum TIMMsgStatus
    {
        tim_unsend = 3,
    }

    public enum HandleGroupMemberResult
    {
        tim_group_modify_success = 1,
    }

    /// <summary>
    /// 回调标记：每个SDK调用带上它，FuncationCallBack据此把结果交给对应的控制器。
    /// </summary>
    public enum TIMCommCallbackUserData
    {
        /// <summary>
        /// There are no explicit numbers, so each tag is its position from 0. Inserting or
        /// reordering members renumbers every later tag wherever tags are stored or compared as
        /// numbers.
        /// </summary>
        TIMLogin,
        TIMLogout,
        TIMCreateConv,
        TIMDeleteConv,
        TIMGetConvList,
        TIMMsgSendNewMsg,
        TIMMsgGetMessageList,
        TIMMsgRevoke,
        TIMMsgReportReaded,
        TIMMsgBatchSend,
        TIMMsgDelete,
        TIMGroupCreateGroup,
        TIMGroupJoin,
        TIMGroupQuit,
        TIMGroupModifyGroupInfo,
        TIMGroupModifyMemberInfo,
        TIMGroupInviteMember,
        TIMGroupDeleteMember,
        TIMGroupGetGroupInfoList,
        TIMGroupGetMemberInfoList,
        TIMGroupGetBannedList,
        TIMGroupGetJoinedGroupList,
        data_get_user_profile,
    }

    /// <summary>
    /// A separate type from the request tags, so the receive callback's user data cannot match one
    /// of them in a type check or switch.
    /// </summary>
    public enum TIMRecvNewMsgCallbackUserData
    {
        TIMRecvNewMsg,
    }
}
