/*
 * Sends a form-encoded POST and returns the response body as text. The constructor creates the
 * request, each Add call appends one key=value pair, and ExecutePostRequest joins the pairs with
 * "&" and writes them as the body. All Add calls must therefore come before ExecutePostRequest.
 * ToQueryString is a separate static helper that does not touch any instance state.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web;

namespace Ixvatro.Utility.Http
{
    public class HttpPostRequest
    {
        private WebRequest _theRequest;
        private HttpWebResponse _theResponse;
        private ArrayList _theQueryData;

        public HttpPostRequest(string url)
            : this(new System.Uri(url))
        {
        }

        public HttpPostRequest(System.Uri url)
        {
            ConstructHttpPostRequest(url);
        }

        public void ConstructHttpPostRequest(System.Uri url)
        {
            _theRequest = WebRequest.Create(url);
            _theRequest.Method = "POST";
            _theQueryData = new ArrayList();
        }

        public void Add(string key, string value)
        {
            // Only the value is URL-encoded; the key is used as given. For example, Add("q", "a
            // b") stores "q=a+b".
            _theQueryData.Add(string.Format(CultureInfo.InvariantCulture, "{0}={1}", key, HttpUtility.UrlEncode(value)));
        }

        //Returns the string that returns from post request
        public string ExecutePostRequest()
        {
            _theRequest.ContentType = "application/x-www-form-urlencoded";

            //Parsing the query data
            var queryArray = (string[])_theQueryData.ToArray(typeof(string));
            // With no Add calls the query is empty and the body is sent with no content.
            var query = string.Join("&", queryArray);

            _theRequest.ContentLength = query.Length;
            //writing the  request stream
            var writeStream = new StreamWriter(_theRequest.GetRequestStream());
            writeStream.Write(query);
            writeStream.Close();

            // HTTP error statuses come back as a WebException thrown here, not as a returned body.
            _theResponse = (HttpWebResponse)_theRequest.GetResponse();

            //return stream
            var streamReader = new StreamReader(_theResponse.GetResponseStream());
            return streamReader.ReadToEnd();
        }

        public static string ToQueryString(System.Collections.Specialized.NameValueCollection nameValueCollection)
        {
            // Unlike Add, both keys and values are encoded. For example, a=1 and b="x y" gives
            // "?a=1&b=x+y", and an empty collection gives just "?".
            var query = "?" + string.Join("&", System.Array.ConvertAll(nameValueCollection.AllKeys, key =>
                $"{HttpUtility.UrlEncode(key)}={HttpUtility.UrlEncode(nameValueCollection[key])}"));

            return query;
        }
    }
}
