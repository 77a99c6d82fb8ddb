using System;

namespace Torbetix
{
    /// <summary>
    /// 引数の助詞を指定する属性の基底です。
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    public class 助詞Attribute : Attribute
    {
        private readonly IPParticle particle;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="助詞"></param>
        public 助詞Attribute(string 助詞)
        {
            particle = 助詞 == null ? null : PParticle.Create(助詞);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="助詞一覧">いずれかの助詞で受け取る</param>
        public 助詞Attribute(params string[] 助詞一覧)
        {
            // 助詞が一つもなければ Particle は null のまま。読み込み時にエラーとなる。
            particle = 助詞一覧 == null || 助詞一覧.Length == 0 ? null : PParticle.Create(助詞一覧);
        }

        /// <summary>
        /// 助詞情報から作るコンストラクタ
        /// </summary>
        protected 助詞Attribute(IPParticle particle)
        {
            this.particle = particle;
        }

        /// <summary>
        /// 指定された助詞
        /// </summary>
        public IPParticle Particle
        {
            get { return particle; }
        }
    }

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

    /// <summary>
    /// 「を」で受け取る引数を示します。
    /// </summary>
    public sealed class をAttribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public をAttribute()
            : base("を")
        {
        }
    }

    /// <summary>
    /// 「で」で受け取る引数を示します。
    /// </summary>
    public sealed class でAttribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public でAttribute()
            : base("で")
        {
        }
    }

    /// <summary>
    /// 「へ」（または「に」）で受け取る引数を示します。
    /// </summary>
    public sealed class へAttribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public へAttribute()
            : base("へ", "に")
        {
        }
    }

    /// <summary>
    /// 「と」で受け取る引数を示します。
    /// </summary>
    public sealed class とAttribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public とAttribute()
            : base("と")
        {
        }
    }

    /// <summary>
    /// 「から」で受け取る引数を示します。
    /// </summary>
    public sealed class からAttribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public からAttribute()
            : base("から")
        {
        }
    }

    /// <summary>
    /// 「が」で受け取る引数を示します。
    /// </summary>
    public sealed class がAttribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public がAttribute()
            : base("が")
        {
        }
    }

    /// <summary>
    /// 「という」で受け取る引数を示します。
    /// </summary>
    public sealed class というAttribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public というAttribute()
            : base("という")
        {
        }
    }

    /// <summary>
    /// 「として」で受け取る引数を示します。
    /// </summary>
    public sealed class としてAttribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public としてAttribute()
            : base("として")
        {
        }
    }

    /// <summary>
    /// 「まで」で受け取る引数を示します。
    /// </summary>
    public sealed class までAttribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public までAttribute()
            : base("まで")
        {
        }
    }

    /// <summary>
    /// 「だけ」で受け取る引数を示します。
    /// </summary>
    public sealed class だけAttribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public だけAttribute()
            : base("だけ")
        {
        }
    }

    /// <summary>
    /// 「文字」で受け取る引数を示します。
    /// </summary>
    public sealed class 文字Attribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 文字Attribute()
            : base("文字")
        {
        }
    }

    /// <summary>
    /// 「を」または「と」で受け取る引数を示します。
    /// </summary>
    public sealed class をとAttribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public をとAttribute()
            : base("を", "と")
        {
        }
    }

    /// <summary>
    /// 助数詞と助詞で受け取る引数を示します。（例:「5文字だけ」）
    /// </summary>
    public sealed class 助数詞Attribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="助数詞">助数詞</param>
        /// <param name="助詞">助数詞に続く助詞</param>
        public 助数詞Attribute(string 助数詞, string 助詞)
            : base(助数詞 + 助詞)
        {
        }
    }

    /// <summary>
    /// 序数詞と助詞で受け取る引数を示します。（例:「3列目を」）
    /// </summary>
    public class 序数詞Attribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="序数詞">序数詞（「目」を除く）</param>
        /// <param name="助詞">序数詞に続く助詞</param>
        public 序数詞Attribute(string 序数詞, string 助詞)
            : base(new OrdinalParticle(序数詞, PParticle.Create(助詞)))
        {
        }

        /// <summary>
        /// 序数詞と助詞
        /// </summary>
        public OrdinalParticle OrdinalParticle
        {
            get { return (OrdinalParticle)Particle; }
        }
    }

    /// <summary>
    /// 自分の序数として受け取る引数を示します。（例:「配列の3番目へ」）
    /// </summary>
    public sealed class 自分序数詞Attribute : 序数詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="序数詞">序数詞（「目」を除く）</param>
        /// <param name="助詞">序数詞に続く助詞</param>
        public 自分序数詞Attribute(string 序数詞, string 助詞)
            : base(序数詞, 助詞)
        {
        }
    }

    /// <summary>
    /// 自分を修飾する連体詞として受け取る引数を示します。（例:「文字列の先頭から」）
    /// </summary>
    public sealed class 自分連体詞Attribute : 助詞Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="助詞">連体詞に続く助詞</param>
        public 自分連体詞Attribute(string 助詞)
            : base(助詞)
        {
        }
    }
}
