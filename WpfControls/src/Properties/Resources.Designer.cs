namespace Ixvatro.Windows.Controls.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ixvatro.Windows.Controls.Properties.Resources", typeof(Resources).Assembly);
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
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Product Activation.
        /// </summary>
        internal static string LicenseActivationDialogTitle {
            get {
                return ResourceManager.GetString("LicenseActivationDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start your Evaluation.
        /// </summary>
        internal static string TrialActivationDialogTitle {
            get {
                return ResourceManager.GetString("TrialActivationDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activation Server Unavailable.
        /// </summary>
        internal static string TrialActivationServerUnavailableDialogTitle {
            get {
                return ResourceManager.GetString("TrialActivationServerUnavailableDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your evaluation key could not be validated because the activation server could not be reached. Check your internet connection and try again..
        /// </summary>
        internal static string TrialActivationServerUnavailableDialogText {
            get {
                return ResourceManager.GetString("TrialActivationServerUnavailableDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Evaluation Not Activated.
        /// </summary>
        internal static string TrialUnexpectedlyNotActivatedTitle {
            get {
                return ResourceManager.GetString("TrialUnexpectedlyNotActivatedTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Your evaluation was not activated. Request an evaluation key or enter a product key to continue..
        /// </summary>
        internal static string TrialUnexpectedlyNotActivatedText {
            get {
                return ResourceManager.GetString("TrialUnexpectedlyNotActivatedText", resourceCulture);
            }
        }
    }
}
