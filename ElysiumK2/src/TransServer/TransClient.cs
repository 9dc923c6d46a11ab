/*
 * Sends every server call as a compact JSON POST to the base URL plus the API name, and turns the
 * HTTP response into a typed result. The typed API methods go through Post, which pairs Call with
 * Read; JobDownloadDirect gives Call its own reader, which saves a file body to disk. The token
 * stored by a successful Login is sent on each later call until Dispose drops it. Network failures
 * are mapped to result codes in one place, Call.
 */
using Elysium.K2.Common;
using Elysium.K2.TransServer.Request;
using Elysium.K2.TransServer.Response;
using Elysium.K2.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Elysium.K2.TransServer
{
    /// <summary>
    /// JSON over HTTP client of the job server. Each call posts the request to &lt;url&gt;&lt;api&gt;
    /// and reads the response object; after Login the session token goes in the
    /// X-Elysium-K2-Authenticity header. A server that can't be reached, a time-out and a lost
    /// connection throw TransApiException with ATS_CONNECT_FAILURE, ATS_TIMEOUT and
    /// ATS_COMMUNICATION_ERROR.
    /// </summary>
    public class TransClient : IDisposable
    {
        private static readonly Logger LOG = Logger.CreateLogger(typeof(TransClient));

        private static readonly string AUTHENTICITY_HEADER = "X-Elysium-K2-Authenticity";

        private static readonly JsonSerializer JSON = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter() } });

        private readonly string url;
        private readonly int timeout;
        private string token;

        public TransClient(string url, int timeout)
        {
            this.url = url.EndsWith("/") ? url : url + "/";
            this.timeout = timeout;
        }

        public bool LoggedIn => token != null;

        public void Login(string user, string password)
        {
            var res = Post<LoginResponse>("login", new LoginRequest { login_name = user, password = password });
            // A refused login throws with the server's own code and leaves the token as it was;
            // only a succeeded login stores a new token.
            if (res.result_code != ResultCode.SUCCEEDED)
            {
                throw new TransApiException("login failed") { resultCode = res.result_code };
            }
            token = res.authenticity_token;
        }

        /// <summary>
        /// Each wrapper posts to the API of the same name and parses the JSON answer into its
        /// response type.
        /// </summary>
        public JobStopResponse JobStop(JobStopRequest request) => Post<JobStopResponse>("job_stop", request);

        public JobStateResponse JobState(JobStateRequest request) => Post<JobStateResponse>("job_state", request);

        public JobDownloadResponse JobDownload(JobDownloadRequest request) => Post<JobDownloadResponse>("job_download", request);

        public JobLotRegistResponse JobLotRegister(job_lot_register_request request) => Post<JobLotRegistResponse>("job_lot_register", request);

        public JobEntryResponse JobEntry(job_entry_request request) => Post<JobEntryResponse>("job_entry", request);

        public MimeTypeInfoResponse MimeTypeInfo(MimeTypeInfoRequest request) => Post<MimeTypeInfoResponse>("mime_type_info", request);

        public FileSetRegisterResponse FileSetRegister(file_set_register_request request) => Post<FileSetRegisterResponse>("file_set_register", request);

        /// <summary>
        /// The server answers with the file itself (one file, or a zip of several) or, on failure,
        /// a JSON response. The file is saved in saveDir under fileName, or under the server's name.
        /// </summary>
        public JobDownloadResponse JobDownloadDirect(JobDownloadRequest request, string saveDir, string fileName)
        {
            return Call("job_download_direct", request, res =>
            {
                if (res.ContentType.StartsWith("application/json"))
                {
                    return Read<JobDownloadResponse>(res);
                }
                // For attachment; filename="job_1.zip" the text after filename= is "job_1.zip",
                // and trimming the quotes leaves job_1.zip.
                string name = res.Headers["Content-Disposition"]?.Split(new[] { "filename=" }, StringSplitOptions.None)[1].Trim('"');
                Directory.CreateDirectory(saveDir);
                // Path.GetFileName drops any folder part of the server's name, so the file is
                // written directly in saveDir.
                string path = Path.Combine(saveDir, string.IsNullOrEmpty(fileName) ? Path.GetFileName(name) : fileName);
                using (var stream = res.GetResponseStream())
                using (var file = File.Create(path))
                {
                    stream.CopyTo(file);
                }
                LOG.Log("downloaded {0}", path);
                // No JSON comes back on this path, so the response is built here; zip_flg is
                // judged from the saved file's extension.
                return new JobDownloadResponse { result_code = ResultCode.SUCCEEDED, zip_flg = FileUtil.LooksLikeZip(Path.GetExtension(path)), zip_file_name = Path.GetFileName(path) };
            });
        }

        private T Post<T>(string api, object request)
        {
            return Call(api, request, Read<T>);
        }

        private static T Read<T>(HttpWebResponse res)
        {
            using (var reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
            {
                string body = reader.ReadToEnd();
                LOG.Log("response: {0}", body);
                // The whole body is read and logged before parsing; a parse error is neither a
                // WebException nor an IOException, so it passes out of Call unmapped.
                return JObject.Parse(body).ToObject<T>();
            }
        }

        private T Call<T>(string api, object request, Func<HttpWebResponse, T> reader)
        {
            // StringEnumConverter writes enums by name, and the object goes through JsonUtil.Clean
            // before compact formatting.
            string body = JsonUtil.Clean(JObject.FromObject(request, JSON)).ToString(Formatting.None);
            // The login request carries the password, so only the marker (login) is logged for it.
            LOG.Log("request {0}: {1}", api, api == "login" ? "(login)" : body);
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url + api);
                req.Method = "POST";
                req.ContentType = "application/json; charset=utf-8";
                // Timeout bounds getting the request stream and the response; ReadWriteTimeout
                // bounds reads and writes on those streams, so a stalled copy in JobDownloadDirect
                // also ends.
                req.Timeout = timeout;
                req.ReadWriteTimeout = timeout;
                if (token != null)
                {
                    req.Headers[AUTHENTICITY_HEADER] = token;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                using (var stream = req.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                // GetResponse throws WebException for an HTTP error status too, which the catch
                // below reports as ATS_COMMUNICATION_ERROR.
                using (var res = (HttpWebResponse)req.GetResponse())
                {
                    return reader(res);
                }
            }
            catch (WebException e)
            {
                // Only connect and name-lookup failures count as unreachable, and only a Timeout
                // status as ATS_TIMEOUT; every other status becomes ATS_COMMUNICATION_ERROR.
                string code = e.Status == WebExceptionStatus.ConnectFailure || e.Status == WebExceptionStatus.NameResolutionFailure
                    ? ResultCode.ATS_CONNECT_FAILURE
                    : e.Status == WebExceptionStatus.Timeout ? ResultCode.ATS_TIMEOUT : ResultCode.ATS_COMMUNICATION_ERROR;
                throw new TransApiException(e.Message, e) { resultCode = code };
            }
            catch (IOException e)
            {
                throw new TransApiException(e.Message, e) { resultCode = ResultCode.ATS_COMMUNICATION_ERROR };
            }
        }

        public void Dispose()
        {
            // Each call builds its own request, so the token is all there is to release; LoggedIn
            // then turns false.
            token = null;
        }
    }
}
