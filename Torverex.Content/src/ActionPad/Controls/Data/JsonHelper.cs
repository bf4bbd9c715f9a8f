/*
 * Converts objects to and from UTF-8 JSON text with DataContractJsonSerializer, so only
 * data-contract members are written and read.
 */
using System;
using System.Linq;
using System.Text;

namespace Torverex.Content.ActionPad.Controls.Data
{
    using System;
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.Text;

    public class JsonHelper
    {
        public static string Serialize<T>(T obj)
        {
            // Uses the runtime type of obj rather than T, so a subclass is written with its own
            // members; a null obj throws here.
            var serializer = new DataContractJsonSerializer(obj.GetType());

            using(var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                string jsonString = Encoding.UTF8.GetString(stream.ToArray());
                stream.Dispose();
                return jsonString;
            }
        }

        public static T Deserialize<T>(string json)
        {
            // Creates an instance only to learn its type, so T needs a public parameterless
            // constructor; the deserialized result replaces that instance.
            T obj = Activator.CreateInstance<T>();

            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json));
            obj = (T)new DataContractJsonSerializer(obj.GetType()).ReadObject(ms);
            ms.Close();
            ms.Dispose();
            return obj;
        }
    }
}
