using System;
namespace FrameWork.Versions.Base.CLR
{
    /// <summary>
    /// 型情報に付与する 説明 属性
    /// ※ 極力 特殊属性の使用は避ける
    /// </summary>
    public class Desc_Attr : System.Attribute
    {
        /// <summary>
        /// Public field, so attribute syntax can also set it by name.
        /// </summary>
        public string Text;//テキスト

        public Desc_Attr(string text)
        {
            Text = text;
        }

        /// <summary>
        /// The Text of the Desc_Attr on an enum member, or the member's name where it has none.
        /// </summary>
        public static string TextOf(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attr = field == null ? null : (Desc_Attr)GetCustomAttribute(field, typeof(Desc_Attr));
            return attr == null ? value.ToString() : attr.Text;
        }
    }
}
