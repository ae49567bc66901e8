namespace LantaNix.Prefab.Translations {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class PrefabDict {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal PrefabDict() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LantaNix.Prefab.Translations.PrefabDict", typeof(PrefabDict).Assembly);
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

        public static string AssemblyCreated {
            get {
                return ResourceManager.GetString("AssemblyCreated", resourceCulture);
            }
        }

        public static string BelvodorPrefab {
            get {
                return ResourceManager.GetString("BelvodorPrefab", resourceCulture);
            }
        }

        public static string CreatedNewInstanceOfAssembly {
            get {
                return ResourceManager.GetString("CreatedNewInstanceOfAssembly", resourceCulture);
            }
        }

        public static string CreatingAssembly {
            get {
                return ResourceManager.GetString("CreatingAssembly", resourceCulture);
            }
        }

        public static string DefaultSheetSizeUsedModifyPrefabConfigurationSettingsIfRequired {
            get {
                return ResourceManager.GetString("DefaultSheetSizeUsedModifyPrefabConfigurationSettingsIfRequired", resourceCulture);
            }
        }

        public static string EditsCausedAnAssemblyToMatchAnExistingAssemblyTypeAndInheritANewName {
            get {
                return ResourceManager.GetString("EditsCausedAnAssemblyToMatchAnExistingAssemblyTypeAndInheritANewName", resourceCulture);
            }
        }

        public static string EditsCausedTheLastInstanceOfAnAssemblyTypeToBeDeletedTheAssemblyTypeWasRemovedFromTheProjectBrowser {
            get {
                return ResourceManager.GetString("EditsCausedTheLastInstanceOfAnAssemblyTypeToBeDeletedTheAssemblyTypeWasRemovedFromTheProjectBrowser", resourceCulture);
            }
        }

        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }

        public static string InvalidInput {
            get {
                return ResourceManager.GetString("InvalidInput", resourceCulture);
            }
        }

        public static string PleaseSaveThisProjectBeforeProceeding {
            get {
                return ResourceManager.GetString("PleaseSaveThisProjectBeforeProceeding", resourceCulture);
            }
        }

        public static string PleaseSelectElementsForPrefabbingBeforeRunningTheTool {
            get {
                return ResourceManager.GetString("PleaseSelectElementsForPrefabbingBeforeRunningTheTool", resourceCulture);
            }
        }

        public static string ProcessingSelection {
            get {
                return ResourceManager.GetString("ProcessingSelection", resourceCulture);
            }
        }

        public static string ReTaggingOnView {
            get {
                return ResourceManager.GetString("ReTaggingOnView", resourceCulture);
            }
        }

        public static string RevitCannotCreateAnAssemblyOutOfTheSpecifiedSelectionPleaseAdjustItAndRetry {
            get {
                return ResourceManager.GetString("RevitCannotCreateAnAssemblyOutOfTheSpecifiedSelectionPleaseAdjustItAndRetry", resourceCulture);
            }
        }

        public static string SettingUpProjectParameters {
            get {
                return ResourceManager.GetString("SettingUpProjectParameters", resourceCulture);
            }
        }

        public static string SettingUpTemplate {
            get {
                return ResourceManager.GetString("SettingUpTemplate", resourceCulture);
            }
        }

        public static string TaggingOnView {
            get {
                return ResourceManager.GetString("TaggingOnView", resourceCulture);
            }
        }

        public static string TheDocumentIsNotAProjectToolWorksOnlyInProjects {
            get {
                return ResourceManager.GetString("TheDocumentIsNotAProjectToolWorksOnlyInProjects", resourceCulture);
            }
        }

        public static string TheNameIsEmptyOrAlreadyUsed {
            get {
                return ResourceManager.GetString("TheNameIsEmptyOrAlreadyUsed", resourceCulture);
            }
        }

        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }

        public static string WouldYouLikeToContinuePreparingPrefabAnyway {
            get {
                return ResourceManager.GetString("WouldYouLikeToContinuePreparingPrefabAnyway", resourceCulture);
            }
        }

        public static string YouHaveSelectedAnAssemblyWouldYouLikeToAddNewViewsAndSheetToIt {
            get {
                return ResourceManager.GetString("YouHaveSelectedAnAssemblyWouldYouLikeToAddNewViewsAndSheetToIt", resourceCulture);
            }
        }
    }
}
