// STAND-IN for the CompactJson library, which NuGet does not serve.
// It offers only the two calls the program uses (Serializer.Parse<T> and Serializer.ToString(obj, indent))
// and hands both on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace CompactJson
{
    public static class Serializer
    {
        public static T Parse<T>(string json) => JsonConvert.DeserializeObject<T>(json);

        public static string ToString(object obj, bool indent)
            => JsonConvert.SerializeObject(obj, indent ? Formatting.Indented : Formatting.None);
    }
}
