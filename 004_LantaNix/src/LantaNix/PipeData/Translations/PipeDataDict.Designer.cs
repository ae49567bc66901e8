namespace LantaNix.PipeData.Translations {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class PipeDataDict {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal PipeDataDict() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LantaNix.PipeData.Translations.PipeDataDict", typeof(PipeDataDict).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string BelvodorSegmentDataUpdater {
            get {
                return ResourceManager.GetString("BelvodorSegmentDataUpdater", resourceCulture);
            }
        }

        public static string FillsCatalogDataToPipesConduitsEtc {
            get {
                return ResourceManager.GetString("FillsCatalogDataToPipesConduitsEtc", resourceCulture);
            }
        }

        public static string LengthNotAvailable {
            get {
                return ResourceManager.GetString("LengthNotAvailable", resourceCulture);
            }
        }
    }
}
