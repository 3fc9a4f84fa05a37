/*
 * Fetches a URL over HTTP and turns the JSON body into an object of the requested type with
 * DataContractJsonSerializer, either blocking in Get or through a callback in GetAsync. Both
 * methods first give the request's proxy the current user's default network credentials. GetAsync
 * packs the request, the caller's callback and the context into an AsyncRequestWrapper that
 * travels as the async state. ProcessGetAsyncResponse unpacks that wrapper when the response
 * completes and hands the caller an AsyncResultWrapper holding either the value or the exception.
 */
using System.Net;
using System.Threading;
using System.IO;

namespace Ixvatro.Utility.Web
{
    public static class JsonRestProxy
    {
        #region REST Method Calls

        /// <summary>
        /// Returns null when the URL does not yield an HttpWebRequest, when no response or stream
        /// is available, or when the deserialized object is not a T. HTTP error statuses and
        /// network failures surface as exceptions from GetResponse, not as null.
        /// </summary>
        public static T Get<T>(string url) where T : class
        {
            var httpWebRequest = WebRequest.Create(url) as HttpWebRequest;

            if (httpWebRequest != null)
            {
                if (httpWebRequest.Proxy != null)
                {
                    httpWebRequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }

                using (var httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    if (httpWebResponse != null)
                    {
                        var stream = httpWebResponse.GetResponseStream();

                        if (stream != null)
                        {
                            var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));
                            return serializer.ReadObject(stream) as T;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Always returns null; the result arrives only through callback, and the callback's own
        /// return value is discarded. If the URL does not yield an HttpWebRequest, nothing is sent
        /// and the callback is never called.
        /// </summary>
        public static T GetAsync<T>(string url, System.Func<AsyncResultWrapper<T>, object> callback, object context) where T : class
        {
            var httpWebRequest = WebRequest.Create(url) as HttpWebRequest;

            if (httpWebRequest != null)
            {
                if (httpWebRequest.Proxy != null)
                {
                    httpWebRequest.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }

                httpWebRequest.BeginGetResponse(new System.AsyncCallback(ProcessGetAsyncResponse<T>), 
                    new AsyncRequestWrapper<T>
                    {
                        Request = httpWebRequest,
                        ClientCallback = callback,
                        Context = context
                    });
            }

            return null;
        }

        private static void ProcessGetAsyncResponse<T>(System.IAsyncResult ar) where T : class
        {
            if (ar != null)
            {
                // The IAsyncResult flags are copied as they stand when the response arrives.
                // AsyncState here is the internal request wrapper, so the caller's context is
                // copied into Context separately below.
                var result = new AsyncResultWrapper<T>(ar.AsyncState, ar.AsyncWaitHandle, ar.CompletedSynchronously, ar.IsCompleted);
                var requestWrapper = ar.AsyncState as AsyncRequestWrapper<T>;

                if (requestWrapper != null)
                {
                    result.Context = requestWrapper.Context;

                    try
                    {
                        var clientRequest = requestWrapper.Request;

                        if (clientRequest != null)
                        {
                            using (var clientResponse = clientRequest.EndGetResponse(ar))
                            using (var stream = clientResponse.GetResponseStream())
                            {
                                var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));
                                result.Value = serializer.ReadObject(stream) as T;
                            }
                            requestWrapper.ClientCallback.Invoke(result);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failure in ending the request or reading the JSON is passed to the
                        // callback in result.Exception instead of propagating.
                        result.Exception = ex;
                        requestWrapper.ClientCallback.Invoke(result);
                    }
                }
            }
        }

        #endregion

        #region Async Wrappers

        private class AsyncRequestWrapper<T> where T : class
        {
            public HttpWebRequest Request { get; set; }
            public System.Func<AsyncResultWrapper<T>, object> ClientCallback { get; set; }
            public object Context { get; set; }
        }

        /// <summary>
        /// The result the caller receives from GetAsync. Only this assembly can construct it, and
        /// Exception, Value and Context are filled in after construction.
        /// </summary>
        public class AsyncResultWrapper<T> : System.IAsyncResult where T : class
        {
            internal AsyncResultWrapper(object asyncState, WaitHandle asyncWaitHandle, bool completedSynchronously, bool isCompleted)
            {
                this.AsyncState = asyncState;
                this.AsyncWaitHandle = asyncWaitHandle;
                this.CompletedSynchronously = completedSynchronously;
                this.IsCompleted = isCompleted;
            }

            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get; private set; }
            public bool CompletedSynchronously { get; private set; }
            public bool IsCompleted { get; private set; }

            public System.Exception Exception { get; set; }
            public T Value { get; set; }
            public object Context { get; set; }
        }

        #endregion
    }
}
