namespace Elysium.K2.AutoRegister {
    using System;
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションを指定して ResGen
    // を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class CommonResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CommonResource() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Elysium.K2.AutoRegister.CommonResource", typeof(CommonResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、
        ///   すべての検索リソースの現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   ライクに一致する型 System.String のローカライズされた文字列を検索します。
        /// </summary>
        internal static string DayOfWeekRequired {
            get {
                return ResourceManager.GetString("DayOfWeekRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ライクに一致する型 System.String のローカライズされた文字列を検索します。
        /// </summary>
        internal static string FilenamePatternRequired {
            get {
                return ResourceManager.GetString("FilenamePatternRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ライクに一致する型 System.String のローカライズされた文字列を検索します。
        /// </summary>
        internal static string MonitoringSameFile {
            get {
                return ResourceManager.GetString("MonitoringSameFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ライクに一致する型 System.String のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ScheduleFileParseFailed {
            get {
                return ResourceManager.GetString("ScheduleFileParseFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ライクに一致する型 System.String のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ScheduleNameDuplicated {
            get {
                return ResourceManager.GetString("ScheduleNameDuplicated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ライクに一致する型 System.String のローカライズされた文字列を検索します。
        /// </summary>
        internal static string ScheduleNameRequired {
            get {
                return ResourceManager.GetString("ScheduleNameRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ライクに一致する型 System.String のローカライズされた文字列を検索します。
        /// </summary>
        internal static string WatchDirectoryNotFound {
            get {
                return ResourceManager.GetString("WatchDirectoryNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ライクに一致する型 System.String のローカライズされた文字列を検索します。
        /// </summary>
        internal static string WatchDirectoryRequired {
            get {
                return ResourceManager.GetString("WatchDirectoryRequired", resourceCulture);
            }
        }
    }
}
