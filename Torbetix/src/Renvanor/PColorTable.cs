/*
 * Exposes the script's named color constants as public static Color properties. They fall into
 * three groups: fixed System.Drawing known colors, SystemColors entries that follow the current
 * desktop settings, and custom colors parsed from hex strings. GetNames finds the same properties
 * by reflection once, caches the list of names, and returns it. Each property's Japanese name is
 * the name scripts use, so adding a property here adds its names to GetNames.
 */
using Torbetix;
using Torbetix.CoreLibrary;
using System.Reflection;
using System.Drawing;

namespace Renvanor
{
    /// <summary>
    /// Each public static Color property here is found by reflection in GetNames and in the
    /// ColorPConverter cache. The property name becomes the script-visible color name.
    /// </summary>
    public class PColorTable : IPConstTable
    {
        /// <summary>
        /// Color is a struct, so each read hands the caller its own copy. Known colors such as
        /// Color.Black keep their name and known-color state, and Color equality compares those as
        /// well as the ARGB value.
        /// </summary>
        public static Color 黒
        {
            get
            {
                return Color.Black;
            }
        }

        public static Color 白
        {
            get
            {
                return Color.White;
            }
        }

        public static Color 赤
        {
            get
            {
                return Color.Red;
            }
        }

        public static Color 青
        {
            get
            {
                return Color.Blue;
            }
        }

        public static Color 緑
        {
            get
            {
                return Color.Green;
            }
        }

        public static Color 黄緑
        {
            get
            {
                return Color.YellowGreen;
            }
        }

        public static Color 黄
        {
            get
            {
                return Color.Yellow;
            }
        }

        public static Color 紺
        {
            get
            {
                return Color.DarkBlue;
            }
        }

