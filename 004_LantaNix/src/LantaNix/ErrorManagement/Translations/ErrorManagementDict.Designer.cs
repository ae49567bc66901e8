namespace LantaNix.ErrorManagement.Translations {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class ErrorManagementDict {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal ErrorManagementDict() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LantaNix.ErrorManagement.Translations.ErrorManagementDict", typeof(ErrorManagementDict).Assembly);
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

        public static string AssemblyCannotBeMadeFromTheSelectedElements {
            get {
                return ResourceManager.GetString("AssemblyCannotBeMadeFromTheSelectedElements", resourceCulture);
            }
        }

        public static string AssemblyCouldNotBeCreated {
            get {
                return ResourceManager.GetString("AssemblyCouldNotBeCreated", resourceCulture);
            }
        }

        public static string PartOfTheSelectionAlreadyBelongsToAnotherAssemblyPleaseChangeTheSelection {
            get {
                return ResourceManager.GetString("PartOfTheSelectionAlreadyBelongsToAnotherAssemblyPleaseChangeTheSelection", resourceCulture);
            }
        }

        public static string ProjectParametersCouldNotBeSetUp {
            get {
                return ResourceManager.GetString("ProjectParametersCouldNotBeSetUp", resourceCulture);
            }
        }

        public static string SpecifiedSelectionContainsOneOrMoreAssemblies {
            get {
                return ResourceManager.GetString("SpecifiedSelectionContainsOneOrMoreAssemblies", resourceCulture);
            }
        }

        public static string SpecifiedSelectionSeemToContainItemsThatRequireDesignValidationIECheckingEccentricity {
            get {
                return ResourceManager.GetString("SpecifiedSelectionSeemToContainItemsThatRequireDesignValidationIECheckingEccentricity", resourceCulture);
            }
        }

        public static string StartingConditionsAreInvalidToRunTheProgram {
            get {
                return ResourceManager.GetString("StartingConditionsAreInvalidToRunTheProgram", resourceCulture);
            }
        }

        public static string UnableToLoadTemplateFileToTheProject {
            get {
                return ResourceManager.GetString("UnableToLoadTemplateFileToTheProject", resourceCulture);
            }
        }
    }
}
