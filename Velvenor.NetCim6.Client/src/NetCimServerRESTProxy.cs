/*
 * Reads one host's job status from the server's REST endpoint over plain HTTP, building the URL
 * from the server name and port stored at construction. The reply text is parsed into a JobStatus,
 * and WebException outcomes are converted into the client's exception types. Each GetJobStatus
 * call creates and disposes its own request, response and reader, so no connection is held between
 * calls.
 */
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Velvenor.NetCim6.Client
{
    /// <summary>
    /// Proxy for RESTful service from NetCimServerREST(warning, must be dispose when you're done)
    /// </summary>
    public class NetCimServerRESTProxy : IWcfNetCimServerREST, IHostRuntimeManagerREST, IDisposable
    {
        private bool disposed;
        private readonly string serverName;
        private readonly int serverPort;
        private readonly object lockObject = new object();

        /// <summary>
        /// Constructor that creates a proxy to RESTful service from NetCimServerREST
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="serverPort"></param>
        public NetCimServerRESTProxy(string serverName, int serverPort = 80)
        {
            if (serverName == null)
            {
                throw new ArgumentException("serverName is null or empty");
            }

            this.serverName = serverName;
            this.serverPort = serverPort;
            this.disposed = false;
        }

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    lock (this.lockObject)
                    { }

                    this.disposed = true;
                }
            }
        }

        #endregion

        public JobStatus? GetJobStatus(string biosGuid)
        {
            try
            {
                var request = WebRequest.Create(string.Format("http://{0}:{1}/NetCimServerREST/GetJobStatus/{2}", serverName, serverPort, biosGuid));
                using (var response = request.GetResponse())
                {
                    var encoding = Encoding.GetEncoding(1252);
                    // The reader uses StreamReader's default UTF-8 decoding, which switches
                    // encoding if a byte order mark is present.
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        JobStatus? jobStatus = null;
                        string strStatus = reader.ReadToEnd();
                        JobStatus ret;
                        // An empty body or text matching no JobStatus name, compared without case,
                        // returns null, while a numeric string such as "2" parses to that
                        // underlying value even if no member defines it.
                        if (!string.IsNullOrEmpty(strStatus) && Enum.TryParse(strStatus, true, out ret))
                        {
                            jobStatus = ret;
                        }
                        return jobStatus;
                    }
                }
            }
            catch (WebException exn)
            {
                // The response is read only in the protocol error branch, where the server sent a
                // reply.
                var response = exn.Response;
                switch (exn.Status)
                {
                    // An unreachable server becomes NetCimCommunicationException with the
                    // WebException kept as inner exception, while the other branches keep only its
                    // message.
                    case WebExceptionStatus.ConnectFailure:
                        throw new NetCimCommunicationException(exn.Message, exn);
                    // A protocol error carries a JSON string body, whose text becomes the
                    // exception message; a null body (Mono) leaves it to the status description.
                    case WebExceptionStatus.ProtocolError:
                        var responseStream = new StreamReader(response.GetResponseStream());
                        string smartUploadResult;
                        // A body that isn't a JSON string, such as an HTML error page, makes
                        // deserialization throw, and that error's message is reported instead; an
                        // empty body deserializes to null and falls back to the status
                        // description.
                        try { smartUploadResult = JsonConvert.DeserializeObject<string>(responseStream.ReadToEnd()); }
                        catch (JsonException e) { throw new NetCimException(e.Message); }
                        throw new NetCimException(smartUploadResult ?? ((HttpWebResponse)response).StatusDescription);
                    default:
                        // Any other status, for example a timeout, becomes a plain NetCimException
                        // carrying only the message.
                        throw new NetCimException(exn.Message);
                }
            }
            catch (Exception exn)
            {
                // Reached only for failures outside the WebException handler, such as a server
                // name that makes the URL invalid, because exceptions thrown by the handler above
                // leave the method without passing through here.
                throw new NetCimException(exn.Message);
            }
        }
    }
}
