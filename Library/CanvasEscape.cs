//----------------------------------------------------------------------
//
//              エスケープ処理用クラス
//
//----------------------------------------------------------------------
using System;

namespace Library
{
    /// <summary>
    /// Replaces half-width spaces and commas with the tokens &lt;20&gt; and &lt;2C&gt; for output,
    /// and turns those tokens back for input, so In reverses Out's replacements.
    /// </summary>
    public class CanvasEscape
    {
        /// <summary>
        /// 指定の文字列をエスケープして外部出力します。
        /// </summary>
        /// <param name="t">エスケープ文字交換したい文字列</param>
        /// <returns>文字列</returns>
        public static string Out(string t)
        {
            // エスケープ文字変換
            t = t.Replace(" ", "<20>");                 // 半角スペース
            // Neither token contains a space or comma, so the two replacements don't interfere: "a
            // b,c" becomes "a<20>b<2C>c".
            t = t.Replace(",", "<2C>");                 // カンマ

            // A null argument throws at the first Replace.
            return t;
        }

        /// <summary>
        /// 指定の文字列をアンエスケープして外部入力します。
        /// </summary>
        /// <param name="t">エスケープ文字交換したい文字列</param>
        /// <returns>文字列</returns>
        public static string In(string t)
        {
            // エスケープ文字変換
            t = t.Replace("<20>", " ");                 // 半角スペース
            t = t.Replace("<2C>", ",");                 // カンマ

            // "a<20>b<2C>c" comes back as "a b,c".
            return t;
        }
    }
}
