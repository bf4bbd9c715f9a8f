namespace Torverex.Content.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Torverex.Content.Properties.Resources", typeof(Resources).Assembly);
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
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ArgumentExceptionUnknownEffectId {
            get {
                return ResourceManager.GetString("ArgumentExceptionUnknownEffectId", resourceCulture);
            }
        }
        
        internal static string ArgumentExceptionUnknownMediaId {
            get {
                return ResourceManager.GetString("ArgumentExceptionUnknownMediaId", resourceCulture);
            }
        }
        
        internal static string ArgumentExceptionWrongEffectType {
            get {
                return ResourceManager.GetString("ArgumentExceptionWrongEffectType", resourceCulture);
            }
        }
        
        internal static string ArgumentExceptionWrongMediaType {
            get {
                return ResourceManager.GetString("ArgumentExceptionWrongMediaType", resourceCulture);
            }
        }
        
        internal static string ErrorImporting0 {
            get {
                return ResourceManager.GetString("ErrorImporting0", resourceCulture);
            }
        }
        
        internal static string Importing0 {
            get {
                return ResourceManager.GetString("Importing0", resourceCulture);
            }
        }
        
        internal static string ImportOfMediaPackageCompleted {
            get {
                return ResourceManager.GetString("ImportOfMediaPackageCompleted", resourceCulture);
            }
        }
        
        internal static string ImportOfMediaPackageStarted {
            get {
                return ResourceManager.GetString("ImportOfMediaPackageStarted", resourceCulture);
            }
        }
        
        internal static string InvalidOperationFailedToCloneEffect {
            get {
                return ResourceManager.GetString("InvalidOperationFailedToCloneEffect", resourceCulture);
            }
        }
        
        internal static string InvalidOperationUnableToImportVideo {
            get {
                return ResourceManager.GetString("InvalidOperationUnableToImportVideo", resourceCulture);
            }
        }
        
        internal static string MediaEncodeErrorEmptyVideo {
            get {
                return ResourceManager.GetString("MediaEncodeErrorEmptyVideo", resourceCulture);
            }
        }
        
        internal static string MediaEncodeErrorInvalidChars {
            get {
                return ResourceManager.GetString("MediaEncodeErrorInvalidChars", resourceCulture);
            }
        }
        
        internal static string MediaEncodeErrorInvalidInputFile {
            get {
                return ResourceManager.GetString("MediaEncodeErrorInvalidInputFile", resourceCulture);
            }
        }
        
        internal static string MediaEncodeErrorInvalidThumbnail {
            get {
                return ResourceManager.GetString("MediaEncodeErrorInvalidThumbnail", resourceCulture);
            }
        }
        
        internal static string InvalidCueMode {
            get {
                return ResourceManager.GetString("InvalidCueMode", resourceCulture);
            }
        }
        
        internal static string MapToRgbDescription {
            get {
                return ResourceManager.GetString("MapToRgbDescription", resourceCulture);
            }
        }
        
        internal static string BorderColorDescription {
            get {
                return ResourceManager.GetString("BorderColorDescription", resourceCulture);
            }
        }
        
        internal static string RingWidthDescription {
            get {
                return ResourceManager.GetString("RingWidthDescription", resourceCulture);
            }
        }
        
        internal static string ShowPreviewDescription {
            get {
                return ResourceManager.GetString("ShowPreviewDescription", resourceCulture);
            }
        }
        
        internal static string MediaPackageImportCancelled {
            get {
                return ResourceManager.GetString("MediaPackageImportCancelled", resourceCulture);
            }
        }
    }
}
