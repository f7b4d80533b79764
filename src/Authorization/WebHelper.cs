/*
 * Builds query strings for an authorization request, reads the authorization code back out of a
 * redirect query, and trades that code for a Token by posting a form and deserializing the JSON
 * reply. AddQuery and ParseAuthorizationCode are the two ends of the redirect round trip, and
 * GetAccessToken runs once the code is known. No state is kept between calls, and each token
 * request creates its own HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace AlvoLio.Authorization
{
    /// <summary>
    /// Shape of the token endpoint's JSON reply, with JsonProperty mapping the snake_case field
    /// names; any field missing from the reply stays null, or 0 for ExpiresIn.
    /// </summary>
    public class Token
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }

    public class WebHelper
    {

        /// <summary>
        /// Each key is paired with each of its values, so a key holding two values appears twice;
        /// both sides are percent-escaped. Example: a with values 1 and "x y" gives
        /// "?a=1&amp;a=x%20y". The result always starts with "?", so an empty collection yields
        /// just "?".
        /// </summary>
        public static string AddQuery(NameValueCollection collection)
        {
            List<string> list = new List<string>();
            string[] keys = collection.AllKeys;
            foreach (string key in keys)
            {
                string[] values = collection.GetValues(key);
                foreach (string val in values)
                {
                    list.Add(string.Format("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(val)));
                }
            }
            return "?" + string.Join("&", list);
        }

        /// <summary>
        /// Substring(1) drops the leading "?", and each parameter is split at its first "=" only,
        /// so a value may itself contain "=". Example: "?code=abc&amp;state=1" returns "abc". A
        /// parameter without "=", a repeated name (Dictionary.Add) or a query with no code all
        /// throw.
        /// </summary>
        public static string ParseAuthorizationCode(string query)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            string[] parameters = query.Substring(1).Split('&');
            foreach (string parameter in parameters)
            {
                string[] pair = parameter.Split(new char[] { '=' }, 2);
                values.Add(HttpUtility.UrlDecode(pair[0]), HttpUtility.UrlDecode(pair[1]));
            }
            return values["code"];
        }

        /// <summary>
        /// Posts the authorization_code grant as a form body. The response status is not checked
        /// before reading, so whatever body comes back is deserialized, and fields absent from it
        /// leave the Token properties at their defaults.
        /// </summary>
        public static async Task<Token> GetAccessToken(string url, string clientId, string clientSecret, string code)
        {
            Dictionary<string, string> data = new Dictionary<string, string>
            {
	            // 发送 AuthorizationCode
	            {"grant_type", "authorization_code"},
                {"client_id", clientId},
                {"client_secret", clientSecret},
                {"code", code}
            };
            HttpClient client = new HttpClient();
            HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(data));

            // responseBody 中有 2 个值很重要
            // 1. accessToken. 用于发起后续的请求
            // 2. refreshToken. 刷新 AccessToken 时使用. AccessToken 具有时效性
            string responseBody = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<Token>(responseBody);
        }

        /// <summary>
        /// Same exchange as the other overload, but redirect_uri is also posted in the form, for
        /// servers that match it against the value sent in the authorization request.
        /// </summary>
        public static async Task<Token> GetAccessToken(string url, string clientId, string clientSecret, string redirectUri, string code)
        {
            Dictionary<string, string> data = new Dictionary<string, string>
            {
	            // 发送 AuthorizationCode
	            {"grant_type", "authorization_code"},
                {"redirect_uri", redirectUri},
                {"client_id", clientId},
                {"client_secret", clientSecret},
                {"code", code}
            };
            NameValueCollection request = HttpUtility.ParseQueryString(String.Empty);
            request.Add("client_id", "YOUR_CLIENT_ID");
            // 多个权限之间需要使用空格隔开
            request.Add("scope", "offline_access files.readwrite.appfolder");
            request.Add("response_type", "code");
            request.Add("redirect_uri", "http://localhost:8260/alvolio");

            HttpClient client = new HttpClient();
            HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(data));

            // responseBody 中有 2 个值很重要
            // 1. accessToken. 用于发起后续的请求
            // 2. refreshToken. 刷新 AccessToken 时使用. AccessToken 具有时效性
            string responseBody = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<Token>(responseBody);
        }
    }
}
