namespace LantaNix.TegraStraightener.Translations {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class TegraStraightenerDict {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TegraStraightenerDict() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LantaNix.TegraStraightener.Translations.TegraStraightenerDict", typeof(TegraStraightenerDict).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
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
        
        public static string AtLeastOneElementInTheSelectionIsPinnedPleaseUnpinAllElementsBeforeStartingTheStraightener {
            get {
                return ResourceManager.GetString("AtLeastOneElementInTheSelectionIsPinnedPleaseUnpinAllElementsBeforeStartingT" +
                        "heStraightener", resourceCulture);
            }
        }
        
        public static string ChambersCouldNotBeStraightenedForTheSelectionItIsPossibleThatSomeOfTheSelectedElementsAreConstrainedDisallowingThePluginToMoveTheSystemTryToTemporarilyDisconnectTheSystemAtTheSpotWhereYouWouldLikeToStopTheStraighteningProcessAndConnectItAgainAfterCompletion {
            get {
                return ResourceManager.GetString("ChambersCouldNotBeStraightenedForTheSelectionItIsPossibleThatSomeOfTheSelecte" +
                        "dElementsAreConstrainedDisallowingThePluginToMoveTheSystemTryToTemporarilyDisco" +
                        "nnectTheSystemAtTheSpotWhereYouWouldLikeToStopTheStraighteningProcessAndConnect" +
                        "ItAgainAfterCompletion", resourceCulture);
            }
        }
        
        public static string CollectingChambers {
            get {
                return ResourceManager.GetString("CollectingChambers", resourceCulture);
            }
        }
        
        public static string CopyReportToClipboard {
            get {
                return ResourceManager.GetString("CopyReportToClipboard", resourceCulture);
            }
        }
        
        public static string Failure {
            get {
                return ResourceManager.GetString("Failure", resourceCulture);
            }
        }
        
        public static string Finished {
            get {
                return ResourceManager.GetString("Finished", resourceCulture);
            }
        }
        
        public static string OutOf {
            get {
                return ResourceManager.GetString("OutOf", resourceCulture);
            }
        }
        
        public static string PleaseSelectASystemIncludingBelvodorChambersBeforeStartingTheStraightener {
            get {
                return ResourceManager.GetString("PleaseSelectASystemIncludingBelvodorChambersBeforeStartingTheStraightener", resourceCulture);
            }
        }
        
        public static string Regenerating {
            get {
                return ResourceManager.GetString("Regenerating", resourceCulture);
            }
        }
        
        public static string SelectedBelvodorChambersHaveBeenStraightenedNetworkHasBeenAlignedToTheLowestChamberInSelectionWithTheSlopesPreserved {
            get {
                return ResourceManager.GetString("SelectedBelvodorChambersHaveBeenStraightenedNetworkHasBeenAlignedToTheLowestCha" +
                        "mberInSelectionWithTheSlopesPreserved", resourceCulture);
            }
        }
        
        public static string Selection {
            get {
                return ResourceManager.GetString("Selection", resourceCulture);
            }
        }
        
        public static string SelectionIsEmptySelectBelvodorChambersToInitiateFeature {
            get {
                return ResourceManager.GetString("SelectionIsEmptySelectBelvodorChambersToInitiateFeature", resourceCulture);
            }
        }
        
        public static string SomePipesChangedSlopeDuringStraighteningProcessPleaseVerifyItForTheBelowMentionedElementIds {
            get {
                return ResourceManager.GetString("SomePipesChangedSlopeDuringStraighteningProcessPleaseVerifyItForTheBelowMent" +
                        "ionedElementIds", resourceCulture);
            }
        }
        
        public static string StraighteningChambers {
            get {
                return ResourceManager.GetString("StraighteningChambers", resourceCulture);
            }
        }
    }
}
