/*
 * Builds the authorization URL and the form bodies for the code and refresh exchanges of an OAuth
 * sign-in. SaveCredentials stores the token JSON encrypted, with the time it was saved and any
 * refresh token. The static GetAccessToken decrypts that JSON and measures the token's age against
 * ExpiresIn. When the token has expired, it refreshes it and rereads the settings. Any failure
 * there clears the stored credentials and yields an empty string.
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
    /// <summary>
    /// Signs a user in to Dropbox over OAuth and keeps the token JSON and the refresh token
    /// encrypted in the application settings.
    /// </summary>
    public class DropboxAuthenticator : DriveAuthenticator
    {
        public static readonly string URL_AUTHORIZE = "https://www.dropbox.com/oauth2/authorize";
        public static readonly string URL_TOKEN = "https://api.dropboxapi.com/oauth2/token";
        public static readonly string REDIRECT_URI = "http://localhost:8260/alvolio";
        /// <summary>
        /// The client ID goes into the authorization URL and both token bodies; the secret goes
        /// only into the token bodies.
        /// </summary>
        public static readonly string CLIENT_ID = "YOUR_CLIENT_ID";
        public static readonly string CLIENT_SECRET = "YOUR_CLIENT_SECRET";

        public DropboxAuthenticator()
        {
            TokenUrl = URL_TOKEN;
            // OAuth requires the redirect URI in the code exchange to be identical to the one in
            // the authorization URL, so both builders read this one field.
            redirectUri = REDIRECT_URI;
        }

        /// <summary>
        /// Builds the URL the user opens in a browser; offline access makes the token response
        /// carry a refresh token.
        /// </summary>
        public override string BuildAuthorizationUrl()
        {
            UriBuilder uri = new UriBuilder(URL_AUTHORIZE);

            // ParseQueryString on an empty string gives a collection whose ToString URL-encodes
            // its pairs as name=value&name=value, which is why it is used as a query and form
            // builder.
            NameValueCollection parameters = HttpUtility.ParseQueryString(string.Empty);

            parameters.Add("client_id", CLIENT_ID);
            parameters.Add("response_type", "code");
            parameters.Add("redirect_uri", redirectUri);
            // Without offline access, no refresh token comes back, and GetAccessToken could not
            // renew an expired token.
            parameters.Add("token_access_type", "offline");

            uri.Query = parameters.ToString();

            return uri.ToString();
        }

        /// <summary>
        /// Returns a form-encoded body for exchanging an authorization code at the token endpoint.
        /// </summary>
        public override string BuildAccessTokenRequest(string code)
        {
            NameValueCollection parameters = HttpUtility.ParseQueryString(string.Empty);

            parameters.Add("client_id", CLIENT_ID);
            parameters.Add("client_secret", CLIENT_SECRET);
            parameters.Add("redirect_uri", redirectUri);
            // The code comes from the redirect after the user signs in; OAuth allows it to be
            // exchanged only once.
            parameters.Add("grant_type", "authorization_code");
            parameters.Add("code", code);

            return parameters.ToString();
        }

        public override string BuildRefreshTokenRequest(string refreshToken)
        {
            NameValueCollection parameters = HttpUtility.ParseQueryString(string.Empty);

            parameters.Add("client_id", CLIENT_ID);
            parameters.Add("client_secret", CLIENT_SECRET);
            // A refresh body carries no redirect URI, unlike the code exchange.
            parameters.Add("grant_type", "refresh_token");
            parameters.Add("refresh_token", refreshToken);

            return parameters.ToString();
        }

        public override void RefreshAccessToken(string refreshToken)
        {
            GetAccessToken(URL_TOKEN, BuildRefreshTokenRequest(refreshToken));
        }

        /// <summary>
        /// Stores nothing unless both the access token and the raw JSON are non-blank; a response
        /// without a refresh token keeps the earlier one.
        /// </summary>
        public static void SaveCredentials(Token token, string json)
        {
            if (!string.IsNullOrWhiteSpace(token.AccessToken) && !string.IsNullOrWhiteSpace(json))
            {
                Settings.Default.DropboxCredentials = TextHelper.Encrypt(json);
                // This save time is the start from which GetAccessToken measures the token's age.
                Settings.Default.DropboxAuthorizationDate = DateTimeOffset.Now.ToUnixTimeMilliseconds();

                // A refresh response may lack a refresh token, and the stored one then stays in
                // use for later refreshes.
                if (!string.IsNullOrWhiteSpace(token.RefreshToken))
                {
                    Settings.Default.DropboxRefreshToken = TextHelper.Encrypt(token.RefreshToken);
                }

                Settings.Default.Save();
            }
        }

        public static string GetAccessToken()
        {
            string credentials = Settings.Default.DropboxCredentials;

            if (!string.IsNullOrWhiteSpace(credentials))
            {
                try
                {
                    Token token = JsonConvert.DeserializeObject<Token>(TextHelper.Decrypt(credentials));
                    // ExpiresIn is multiplied by 1000 to compare with the millisecond timestamps.
                    // With ExpiresIn 14400, a token saved at time T is refreshed on the first call
                    // after T + 14,400,000 ms.
                    if (DateTimeOffset.Now.ToUnixTimeMilliseconds() - Settings.Default.DropboxAuthorizationDate > token.ExpiresIn * 1000)
                    {
                        // An empty or unreadable refresh token makes this throw, which lands in
                        // the catch below.
                        new DropboxAuthenticator().RefreshAccessToken(TextHelper.Decrypt(Settings.Default.DropboxRefreshToken));
                        // The refresh stores the new credentials in the settings.
                        token = JsonConvert.DeserializeObject<Token>(TextHelper.Decrypt(Settings.Default.DropboxCredentials));
                    }

                    return token.AccessToken;
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                    // Clear removes the token JSON and its date but leaves the refresh token.
                    Clear();
                }
            }

            return string.Empty;
        }

        public static bool IsValid()
        {
            string credentials = Settings.Default.DropboxCredentials;

            if (!string.IsNullOrWhiteSpace(credentials))
            {
                try
                {
                    Token token = JsonConvert.DeserializeObject<Token>(TextHelper.Decrypt(credentials));

                    // The token's age is not checked here, so an expired token still counts as
                    // valid until GetAccessToken refreshes it.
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

        public static void Clear()
        {
            // The stored refresh token is not cleared, so it can still be used after this call.
            Settings.Default.DropboxCredentials = string.Empty;
            Settings.Default.DropboxAuthorizationDate = 0;
            Settings.Default.Save();
        }
    }
}
