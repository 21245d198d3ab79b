using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalviTra
{
    /// <summary>
    /// 后台应答：{"code":0,"msg":"","data":...}；code 为 0 表示成功
    /// </summary>
    public class ResponseModel
    {
        public int code { get; set; }
        public string msg { get; set; }
        public object data { get; set; }

        /// <summary>
        /// data 转为 T；没有 data 时为 default
        /// </summary>
        public T GetData<T>()
        {
            var token = ToToken();
            return token == null ? default(T) : token.ToObject<T>();
        }

        /// <summary>
        /// data 转为列表；没有 data 时为空列表
        /// </summary>
        public List<T> GetListData<T>()
        {
            var token = ToToken();
            return token == null ? new List<T>() : token.ToObject<List<T>>();
        }

        private JToken ToToken()
        {
            if (data == null)
            {
                return null;
            }
            var token = data as JToken ?? JToken.FromObject(data);
            return token.Type == JTokenType.Null ? null : token;
        }
    }
}
