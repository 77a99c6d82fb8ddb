namespace Renvanor {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class MessageResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MessageResource() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Renvanor.MessageResource", typeof(MessageResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての resource lookup に対する
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Error1 {
            get {
                return ResourceManager.GetString("Error1", resourceCulture);
            }
        }
        
        public static string Error101 {
            get {
                return ResourceManager.GetString("Error101", resourceCulture);
            }
        }
        
        public static string Error102 {
            get {
                return ResourceManager.GetString("Error102", resourceCulture);
            }
        }
        
        public static string Error103 {
            get {
                return ResourceManager.GetString("Error103", resourceCulture);
            }
        }
        
        public static string Error104 {
            get {
                return ResourceManager.GetString("Error104", resourceCulture);
            }
        }
        
        public static string Error105 {
            get {
                return ResourceManager.GetString("Error105", resourceCulture);
            }
        }
        
        public static string Error106 {
            get {
                return ResourceManager.GetString("Error106", resourceCulture);
            }
        }
        
        public static string Error107 {
            get {
                return ResourceManager.GetString("Error107", resourceCulture);
            }
        }
        
        public static string Error108 {
            get {
                return ResourceManager.GetString("Error108", resourceCulture);
            }
        }
        
        public static string Error109 {
            get {
                return ResourceManager.GetString("Error109", resourceCulture);
            }
        }
        
        public static string Error110 {
            get {
                return ResourceManager.GetString("Error110", resourceCulture);
            }
        }
        
        public static string Error111 {
            get {
                return ResourceManager.GetString("Error111", resourceCulture);
            }
        }
        
        public static string Error112 {
            get {
                return ResourceManager.GetString("Error112", resourceCulture);
            }
        }
        
        public static string Error113 {
            get {
                return ResourceManager.GetString("Error113", resourceCulture);
            }
        }
        
        public static string Error114 {
            get {
                return ResourceManager.GetString("Error114", resourceCulture);
            }
        }
        
        public static string Error115 {
            get {
                return ResourceManager.GetString("Error115", resourceCulture);
            }
        }
        
        public static string Error116 {
            get {
                return ResourceManager.GetString("Error116", resourceCulture);
            }
        }
        
        public static string Error117 {
            get {
                return ResourceManager.GetString("Error117", resourceCulture);
            }
        }
        
        public static string Error118 {
            get {
                return ResourceManager.GetString("Error118", resourceCulture);
            }
        }
        
        public static string Error119 {
            get {
                return ResourceManager.GetString("Error119", resourceCulture);
            }
        }
        
        public static string Error120 {
            get {
                return ResourceManager.GetString("Error120", resourceCulture);
            }
        }
        
        public static string Error121 {
            get {
                return ResourceManager.GetString("Error121", resourceCulture);
            }
        }
        
        public static string Error122 {
            get {
                return ResourceManager.GetString("Error122", resourceCulture);
            }
        }
        
        public static string Error123 {
            get {
                return ResourceManager.GetString("Error123", resourceCulture);
            }
        }
        
        public static string Error124 {
            get {
                return ResourceManager.GetString("Error124", resourceCulture);
            }
        }
        
        public static string Error125 {
            get {
                return ResourceManager.GetString("Error125", resourceCulture);
            }
        }
        
        public static string Error126 {
            get {
                return ResourceManager.GetString("Error126", resourceCulture);
            }
        }
        
        public static string Error127 {
            get {
                return ResourceManager.GetString("Error127", resourceCulture);
            }
        }
        
        public static string Error128 {
            get {
                return ResourceManager.GetString("Error128", resourceCulture);
            }
        }
        
        public static string Error129 {
            get {
                return ResourceManager.GetString("Error129", resourceCulture);
            }
        }
        
        public static string Error130 {
            get {
                return ResourceManager.GetString("Error130", resourceCulture);
            }
        }
        
        public static string Error131 {
            get {
                return ResourceManager.GetString("Error131", resourceCulture);
            }
        }
        
        public static string Error132 {
            get {
                return ResourceManager.GetString("Error132", resourceCulture);
            }
        }
        
        public static string Error2 {
            get {
                return ResourceManager.GetString("Error2", resourceCulture);
            }
        }
        
        public static string Error201 {
            get {
                return ResourceManager.GetString("Error201", resourceCulture);
            }
        }
        
        public static string Error202 {
            get {
                return ResourceManager.GetString("Error202", resourceCulture);
            }
        }
        
        public static string Error3 {
            get {
                return ResourceManager.GetString("Error3", resourceCulture);
            }
        }
        
        public static string Error302 {
            get {
                return ResourceManager.GetString("Error302", resourceCulture);
            }
        }
        
        public static string Error303 {
            get {
                return ResourceManager.GetString("Error303", resourceCulture);
            }
        }
        
        public static string Error304 {
            get {
                return ResourceManager.GetString("Error304", resourceCulture);
            }
        }
        
        public static string Error305 {
            get {
                return ResourceManager.GetString("Error305", resourceCulture);
            }
        }
        
        public static string Error306 {
            get {
                return ResourceManager.GetString("Error306", resourceCulture);
            }
        }
        
        public static string Error307 {
            get {
                return ResourceManager.GetString("Error307", resourceCulture);
            }
        }
        
        public static string Error308 {
            get {
                return ResourceManager.GetString("Error308", resourceCulture);
            }
        }
        
        public static string Error309 {
            get {
                return ResourceManager.GetString("Error309", resourceCulture);
            }
        }
        
        public static string Error310 {
            get {
                return ResourceManager.GetString("Error310", resourceCulture);
            }
        }
        
        public static string Error311 {
            get {
                return ResourceManager.GetString("Error311", resourceCulture);
            }
        }
        
        public static string Error312 {
            get {
                return ResourceManager.GetString("Error312", resourceCulture);
            }
        }
        
        public static string Error313 {
            get {
                return ResourceManager.GetString("Error313", resourceCulture);
            }
        }
        
        public static string Error4 {
            get {
                return ResourceManager.GetString("Error4", resourceCulture);
            }
        }
        
        public static string Error5 {
            get {
                return ResourceManager.GetString("Error5", resourceCulture);
            }
        }
        
        public static string Error501 {
            get {
                return ResourceManager.GetString("Error501", resourceCulture);
            }
        }
        
        public static string Error800 {
            get {
                return ResourceManager.GetString("Error800", resourceCulture);
            }
        }
        
        public static string Error900 {
            get {
                return ResourceManager.GetString("Error900", resourceCulture);
            }
        }
        
        public static string Error901 {
            get {
                return ResourceManager.GetString("Error901", resourceCulture);
            }
        }
        
        public static string Error902 {
            get {
                return ResourceManager.GetString("Error902", resourceCulture);
            }
        }
        
        public static string Error903 {
            get {
                return ResourceManager.GetString("Error903", resourceCulture);
            }
        }
        
        public static string Error904 {
            get {
                return ResourceManager.GetString("Error904", resourceCulture);
            }
        }
    }
}
