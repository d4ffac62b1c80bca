/*
 * Turns a JSON string into a T by feeding its UTF-8 bytes to DataContractJsonSerializer, so T's
 * members are matched by their DataMember names, as in the cloud models.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace LostAlphaConfigurator.Helpers
{
    public static class JsonHelper
    {
        public static T Deserialize<T>(string p_json)
        {
            using (var l_stream = new MemoryStream(Encoding.UTF8.GetBytes(p_json)))
            {
                var l_serializer = new DataContractJsonSerializer(typeof(T));
                return (T)l_serializer.ReadObject(l_stream);
            }
        }
    }
}
