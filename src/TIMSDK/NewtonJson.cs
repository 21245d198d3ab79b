/*
 * Thin static wrapper over Newtonsoft's JsonConvert. Reading turns a JsonException (malformed or
 * wrongly shaped JSON) into the type's default value instead of throwing. Writing passes straight
 * through.
 */
using Newtonsoft.Json;

namespace TIMSDK
{
    /// <summary>
    /// JSON 读写，交给 Newtonsoft.Json
    /// </summary>
    public class NewtonJson
    {
        /// <summary>
        /// 不是该形状的 JSON 时返回默认值（调用方据此判空）
        /// </summary>
        public static T DeserializeObject<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                return default(T);
            }
        }

        public static string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
