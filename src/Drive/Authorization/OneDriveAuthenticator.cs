/*
 * Builds the OAuth 2.0 requests for OneDrive sign-in and keeps the resulting token in application
 * settings, encrypted with TextHelper. The instance methods build the authorization URL and the
 * form bodies for exchanging a code or a refresh token, and RefreshAccessToken hands the refresh
 * body to the base class's GetAccessToken. The static methods read and write the stored
 * credentials. GetAccessToken refreshes first when the stored token has outlived its lifetime. Any
 * failure while decoding the stored credentials wipes them through Clear.
 */
using Newtonsoft.Json;
using AlvoLio.Authorization;
using AlvoLio.Debug;
using AlvoLio.Helper;
using AlvoLio.Network;
using AlvoLio.Properties;
using System;
using System.Collections.Specialized;
using System.Web;

namespace AlvoLio.Drive.Authorization
{
    public class OneDriveAuthenticator : DriveAuthenticator
    {
        public static readonly string URL_AUTHORIZE = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";
        public static readonly string URL_TOKEN = "https://login.microsoftonline.com/common/oauth2/v2.0/token";
        public static readonly string REDIRECT_URI = "http://localhost:8260/alvolio";
        public static readonly string SCOPE = "offline_access files.readwrite.appfolder";
        public static readonly string CLIENT_ID = "YOUR_CLIENT_ID";
        public static readonly string CLIENT_SECRET = "YOUR_CLIENT_SECRET";

        public string responseType = "code";

        public OneDriveAuthenticator()
        {
            TokenUrl = URL_TOKEN;
        }

        /// <summary>
        /// Produces the authorize URL with client id, scope, code response type and redirect URI in
        /// its query string; the user's browser opens this to grant access.
        /// </summary>
        public override string BuildAuthorizationUrl()
        {
            UriBuilder uri = new UriBuilder(URL_AUTHORIZE);

            NameValueCollection parameters = HttpUtility.ParseQueryString(string.Empty);

            parameters.Add("client_id", CLIENT_ID);
            parameters.Add("scope", SCOPE);
            parameters.Add("response_type", "code");
            parameters.Add("redirect_uri", redirectUri);

            uri.Query = parameters.ToString();

            return uri.ToString();
        }

        /// <summary>
        /// The code exchange must repeat the redirect URI used in the authorization URL, or the
        /// token endpoint rejects the code.
        /// </summary>
        public override string BuildAccessTokenRequest(string code)
        {
            NameValueCollection parameters = HttpUtility.ParseQueryString(string.Empty);

            parameters.Add("client_id", CLIENT_ID);
            parameters.Add("redirect_uri", redirectUri);
            parameters.Add("grant_type", "authorization_code");
            parameters.Add("code", code);

            return parameters.ToString();
        }

        /// <summary>
        /// The refresh body sends the scope again, so the new token keeps the same permissions.
        /// </summary>
        public override string BuildRefreshTokenRequest(string refreshToken)
        {
            NameValueCollection parameters = HttpUtility.ParseQueryString(string.Empty);

            parameters.Add("client_id", CLIENT_ID);
            parameters.Add("scope", SCOPE);
            parameters.Add("grant_type", "refresh_token");
            parameters.Add("refresh_token", refreshToken);

            return parameters.ToString();
        }

        public override void RefreshAccessToken(string refreshToken)
        {
            GetAccessToken(URL_TOKEN, BuildRefreshTokenRequest(refreshToken));
        }

        /// <summary>
        /// Saves only when both an access token and the raw JSON are present. It stamps the
        /// authorization time that GetAccessToken measures expiry from, and overwrites the stored
        /// refresh token only when a new one arrived.
        /// </summary>
        public static void SaveCredentials(Token token, string json)
        {
            if (!string.IsNullOrWhiteSpace(token.AccessToken) && !string.IsNullOrWhiteSpace(json))
            {
                Settings.Default.OneDriveCredentials = TextHelper.Encrypt(json);
                Settings.Default.OneDriveAuthorizationDate = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                if (!string.IsNullOrWhiteSpace(token.RefreshToken))
                {
                    Settings.Default.OneDriveRefreshToken = TextHelper.Encrypt(token.RefreshToken);
                }

                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Returns the stored access token, or an empty string when nothing is stored or decoding
        /// fails.
        /// </summary>
        public static string GetAccessToken()
        {
            string credentials = Settings.Default.OneDriveCredentials;

            if (!string.IsNullOrWhiteSpace(credentials))
            {
                try
                {
                    Token token = JsonConvert.DeserializeObject<Token>(TextHelper.Decrypt(credentials));
                    // Check if access token is expired
                    if (DateTimeOffset.Now.ToUnixTimeMilliseconds() - Settings.Default.OneDriveAuthorizationDate > token.ExpiresIn * 1000)
                    {
                        new OneDriveAuthenticator().RefreshAccessToken(TextHelper.Decrypt(Settings.Default.OneDriveRefreshToken));
                        // The credentials are decoded again from settings, so the token returned
                        // is whatever the refresh left stored.
                        token = JsonConvert.DeserializeObject<Token>(TextHelper.Decrypt(Settings.Default.OneDriveCredentials));
                    }

                    return token.AccessToken;
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                    Clear();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks only that a non-blank access token decodes from settings; it does not check
        /// expiry or contact the server.
        /// </summary>
        public static bool IsValid()
        {
            string credentials = Settings.Default.OneDriveCredentials;

            if (!string.IsNullOrWhiteSpace(credentials))
            {
                try
                {
                    Token token = JsonConvert.DeserializeObject<Token>(TextHelper.Decrypt(credentials));

                    return !string.IsNullOrWhiteSpace(token.AccessToken);
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                    Clear();
                }
            }

            return false;
        }

        /// <summary>
        /// Resets the credentials and the authorization time; the stored refresh token is not
        /// touched.
        /// </summary>
        public static void Clear()
        {
            Settings.Default.OneDriveCredentials = string.Empty;
            Settings.Default.OneDriveAuthorizationDate = 0;
            Settings.Default.Save();
        }
    }
}
