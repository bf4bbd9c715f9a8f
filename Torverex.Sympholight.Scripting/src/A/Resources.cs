/*
 * Gives typed access to localized exception messages kept in this assembly's resources. The
 * ResourceManager is created on first use, with its base name taken from EME.H(1). Each string
 * property looks up its own key, taken from EME.H, using the Culture override. When Culture is
 * null, ResourceManager uses the thread's current UI culture.
 */
namespace A {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    internal class Resources {
        
        /// <summary>
        /// Null until the ResourceManager property is first read. After that the same manager is
        /// reused for every lookup.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Stays null unless Culture is set. In that case lookups fall back to the current UI
        /// culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Lazy creation, so no resource work happens until a message is actually needed.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(EME.H(1), typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // The field is static, so setting this changes the culture for every later lookup in
            // the class, not just one caller's.
            set {
                resourceCulture = value;
            }
        }

        internal static string EffectNotFoundException {
            get {
                // GetString returns null when the key is missing from the resources, so callers
                // may receive null rather than an exception.
                return ResourceManager.GetString(EME.H(12), resourceCulture);
            }
        }

        internal static string FailedToCreateEffectCloneException {
            get {
                return ResourceManager.GetString(EME.H(59), resourceCulture);
            }
        }

        internal static string MediumNotFoundException {
            get {
                return ResourceManager.GetString(EME.H(128), resourceCulture);
            }
        }

        internal static string MutexGroupNotFoundException {
            get {
                return ResourceManager.GetString(EME.H(175), resourceCulture);
            }
        }

        internal static string UnsupportedEffectTypeException {
            get {
                return ResourceManager.GetString(EME.H(230), resourceCulture);
            }
        }

        internal static string WrongMediaTypeException {
            get {
                return ResourceManager.GetString(EME.H(291), resourceCulture);
            }
        }
    }
}
