using Newtonsoft.Json;

namespace TIMSDK
{
    /// <summary>
    /// JSON 读写，交给 Newtonsoft.Json
    /// </summary>
    public class NewtonJson
    {
        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
