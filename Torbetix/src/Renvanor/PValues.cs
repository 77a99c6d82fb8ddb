/*
 * Defines 色情報, a struct wrapping one System.Drawing.Color that the interpreter exposes as a color
 * value. Its channel, element and text properties each rebuild the whole Color through
 * Color.FromArgb or ColorPConverter, so the struct holds no other state. For managed callers it
 * converts to Color or to its text form. It compares equal by Color or by text, and it hands
 * inspection to PObjectManaged.
 */
using System;
using Torbetix;
using Torbetix.CoreLibrary;
using System.Drawing;
using Torbetix.TypeModel;

namespace Renvanor
{
    #region 色情報
    /// <summary>
    /// インタープリター言語での色を表現する値です。
    /// </summary>
    [種類(ClassLoadMode.Explicit, DocUrl = "/primitive/color.htm")]
    [対応型(typeof(Color))]
    public struct 色情報 : IPValueType, IProduireValue, IInspectable
    {
        /// <summary>
        /// Interpreter type descriptor, looked up once; ProduireType returns it and
        /// ColorPConverter.Cast matches against it.
        /// </summary>
        internal static PType pType = PluginManager.GetProduireType(typeof(色情報));

        Color color;

        #region コンストラクタ

        /// <summary>
        /// 指定されたARGB値から色情報オブジェクトを作成します。
        /// </summary>
        /// <param name="argb"></param>
        public 色情報(int[] argb)
        {
            // A struct constructor must assign every field before using a property, so color is
            // set here before the 要素 setter replaces it.
            color = Color.Empty;
            要素 = argb;
        }

        /// <summary>
        /// 英単語による色名、または16進数による色文字列から色情報オブジェクトを作成します。
        /// </summary>
        /// <param name="colorName"></param>
        public 色情報(string colorName)
        {
            color = ColorPConverter.FromString(colorName);
        }
        internal 色情報(Color c)
        {
            color = c;
        }
        #endregion

        /// <summary>
        /// アルファ(不透明度)の値を取得または設定します。
        /// </summary>
        [設定項目]
        public byte アルファ 
        {
            get
            {
                return color.A;
            }
            set
            {
                // Keeps R, G and B and replaces only alpha.
                color = Color.FromArgb(value, color);
            }
        }

        /// <summary>
        /// 赤の値を取得または設定します。
        /// </summary>
        [設定項目]
        public int 赤
        {
            get
            {
                return color.R;
            }
            set
            {
                // Color.FromArgb throws ArgumentException for channel values outside 0 to 255, and
                // the rebuilt color no longer carries a name.
                color =Color.FromArgb(color.A, value, color.G, color.B);
            }
        }

        /// <summary>
        /// 緑の値を取得または設定します。
        /// </summary>
        [設定項目]
        public int 緑
        {
            get
            {
                return color.G;
            }
            set
            {
                color = Color.FromArgb(color.A, color.R, value, color.B);
            }
        }

        /// <summary>
        /// 青の値を取得または設定します。
        /// </summary>
        [設定項目]
        public int 青
        {
            get
            {
                return color.B;
            }
            set
            {
                color = Color.FromArgb(color.A, color.R, color.G, value);
            }
        }
        /// <summary>
        /// A, R, G, Bの値を配列で取得または設定します。
        /// </summary>
        [設定項目]
        public int[] 要素
        {
            get
            {
                // Order is A, R, G, B, the same order in which the setter reads four elements.
                return new int[] { color.A, color.R, color.G, color.B };
            }
            set
            {
                // More than three elements are read as A, R, G, B, with extras ignored. Exactly
                // three are read as R, G, B with alpha 255, and fewer yield Color.Empty.
                if (value.Length > 3)
                    color = Color.FromArgb(value[0], value[1], value[2], value[3]);
                else if (value.Length == 3)
                    color = Color.FromArgb(value[0], value[1], value[2]);
                else
                    color = Color.Empty;
            }
        }

        /// <summary>
        /// 現在の色を表す英単語またはRGB値を文字列で取得または設定します。
        /// </summary>
        [設定項目]
        public string 内容
        {
            get
            {
                return ColorPConverter.ToString(color);
            }
            set
            {
                color = ColorPConverter.FromString(value);
            }
        }

        /// <summary>
        /// 現在の色をHTMLの色番号形式（16進数）で取得します。アルファ値は含みません。
        /// </summary>
        [設定項目]
        public string HTML色番号
        {
            get
            {
                // Two lowercase hex digits per channel with no leading mark; for example, R 255, G
                // 128, B 0 gives ff8000.
                return color.R.ToString("x2") + color.G.ToString("x2") + color.B.ToString("x2");
            }
        }

        #region IPConvertable メンバ

        public bool ToManagedValue(Type managedType, out object result)
        {
            // A null type is treated as a request for the Color itself.
            if (managedType == null || managedType == typeof(Color))
            {
                result = color;
            }
            else if (managedType == WKTypes.String)
            {
                result = 内容;
            }
            else
            {
                result = null;
                return false;                
            }
            return true;
        }

        #endregion

        #region IPComparable メンバ
        bool IPComparable.Compare(IPValueType c, OperatorTypes d)
        {
            // Only Equal is tested directly; every other operator receives the negated equality
            // result.
            bool b = d == OperatorTypes.Equal;
            bool a;
            if (c is 色情報)
            {
                // Color equality also compares named state, so a named color and the same ARGB
                // built from numbers count as different here.
                a = ((色情報)c).color == color;
            }
            else
            {
                //ここでは直接文字列にしているから型はどれでも受け付ける
                a = c.内容 == 内容;
            }
            return b ? a : !a;
        }
        #endregion

        #region IInspectable メンバ

        public IInspectData GetInspectData()
        {
            return PObjectManaged.GetInspectData(this);
        }

        #endregion

        #region IProduireValue メンバ

        public PPrimitiveType PrimitiveType
        {
            get { return PPrimitiveType.Struct; }
        }

        #endregion

        #region IProduireValue メンバ


        public PType ProduireType
        {
            get { return pType; }
        }

        #endregion
    }
    #endregion
}
