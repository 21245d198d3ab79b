using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace DalviTra
{
    /// <summary>
    /// 对象存储：把文件 PUT 到 Endpoint + prefix + 唯一文件名，该地址即可 GET 到文件
    /// </summary>
    public class BosHelper
    {
        /// <summary>
        /// 对象存储地址，例如 "http://127.0.0.1:5123/"，由主程序设置
        /// </summary>
        public static string Endpoint { get; set; }

        /// <summary>
        /// 上传文件；在UI线程回调 cb(true, 文件地址) 或 cb(false, 失败原因)
        /// </summary>
        /// <param name="path">本地文件</param>
        /// <param name="cb">结果回调</param>
        /// <param name="unused">保留，未使用</param>
        /// <param name="prefix">存储目录，例如 "ktb/usercourse/"</param>
        public static void Put(string path, Action<bool, string> cb, string unused, string prefix)
        {
            Task.Run(() =>
            {
                bool ok;
                string text;
                try
                {
                    if (string.IsNullOrEmpty(Endpoint))
                    {
                        throw new InvalidOperationException("未设置存储地址");
                    }
                    var bytes = File.ReadAllBytes(path);
                    var key = (prefix ?? "").Trim('/');
                    var name = Guid.NewGuid().ToString("N") + Path.GetExtension(path);
                    var url = Endpoint.TrimEnd('/') + "/" + (key.Length > 0 ? key + "/" : "") + name;
                    var content = new ByteArrayContent(bytes);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    using (var request = new HttpRequestMessage(HttpMethod.Put, url) { Content = content })
                    using (var response = HttpHelper.Client.Send(request))
                    {
                        ok = response.IsSuccessStatusCode;
                        text = ok ? url : "上传失败(" + (int)response.StatusCode + ")";
                    }
                }
                catch (Exception ex)
                {
                    ok = false;
                    text = "上传失败：" + ex.Message;
                }
                DispatcherHelper.BeginInvoke(() => cb?.Invoke(ok, text));
            });
        }
    }
}
