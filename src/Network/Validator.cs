/*
 * Sends a licence code to the server named in the LicenceServerUrl setting to activate or
 * deactivate this device. Both methods check the code's length, post product_id, device_id and
 * code as a UTF-8 form body with a Client-Type header, and return the response body only when the
 * status is 200 OK. Network and HTTP errors are logged and give an empty string, so callers see
 * failure only as an empty result.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using AlvoLio.Debug;
using AlvoLio.Helper;

namespace AlvoLio.Network
{
    public class Validator
    {
        /// <summary>
        /// The property reads the setting on every access, so both action URLs follow any change
        /// made to the setting at runtime.
        /// </summary>
        private static string url => Properties.Settings.Default.LicenceServerUrl;
        private static string activateUrl => url + "/activation?action=activate";
        private static string deactivateUrl => url + "/activation?action=deactivate";
        
        public static string Activate(string code)
        {
            // Blank codes and codes outside 8 to 128 characters inclusive both throw
            // ArgumentNullException before any request is made; a 7-character code throws, an
            // 8-character one is sent.
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new ArgumentNullException("code");
            }

            if (code.Length < 8 || code.Length > 128)
            {
                throw new ArgumentNullException("code");
            }

            var response = new StringBuilder();
            
            // Parsing an empty query yields a collection whose ToString form-encodes its pairs,
            // giving product_id=12&device_id=...&code=... with special characters escaped.
            NameValueCollection value = HttpUtility.ParseQueryString(string.Empty);
            value.Add("product_id", "12");
            value.Add("device_id", DeviceHelper.GetId());
            value.Add("code", code);
            
            try
            {
                var body = Encoding.UTF8.GetBytes(value.ToString());
                HttpWebRequest req = WebRequest.CreateHttp(activateUrl);
                req.AllowAutoRedirect = true;
                req.AllowWriteStreamBuffering = true;
                req.Method = "POST";
                req.Headers.Add("Client-Type", "Windows");
                req.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
                // ContentLength is the UTF-8 byte count, not the character count, so codes with
                // non-ASCII characters still declare the length actually written.
                req.ContentLength = body.Length;
                
                using (Stream stream = req.GetRequestStream())
                {
                    try
                    {
                        stream.Write(body, 0, body.Length);
                    }
                    catch (Exception e)
                    {
                        Logs.Print(e);
                    }
                }
                
                // GetResponse throws for error statuses such as 404 or 500; the outer catch logs
                // that and the method returns an empty string.
                var res = req.GetResponse() as HttpWebResponse;
                
                if (res != null)
                {
                    // A success status other than 200, such as 204, skips reading and also returns
                    // an empty string.
                    if (HttpStatusCode.OK == res.StatusCode)
                    {
                        try
                        {
                            using (var reader = new StreamReader(res.GetResponseStream()))
                            {
                                response.Append(reader.ReadToEnd());
                            }
                        }
                        catch (Exception e)
                        {
                            Logs.Print(e);
                        }
                    }
                    
                    // The response is disposed only after its body has been read into the builder.
                    res.Dispose();
                }
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
            
            return response.ToString();
        }


        /// <summary>
        /// Mirrors Activate in every step, differing only in posting to the deactivate URL, so the
        /// same length rule and empty-string failure result apply.
        /// </summary>
        public static string Deactivate(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                throw new ArgumentNullException("code");
            }

            if (code.Length < 8 || code.Length > 128)
            {
                throw new ArgumentNullException("code");
            }

            var response = new StringBuilder();
            
            NameValueCollection value = HttpUtility.ParseQueryString(string.Empty);
            value.Add("product_id", "12");
            value.Add("device_id", DeviceHelper.GetId());
            value.Add("code", code);
            
            try
            {
                var body = Encoding.UTF8.GetBytes(value.ToString());
                HttpWebRequest req = WebRequest.CreateHttp(deactivateUrl);
                req.AllowAutoRedirect = true;
                req.AllowWriteStreamBuffering = true;
                req.Method = "POST";
                req.Headers.Add("Client-Type", "Windows");
                req.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
                req.ContentLength = body.Length;
                
                using (Stream stream = req.GetRequestStream())
                {
                    try
                    {
                        stream.Write(body, 0, body.Length);
                    }
                    catch (Exception e)
                    {
                        Logs.Print(e);
                    }
                }
                
                var res = req.GetResponse() as HttpWebResponse;
                
                if (res != null)
                {
                    if (HttpStatusCode.OK == res.StatusCode)
                    {
                        try
                        {
                            using (var reader = new StreamReader(res.GetResponseStream()))
                            {
                                response.Append(reader.ReadToEnd());
                            }
                        }
                        catch (Exception e)
                        {
                            Logs.Print(e);
                        }
                    }
                    
                    res.Dispose();
                }
            }
            catch (Exception e)
            {
                Logs.Print(e);
            }
            
            return response.ToString();
        }
    }
}
