using System.Text.RegularExpressions;

namespace DalviTra.Emoji.Wpf
{
    /// <summary>
    /// 表情字符
    /// </summary>
    public class EmojiData
    {
        /// <summary>
        /// 匹配一个表情（含变体选择符、肤色与零宽连接的组合）；Split 时保留匹配项
        /// </summary>
        public static readonly Regex MatchOne = new Regex(
            @"((?:[\u2600-\u27BF\u2B50]|\uD83C[\uDC00-\uDFFF]|\uD83D[\uDC00-\uDFFF]|\uD83E[\uDC00-\uDFFF])(?:\uFE0F|\uD83C[\uDFFB-\uDFFF])?(?:\u200D(?:[\u2600-\u27BF]|\uD83C[\uDC00-\uDFFF]|\uD83D[\uDC00-\uDFFF]|\uD83E[\uDC00-\uDFFF])\uFE0F?)*)");
    }
}
