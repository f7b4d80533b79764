using AlvoLio.Entity;
using System;
using System.Text;
using System.Web;
using WebDav;

namespace AlvoLio.Drive
{
    public class SardineHelper
    {
        #region Method Region
        public static string GetUrl(DriveEntity entity)
        {
            Uri uri = new Uri(entity.Url);

            return uri.AbsoluteUri;
        }
        /// <summary>
        /// Joins the scheme, host and port of the configured URL with the resource's path.
        /// </summary>
        public static string GetUrl(DriveEntity entity, WebDavResource resource)
        {
            Uri uri = new Uri(entity.Url);

            return uri.Scheme + "://" + uri.Authority + resource.Uri;
        }
        /// <summary>
        /// Escapes spaces and other characters a URL may not hold, as UTF-8, and keeps the escapes
        /// already there, so an href from PROPFIND comes back as it is.
        /// </summary>
        public static string Encode(string url)
        {
            return new Uri(url).AbsoluteUri;
        }
        /// <summary>
        /// Cuts off the last path segment, e.g. "a/b/c" gives "a/b". With no slash, or only a
        /// leading one, the input comes back as it is.
        /// </summary>
        public static string GetParent(string url)
        {
            int lastIndexOf = url.LastIndexOf('/');
            if(lastIndexOf <= 0)
            {
                return url;
            }
            else 
            { 
                return url.Substring(0, lastIndexOf);
            }
        }
        #endregion Method Region
    }
}
