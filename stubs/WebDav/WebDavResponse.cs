// Stand-in for the WebDav.Client package (see WebDavClient.cs): the responses and the resources
// that PROPFIND lists, read from the server's multistatus answer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;

namespace WebDav
{
    public class WebDavResponse
    {
        public WebDavResponse(int statusCode, string description)
        {
            StatusCode = statusCode;
            Description = description;
        }

        public int StatusCode { get; }

        public string Description { get; }

        public bool IsSuccessful => StatusCode >= 200 && StatusCode <= 299;
    }

    public class PropfindResponse : WebDavResponse
    {
        public PropfindResponse(int statusCode, string description, IReadOnlyCollection<WebDavResource> resources)
            : base(statusCode, description)
        {
            Resources = resources;
        }

        public IReadOnlyCollection<WebDavResource> Resources { get; }
    }

    public class WebDavStreamResponse : WebDavResponse, IDisposable
    {
        private readonly HttpResponseMessage response;

        internal WebDavStreamResponse(HttpResponseMessage response, Stream stream)
            : base((int)response.StatusCode, response.ReasonPhrase)
        {
            this.response = response;
            Stream = stream;
        }

        public Stream Stream { get; }

        public void Dispose()
        {
            Stream.Dispose();
            response.Dispose();
        }
    }

    public class WebDavResource
    {
        private static readonly XNamespace Dav = "DAV:";

        public string Uri { get; private set; }

        public string DisplayName { get; private set; }

        public string ContentType { get; private set; }

        public string ETag { get; private set; }

        public bool IsCollection { get; private set; }

        public long? ContentLength { get; private set; }

        public DateTime? LastModifiedDate { get; private set; }

        /// <summary>
        /// One resource per response element, read from its successful propstat; Uri is the href as
        /// the server sends it.
        /// </summary>
        internal static IReadOnlyCollection<WebDavResource> Parse(string xml)
        {
            List<WebDavResource> list = new List<WebDavResource>();
            foreach (XElement response in XDocument.Parse(xml).Descendants(Dav + "response"))
            {
                XElement prop = response.Elements(Dav + "propstat")
                    .Where(p => ((string)p.Element(Dav + "status") ?? string.Empty).Contains(" 200 "))
                    .Select(p => p.Element(Dav + "prop")).FirstOrDefault() ?? new XElement(Dav + "prop");
                string length = (string)prop.Element(Dav + "getcontentlength");
                string modified = (string)prop.Element(Dav + "getlastmodified");
                list.Add(new WebDavResource
                {
                    Uri = (string)response.Element(Dav + "href"),
                    DisplayName = (string)prop.Element(Dav + "displayname"),
                    ContentType = (string)prop.Element(Dav + "getcontenttype"),
                    ETag = (string)prop.Element(Dav + "getetag"),
                    IsCollection = prop.Element(Dav + "resourcetype")?.Element(Dav + "collection") != null,
                    ContentLength = string.IsNullOrEmpty(length) ? (long?)null : long.Parse(length, CultureInfo.InvariantCulture),
                    LastModifiedDate = string.IsNullOrEmpty(modified) ? (DateTime?)null : DateTime.Parse(modified, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal)
                });
            }
            return list;
        }
    }
}
