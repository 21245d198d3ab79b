// Stand-in for a small JSON library's deep-copy helper: copies an object by serializing it
// and reading it back with Newtonsoft.Json.
using Newtonsoft.Json;

namespace fastJSON
{
    public static class JSON
    {
        public static T DeepCopy<T>(T obj)
        {
            if (obj == null) return default;
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));
        }
    }
}
