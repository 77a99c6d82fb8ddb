using System;

namespace Torbetix
{
    /// <summary>
    /// 挿入する助詞を指定します。
    /// （挿入する助詞は「の」で省略できる。複数指定は不可）
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public class 既定Attribute : 助詞Attribute
    {
        public 既定Attribute(string key)
            : base(key)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 既定Attribute()
            : base("の")
        {

        }
    }

    /// <summary>
    /// 挿入する助詞を指定します。
    /// （挿入する助詞は「の」で省略できる。複数指定は不可）
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class のAttribute : 既定Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public のAttribute(string key)
            : base(key)
        {
        }

        /// <summary>
        /// Chains to the base parameterless constructor, which supplies の.
        /// </summary>
        public のAttribute()
        {
        }
    }

    /// <summary>
    /// 省略可能な引数であることを示します。
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public sealed class 省略Attribute : Attribute
    {
        /// <summary>
        /// Stays null when the argument is optional without a default value.
        /// </summary>
        public readonly object DefaultValue;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 省略Attribute()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 省略Attribute(object 既定値)
        {
            DefaultValue = 既定値;
        }
    }

    /// <summary>
    /// メソッドのプロパティです。
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class 自分Attribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="助詞一覧"></param>
        public 自分Attribute(params string[] 助詞一覧)
            : base(助詞一覧)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="助詞"></param>
        public 自分Attribute(string 助詞)
            : base(助詞)
        {
        }
    }

    public sealed class 自分をAttribute : 自分Attribute
    {
        public 自分をAttribute()
            : base("を")
        {
        }
    }

    public sealed class 自分へAttribute : 自分Attribute
    {
        public 自分へAttribute()
            : base("へ")
        {
        }
    }

    public sealed class 自分からAttribute : 自分Attribute
    {
        public 自分からAttribute()
            : base("から")
        {
        }
    }

    public sealed class 自分でAttribute : 自分Attribute
    {
        public 自分でAttribute()
            : base("で")
        {
        }
    }

    public sealed class 自分がAttribute : 自分Attribute
    {
        public 自分がAttribute()
            : base("が")
        {
        }
    }

    /// <summary>
    /// 手順によって、何々.
    /// </summary>
    public sealed class 自分にてAttribute : 自分Attribute
    {
        /// <summary>
        /// Both にて and によって are accepted for this role.
        /// </summary>
        public 自分にてAttribute()
            : base("にて", "によって")
        {
        }
    }
}
