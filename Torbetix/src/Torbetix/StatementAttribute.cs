/*
 * Method attributes that name verbs. 動詞Attribute holds one or several names, an optional reading,
 * an omission form and a fixed flag. 手順 and 名詞手順 derive from it, and 名詞手順 always reports 固定 as
 * true. The file also declares the parameter marker ビルド and a separate 手順名 attribute that keeps a
 * plain name array.
 */
using System;

namespace Torbetix
{
    /// <summary>
    /// 省略可能な引数であることを示します。
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public class ビルドAttribute : Attribute
    {
        public ビルドAttribute()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class 手順Attribute : 動詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 手順Attribute()
        {
        }

        public 手順Attribute(string name)
            : base(name)
        {
        }

        public 手順Attribute(params string[] names)
            : base(names)
        {
        }
    }

    /// <summary>
    /// 型が手順を持たなくとも名詞として使用されることを示します。
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class 名詞手順Attribute : 動詞Attribute
    {
        public 名詞手順Attribute()
        {
        }

        public 名詞手順Attribute(string name)
            : base(name)
        {
        }

        public 名詞手順Attribute(params string[] names)
            : base(names)
        {
        }

        /// <summary>
        /// Assignments to 固定 are ignored, so a named argument cannot make it false.
        /// </summary>
        public override bool 固定
        {
            get
            {
                return true;
            }
            set
            {
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class 動詞Attribute : Attribute
    {
        public readonly IPName Names;
        public IPName Yomi;
        bool _固定;
        string _omissionPhrase;

        /// <summary>
        /// Without a name, Names is null.
        /// </summary>
        public 動詞Attribute()
        {
            Names = null;
        }

        /// <summary>
        /// A single string argument binds to this overload rather than the params one, so one name
        /// becomes a PName, while two or more names give a PMultiName.
        /// </summary>
        public 動詞Attribute(string name)
        {
            Names = new PName(name);
        }

        public 動詞Attribute(params string[] names)
        {
            Names = new PMultiName(names);
        }

        public virtual bool 固定
        {
            get
            {
                return _固定;
            }
            set
            {
                _固定 = value;
            }
        }

        /// <summary>
        /// The getter reads Yomi.Text and throws NullReferenceException if no reading was set.
        /// </summary>
        public string よみ
        {
            get
            {
                return Yomi.Text;
            }
            set
            {
                Yomi = new PName(value);
            }
        }

        public string[] よみ一覧
        {
            get
            {
                // Returns null when Yomi is null or is not a PMultiName.
                if ((Yomi is PMultiName) == false)
                {
                    return null;
                }
                return ((PMultiName)Yomi).Names;
            }
            set
            {
                Yomi = new PMultiName(value);
            }
        }

        public string 省略形
        {
            get
            {
                return _omissionPhrase;
            }
            set
            {
                _omissionPhrase = value;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class 手順名Attribute : Attribute
    {
        /// <summary>
        /// Stored as passed; when called with no arguments, Names is an empty array.
        /// </summary>
        public readonly string[] Names;

        public 手順名Attribute(params string[] names)
        {
            Names = names;
        }
    }
}
