using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DalviTra
{
    /// <summary>
    /// 后台接口：向 BaseUrl + 接口路径 POST 一个 JSON 对象，应答为 ResponseModel。
    /// 成功（code 为 0）交给 success，网络失败或 code 不为 0 交给 error，showTip 时同时提示。
    /// </summary>
    public class HttpHelper
    {
        /// <summary>
        /// 后台地址，例如 "http://127.0.0.1:5123/"，由主程序设置
        /// </summary>
        public static string BaseUrl { get; set; }

        internal static readonly HttpClient Client = new HttpClient() { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// 不关心失败的调用
        /// </summary>
        public static void Post(HttpParam param, Action<string, ResponseModel> success, bool showTip, bool isAsync)
        {
            Post(param, success, null, showTip, isAsync);
        }

        /// <summary>
        /// POST 请求。isAsync 为 true 时在后台线程请求，回调投递到UI线程；
        /// 为 false 时在调用线程上请求，回调在返回前于调用线程执行。
        /// </summary>
        public static void Post(HttpParam param, Action<string, ResponseModel> success, Action<string> error, bool showTip, bool isAsync)
        {
            if (isAsync)
            {
                Task.Run(() =>
                {
                    var result = Send(param);
                    DispatcherHelper.BeginInvoke(() => Answer(result, success, error, showTip));
                });
            }
            else
            {
                Answer(Send(param), success, error, showTip);
            }
        }

        private class Result
        {
            public string Json;
            public ResponseModel Model;
            public string Error;
        }

        private static Result Send(HttpParam param)
        {
            try
            {
                if (string.IsNullOrEmpty(BaseUrl))
                {
                    return new Result() { Error = "未设置服务地址" };
                }
                var url = BaseUrl.TrimEnd('/') + "/" + param.Path.TrimStart('/');
                var body = new StringContent(JsonConvert.SerializeObject(param.Params), Encoding.UTF8, "application/json");
                using (var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = body })
                using (var response = Client.Send(request))
                {
                    var json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                    {
                        return new Result() { Json = json, Error = "服务请求失败(" + (int)response.StatusCode + ")" };
                    }
                    var model = JsonConvert.DeserializeObject<ResponseModel>(json);
                    if (model == null)
                    {
                        return new Result() { Json = json, Error = "服务返回数据为空" };
                    }
                    if (model.code != 0)
                    {
                        return new Result() { Json = json, Model = model, Error = string.IsNullOrEmpty(model.msg) ? "服务请求失败(" + model.code + ")" : model.msg };
                    }
                    return new Result() { Json = json, Model = model };
                }
            }
            catch (JsonException)
            {
                return new Result() { Error = "服务返回数据格式错误" };
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is InvalidOperationException || ex is UriFormatException)
            {
                return new Result() { Error = "网络连接失败，请稍后重试" };
            }
        }

        private static void Answer(Result result, Action<string, ResponseModel> success, Action<string> error, bool showTip)
        {
            if (result.Error != null)
            {
                if (showTip)
                {
                    TipManager.Tips(result.Error);
                }
                error?.Invoke(result.Error);
                return;
            }
            success?.Invoke(result.Json, result.Model);
        }
    }
}