        public static Color 茶
        {
            get
            {
                return Color.DarkRed;
            }
        }
        public static Color 紫
        {
            get
            {
                return Color.Magenta;
            }
        }
        public static Color ピンク
        {
            get
            {
                return Color.Pink;
            }
        }
        public static Color 水
        {
            get
            {
                return Color.Aqua;
            }
        }
        public static Color 深い水
        {
            get
            {
                return Color.DeepSkyBlue;
            }
        }
        public static Color 深い黄
        {
            get
            {
                return Color.Olive;
            }
        }
        public static Color 灰
        {
            // Color.Gray is darker than the Color.Silver returned by ネズミ, so the two grey names
            // are not interchangeable.
            get
            {
                return Color.Gray;
            }
        }
        public static Color ネズミ
        {
            get
            {
                return Color.Silver;
            }
        }
        public static Color 透明
        {
            // Color.Transparent is white with alpha 0, so drawing with it leaves nothing visible
            // instead of painting white.
            get
            {
                return Color.Transparent;
            }
        }
        public static Color 標準
        {
            get
            {
                // 標準 and 標準のウィンドウ return the same system color. ColorPConverter.ToString gives
                // whichever of them it finds first.
                return SystemColors.Window;
            }
        }
        public static Color 標準のウィンドウ
        {
            get
            {
                // As a SystemColors member, this is read from the current system settings at each
                // access, so it can differ between machines or after the user changes the desktop
                // theme.
                return SystemColors.Window;
            }
        }
        public static Color 標準の文字
        {
            get
            {
                return SystemColors.WindowText;
            }
        }
        public static Color デスクトップ
        {
            get
            {
                return SystemColors.Desktop;
            }
        }
        public static Color チップヘルプ
        {
            get
            {
                return SystemColors.Info;
            }
        }
        public static Color チップヘルプの文字
        {
            get
            {
                return SystemColors.InfoText;
            }
        }
        public static Color アクティブウィンドウ
        {
            get
            {
                // ActiveCaption is the title-bar color of the active window, so this gives a
                // caption color, not a window background.
                return SystemColors.ActiveCaption;
            }
        }
        public static Color アクティブウィンドウの文字
        {
            get
            {
                return SystemColors.ActiveCaptionText;
            }
        }
        public static Color 非アクティブウィンドウ
        {
            get
            {
                return SystemColors.InactiveCaption;
            }
        }
        public static Color 非アクティブウィンドウの文字
        {
            get
            {
                return SystemColors.InactiveCaptionText;
            }
        }
        public static Color 選択
        {
            get
            {
                // SystemColors pairs Highlight with HighlightText as the background and text
                // colors of selected items, matching 選択 with 選択の文字.
                return SystemColors.Highlight;
            }
        }
        public static Color 選択の文字
        {
            get
            {
                return SystemColors.HighlightText;
            }
        }
        public static Color メニュー
        {
            get
            {
                return SystemColors.Menu;
            }
        }
        public static Color メニューの文字
        {
            get
            {
                return SystemColors.MenuText;
            }
        }
        public static Color オブジェクト
        {
            get
            {
                return SystemColors.Control;
            }
        }
        public static Color オブジェクトの文字
        {
            get
            {
                // This returns SystemColors.ControlText, the text color for オブジェクト.
                return SystemColors.ControlText;
            }
        }
        public static Color 肌
        {
            get
            {
                // Fixed colors are parsed again on every read. For example, "#FFCC99" gives R=255,
                // G=204, B=153.
                return ColorTranslator.FromHtml("#FFCC99");
            }
        }
        public static Color オレンジ
        {
            get
            {
                // For a six-digit string starting with '#', FromHtml returns a fully opaque color
                // (alpha 255), so every hex-based color here is opaque.
                return ColorTranslator.FromHtml("#ff8c00");
            }
        }
        public static Color さくら
        {
            get
            {
                // This has the same ARGB value as Color.Pink returned by ピンク. FromHtml returns a
                // plain ARGB color, not a known color, so comparing さくら with ピンク using == gives
                // false, even though they draw identically.
                return ColorTranslator.FromHtml("#ffc0cb");
            }
        }
        public static Color 森
        {
            get
            {
                return ColorTranslator.FromHtml("#008c66");
            }
        }
        public static Color マスカット
        {
            get
            {
                return ColorTranslator.FromHtml("#00b49a");
            }
        }
        public static Color レモン
        {
            get
            {
                return ColorTranslator.FromHtml("#fffacd");
            }
        }
        public static Color メロン
        {
            get
            {
                return ColorTranslator.FromHtml("#ffff8d");
            }
        }
        public static Color ライム
        {
            get
            {
                return ColorTranslator.FromHtml("#bfff00");
            }
        }
        public static Color スカイブルー
        {
            get
            {
                return ColorTranslator.FromHtml("#87cee8");
            }
        }
        public static Color 青りんご
        {
            get
            {
                return ColorTranslator.FromHtml("#00cd6a");
            }
        }
        public static Color ベージュ
        {
            get
            {
                return ColorTranslator.FromHtml("#efe18a");
            }
        }
        public static Color マリンブルー
        {
            get
            {
                return ColorTranslator.FromHtml("#10aad5");
            }
        }
        public static Color 若竹
        {
            get
            {
                return ColorTranslator.FromHtml("#3cb371");
            }
        }
        public static Color ミントグリーン
        {
            get
            {
                return ColorTranslator.FromHtml("#98fb98");
            }
        }
        public static Color ミントブルー
        {
            get
            {
                return ColorTranslator.FromHtml("#20b2aa");
            }
        }
        public static Color 若葉
        {
            get
            {
                return ColorTranslator.FromHtml("#aadd00");
            }
        }



        /// <summary>
        /// Cached after the first call. Filling it is not synchronised.
        /// </summary>
        static string[] array;
        public string[] GetNames()
        {
            if (array == null)
            {
                // Only public static properties are returned, and reflection does not promise
                // declaration order, so the order of names is not guaranteed. With the 49
                // properties declared here the array holds 98 names.
                PropertyInfo[] pis=typeof(PColorTable).GetProperties(BindingFlags.Public | BindingFlags.Static);
                int n = 0;
                // Two entries per color: the plain name, and the name with COLOR_SUFFIX added.
                // ColorPConverter strips that suffix when it parses.
                array = new string[pis.Length * 2];
                for (int i = 0; i < pis.Length; i++)
                {
                    // For 黒, this writes 黒 at index n and 黒 plus the suffix at n+1. Each color
                    // therefore fills two neighbouring slots, and n ends at pis.Length * 2.
                    array[n++] = pis[i].Name;
                    array[n++] = pis[i].Name + RW.COLOR_SUFFIX;// ①ColorPConverter.FromStringで互換
                }
            }
            return array;
        }
    }
}
