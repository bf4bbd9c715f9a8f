namespace Torverex.Base.Properties {
    using System;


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
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Torverex.Base.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The argument is null or empty.
        /// </summary>
        internal static string ArgumentNullOrEmpty {
            get {
                return ResourceManager.GetString("ArgumentNullOrEmpty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The type is not a Torverex type.
        /// </summary>
        internal static string ExceptionTypeIsNotTorverex {
            get {
                return ResourceManager.GetString("ExceptionTypeIsNotTorverex", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The expression '{0}' could not be compiled.
        /// </summary>
        internal static string ExpressionCompileFailue {
            get {
                return ResourceManager.GetString("ExpressionCompileFailue", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The expression is empty.
        /// </summary>
        internal static string ExpressionEmpty {
            get {
                return ResourceManager.GetString("ExpressionEmpty", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The expression has not been compiled.
        /// </summary>
        internal static string ExpressionNotCompiledFailue {
            get {
                return ResourceManager.GetString("ExpressionNotCompiledFailue", resourceCulture);
            }
        }
    }
}
