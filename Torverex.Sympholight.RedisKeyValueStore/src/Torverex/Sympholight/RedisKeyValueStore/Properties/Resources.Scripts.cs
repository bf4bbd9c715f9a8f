namespace Torverex.Sympholight.RedisKeyValueStore.Properties
{
    /// <summary>
    /// The engine configuration scripts and key prefixes of Resources.resx. The scripts store a
    /// configuration property as type tag plus value in the hash <see cref="ConfigGlobalPrefix"/>
    /// (global scope) or <see cref="EnginePrefix"/> followed by the engine instance id, and
    /// publish the change on the configuration channel.
    /// </summary>
    internal partial class Resources {

        internal static string ConfigGlobalPrefix {
            get {
                return ResourceManager.GetString("ConfigGlobalPrefix", resourceCulture);
            }
        }

        internal static string EnginePrefix {
            get {
                return ResourceManager.GetString("EnginePrefix", resourceCulture);
            }
        }

        internal static string HashSetBoolValueScript {
            get {
                return ResourceManager.GetString("HashSetBoolValueScript", resourceCulture);
            }
        }

        internal static string HashSetBoolFalseValueScript {
            get {
                return ResourceManager.GetString("HashSetBoolFalseValueScript", resourceCulture);
            }
        }

        internal static string HashSetStringValueScript {
            get {
                return ResourceManager.GetString("HashSetStringValueScript", resourceCulture);
            }
        }

        internal static string HashSetLongValueScript {
            get {
                return ResourceManager.GetString("HashSetLongValueScript", resourceCulture);
            }
        }

        internal static string HashSetDoubleValueScript {
            get {
                return ResourceManager.GetString("HashSetDoubleValueScript", resourceCulture);
            }
        }

        internal static string HashSetByteArrayValueScript {
            get {
                return ResourceManager.GetString("HashSetByteArrayValueScript", resourceCulture);
            }
        }

        internal static string HashStringValueDeleteScript {
            get {
                return ResourceManager.GetString("HashStringValueDeleteScript", resourceCulture);
            }
        }
    }
}
