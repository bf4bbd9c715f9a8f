using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

// ReSharper disable once CheckNamespace
namespace Torverex.Sympholight.Scripting
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    internal sealed class Resource
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resource()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Torverex.Sympholight.Scripting.Resource", typeof(Resource).Assembly);
                }

                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string EffectNotFoundException
        {
            get
            {
                return Resource.ResourceManager.GetString(nameof(EffectNotFoundException), resourceCulture);
            }
        }

        internal static string FailedToCreateEffectCloneException
        {
            get
            {
                return Resource.ResourceManager.GetString(nameof(FailedToCreateEffectCloneException), resourceCulture);
            }
        }

        internal static string MediumNotFoundException
        {
            get
            {
                return Resource.ResourceManager.GetString(nameof(MediumNotFoundException), resourceCulture);
            }
        }

        internal static string MutexGroupNotFoundException
        {
            get
            {
                return Resource.ResourceManager.GetString(nameof(MutexGroupNotFoundException), resourceCulture);
            }
        }

        internal static string UnsupportedEffectTypeException
        {
            get
            {
                return Resource.ResourceManager.GetString(nameof(UnsupportedEffectTypeException), resourceCulture);
            }
        }

        internal static string WrongMediaTypeException
        {
            get
            {
                return Resource.ResourceManager.GetString(nameof(WrongMediaTypeException), resourceCulture);
            }
        }
    }
}
