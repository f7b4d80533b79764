// Stand-in for the WebDav.Client package, which is not served here: the members that
// Drive/Accessor/SardineAccessor and Drive/SardineHelper call, doing real WebDAV over HTTP
// (PROPFIND, MKCOL, PUT, GET, DELETE, MOVE) with Basic credentials. As in the package, an HTTP
// error comes back in the response (IsSuccessful, StatusCode) and is not thrown.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace WebDav
{
    public class WebDavClientParams
    {
        public Uri BaseAddress { get; set; }

        public ICredentials Credentials { get; set; }
    }

    public class WebDavClient
    {
        private readonly HttpClient client = new HttpClient();

        public WebDavClient(WebDavClientParams clientParams)
        {
            client.BaseAddress = clientParams.BaseAddress;
            // The credentials go out as a Basic header on every request, before any challenge; the
            // package hands them to its HTTP handler, which answers the server's challenge with
            // the scheme it asks for.
            NetworkCredential credential = clientParams.Credentials?.GetCredential(clientParams.BaseAddress, "Basic");
            if (credential != null)
            {
                string pair = credential.UserName + ":" + credential.Password;
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(pair)));
            }
        }

        public async Task<PropfindResponse> Propfind(string requestUri)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PROPFIND"), requestUri)
            {
                Content = new StringContent("<?xml version=\"1.0\" encoding=\"utf-8\"?><D:propfind xmlns:D=\"DAV:\"><D:allprop/></D:propfind>", Encoding.UTF8, "application/xml")
            };
            request.Headers.Add("Depth", "1");
            using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
            {
                string xml = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return new PropfindResponse((int)response.StatusCode, response.ReasonPhrase, response.IsSuccessStatusCode ? WebDavResource.Parse(xml) : new WebDavResource[0]);
            }
        }

        public Task<WebDavResponse> Mkcol(string requestUri)
        {
            return Send(new HttpRequestMessage(new HttpMethod("MKCOL"), requestUri));
        }

        public Task<WebDavResponse> Delete(string requestUri)
        {
            return Send(new HttpRequestMessage(HttpMethod.Delete, requestUri));
        }

        public Task<WebDavResponse> Move(string sourceUri, string destUri)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("MOVE"), sourceUri);
            request.Headers.Add("Destination", new Uri(client.BaseAddress, destUri).AbsoluteUri);
            request.Headers.Add("Overwrite", "T");
            return Send(request);
        }

        public Task<WebDavResponse> PutFile(string requestUri, Stream stream)
        {
            return PutFile(requestUri, stream, "application/octet-stream");
        }

        public Task<WebDavResponse> PutFile(string requestUri, Stream stream, string contentType)
        {
            StreamContent content = new StreamContent(stream);
            content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            return Send(new HttpRequestMessage(HttpMethod.Put, requestUri) { Content = content });
        }

        public async Task<WebDavStreamResponse> GetRawFile(string requestUri)
        {
            HttpResponseMessage response = await client.GetAsync(requestUri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            return new WebDavStreamResponse(response, stream);
        }

        private async Task<WebDavResponse> Send(HttpRequestMessage request)
        {
            using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false))
            {
                return new WebDavResponse((int)response.StatusCode, response.ReasonPhrase);
            }
        }
    }
}
