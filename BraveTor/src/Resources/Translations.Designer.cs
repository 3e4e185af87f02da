namespace BraveTor.Resources {
    /// <summary>
    ///   지역화된 문자열 등을 찾기 위한 강력한 형식의 리소스 클래스입니다.
    /// </summary>
    // 이 클래스는 ResGen 또는 Visual Studio와 같은 도구를 통해 StronglyTypedResourceBuilder
    // 클래스에서 자동으로 생성되었습니다.
    // 멤버를 추가하거나 제거하려면 .ResX 파일을 편집한 다음 /str 옵션을 사용하여 도구를 다시 실행하거나
    // VS 프로젝트를 다시 빌드하십시오.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Translations {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Translations() {
        }
        
        /// <summary>
        ///   이 클래스에서 사용하는 캐시된 ResourceManager 인스턴스를 반환합니다.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BraveTor.Resources.Translations", typeof(Translations).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   이 강력한 형식의 리소스 클래스를 사용하여 모든 리소스 조회에 대한 현재 스레드의 CurrentUICultur 속성을
        ///   재정의합니다.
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
        
        /// <summary>
        ///   배경 처리 화면을 찾는 데 사용되는 지역화된 문자열을(를) 찾습니다.
        /// </summary>
        public static string Background {
            get {
                return ResourceManager.GetString("Background", resourceCulture);
            }
        }
        
        /// <summary>
        ///   기타 다중 차트 창을 찾는 데 사용되는 지역화된 문자열을(를) 찾습니다.
        /// </summary>
        public static string ChartMultiple {
            get {
                return ResourceManager.GetString("ChartMultiple", resourceCulture);
            }
        }
        
        /// <summary>
        ///   닫기을(를) 찾는 데 사용되는 지역화된 문자열을(를) 찾습니다.
        /// </summary>
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   홈 화면을 찾는 데 사용되는 지역화된 문자열을(를) 찾습니다.
        /// </summary>
        public static string Home {
            get {
                return ResourceManager.GetString("Home", resourceCulture);
            }
        }
        
        /// <summary>
        ///   이력 기록을(를) 찾는 데 사용되는 지역화된 문자열을(를) 찾습니다.
        /// </summary>
        public static string LogHistory {
            get {
                return ResourceManager.GetString("LogHistory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   열기을(를) 찾는 데 사용되는 지역화된 문자열을(를) 찾습니다.
        /// </summary>
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        /// <summary>
        ///   설정 화면을 찾는 데 사용되는 지역화된 문자열을(를) 찾습니다.
        /// </summary>
        public static string Setting {
            get {
                return ResourceManager.GetString("Setting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   모니터링 화면을 찾는 데 사용되는 지역화된 문자열을(를) 찾습니다.
        /// </summary>
        public static string TagMonitoring {
            get {
                return ResourceManager.GetString("TagMonitoring", resourceCulture);
            }
        }
        
        /// <summary> 
        ///   번역화면 을(를) 찾는 데 사용되는 지역화된 문자열을(를) 찾습니다.
        /// </summary>
        public static string Translator {
            get {
                return ResourceManager.GetString("Translator", resourceCulture);
            }
        }
    }
}
