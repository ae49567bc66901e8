namespace LantaNix.LOD200.Translations {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class LOD200Dict {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal LOD200Dict() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LantaNix.LOD200.Translations.LOD200Dict", typeof(LOD200Dict).Assembly);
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

        public static string DueToNamingConflictsSomeOfTheProcessedElementsWillBeRenamedAsFollows {
            get {
                return ResourceManager.GetString("DueToNamingConflictsSomeOfTheProcessedElementsWillBeRenamedAsFollows", resourceCulture);
            }
        }

        public static string RenameConflicts {
            get {
                return ResourceManager.GetString("RenameConflicts", resourceCulture);
            }
        }

        public static string SwitchingSuccessfulOperationIsReversibleForTheFollowingSystems {
            get {
                return ResourceManager.GetString("SwitchingSuccessfulOperationIsReversibleForTheFollowingSystems", resourceCulture);
            }
        }

        public static string VendorNeutral {
            get {
                return ResourceManager.GetString("VendorNeutral", resourceCulture);
            }
        }

        public static string VendorNeutralIsNotAvailableForAnyOfTheProductSeriesInTheProjectConsiderCheckingForUpdatesOfTheFollowingSystemsOnBelvodorWebsite {
            get {
                return ResourceManager.GetString("VendorNeutralIsNotAvailableForAnyOfTheProductSeriesInTheProjectConsiderCheckingForUpdatesOfTheFollowingSystemsOnBelvodorWebsite", resourceCulture);
            }
        }

        public static string VendorNeutralNA {
            get {
                return ResourceManager.GetString("VendorNeutralNA", resourceCulture);
            }
        }
    }
}
