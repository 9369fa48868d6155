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
    }
}
