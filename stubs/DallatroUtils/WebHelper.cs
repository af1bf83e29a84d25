// Stand-in for the maker's utility library, written from its callers in src/.
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;

namespace DallatroUtils
{
    /// <summary>
    /// Posts JSON written by DataContractJsonSerializer, which sends only the DataMember members of a
    /// DataContract type.
    /// </summary>
    public class WebHelper
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Posts the body (null as JSON null), with the header when headerName is not empty, and reads
        /// the reply back as TResponse. A reply whose status is not a success throws.
        /// </summary>
        public TResponse DoJsonPostRequest<TRequest, TResponse>(string url, TRequest body, string headerName, string headerValue)
        {
            MemoryStream json = new MemoryStream();
            new DataContractJsonSerializer(typeof(TRequest)).WriteObject(json, body);

            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                request.Content = new ByteArrayContent(json.ToArray());
                request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json") { CharSet = Encoding.UTF8.WebName };
                if (!String.IsNullOrEmpty(headerName))
                {
                    request.Headers.Add(headerName, headerValue);
                }

                using (HttpResponseMessage response = Client.Send(request))
                {
                    response.EnsureSuccessStatusCode();
                    return (TResponse)new DataContractJsonSerializer(typeof(TResponse)).ReadObject(response.Content.ReadAsStream());
                }
            }
        }
    }
}
