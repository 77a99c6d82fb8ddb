/*
 * Attribute for classes, structs and interfaces that gives a registered name, a ClassLoadMode, an
 * optional related type, and an optional reading and documentation link. The constructors differ
 * in which of these they fill and in the load mode they leave behind.
 */
using System;

namespace Torbetix
{
    /// <summary>
    /// クラスの種類を支持して、情報を付加します。
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class |
                           System.AttributeTargets.Struct |
                           System.AttributeTargets.Interface)]
    public class 種類Attribute : Attribute
    {
        /// <summary>
        /// 登録名を表します。
        /// </summary>
        public readonly string Name;

        private string docUrl;
        private string _よみ;

        /// <summary>
        /// この型に関連付ける型を表します。
        /// </summary>
        public readonly Type ExtraTypeInfo;

        private ClassLoadMode loadMode;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 種類Attribute(string name, ClassLoadMode loadMode)
        {
            this.Name = name;
            this.LoadMode = loadMode;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 種類Attribute(string name)
        {
            this.Name = name;
            // A non-null name sets IncludeNonPublic combined with Explicit; a null name leaves
            // LoadMode at the enum's zero value.
            if (this.Name != null)
            {
                LoadMode = ClassLoadMode.IncludeNonPublic | ClassLoadMode.Explicit;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 種類Attribute(ClassLoadMode loadMode)
        {
            // Name stays null with this constructor.
            this.LoadMode = loadMode;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 種類Attribute(string name, Type inheritanceType)
            : this(name)
        {
            // Chains to the name constructor, so LoadMode follows the same rule. For example,
            // 種類Attribute(typeof(X)) passes a null name and keeps the zero mode, whereas
            // 種類Attribute() sets Public.
            this.ExtraTypeInfo = inheritanceType;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 種類Attribute(Type inheritanceType)
            : this(null, inheritanceType)
        {
        }

        public 種類Attribute()
        {
            this.Name = null;
            // Unlike a null name passed to the name constructor, the parameterless form sets the
            // Public mode.
            this.LoadMode = ClassLoadMode.Public;
        }

        public ClassLoadMode LoadMode
        {
            get
            {
                return loadMode;
            }
            set
            {
                loadMode = value;
            }
        }

        /// <summary>
        /// 読みを取得または設定します。
        /// </summary>
        public string よみ
        {
            get
            {
                return _よみ;
            }
            set
            {
                _よみ = value;
            }
        }

        public string DocUrl
        {
            get
            {
                return docUrl;
            }
            set
            {
                docUrl = value;
            }
        }
    }
}
