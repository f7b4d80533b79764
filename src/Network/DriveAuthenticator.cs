using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using AlvoLio.Authorization;
using AlvoLio.Debug;

namespace AlvoLio.Network
{
    /// <summary>
    /// OAuth sign-in of a cloud drive: the browser opens the authorization page, the code comes
    /// back to the loopback redirect address and is exchanged at TokenUrl. The token is stored by
    /// the public static SaveCredentials(Token, string) of the concrete authenticator.
    /// </summary>
    public abstract class DriveAuthenticator
    {
        /// <summary>
        /// Loopback address the sign-in service sends the code back to; an authenticator
        /// registered with another address sets it in its constructor.
        /// </summary>
        protected string redirectUri = "http://localhost:8260/alvolio";

        public string TokenUrl { get; protected set; }

        public abstract string BuildAuthorizationUrl();
        public abstract string BuildAccessTokenRequest(string code);
        public abstract string BuildRefreshTokenRequest(string refreshToken);
        public abstract void RefreshAccessToken(string refreshToken);

        /// <summary>
        /// Returns at once; listening, sign-in and the token exchange run on a thread-pool
        /// thread. A failure (the port in use, no code in the redirect, a refused exchange) is
        /// logged and stores nothing; a sign-in never finished keeps the port.
        /// </summary>
        public void Start()
        {
            Task.Run(() =>
            {
                HttpListener listener = new HttpListener();
                try
                {
                    // The whole port, so the redirect is taken whatever its path.
                    listener.Prefixes.Add(new Uri(redirectUri).GetLeftPart(UriPartial.Authority) + "/");
                    listener.Start();
                    Process.Start(BuildAuthorizationUrl());
                    HttpListenerContext context = listener.GetContext();
                    string code = WebHelper.ParseAuthorizationCode(context.Request.Url.Query);
                    byte[] page = Encoding.UTF8.GetBytes("<html><body>OK</body></html>");
                    context.Response.ContentType = "text/html; charset=utf-8";
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                    GetAccessToken(TokenUrl, BuildAccessTokenRequest(code));
                }
                catch (Exception e)
                {
                    Logs.Print(e);
                }
                finally
                {
                    listener.Close();
                }
            });
        }

        /// <summary>
        /// Posts the form-encoded body to the token endpoint and hands the answer to the
        /// authenticator's SaveCredentials, which keeps nothing from an answer without a token.
        /// </summary>
        protected void GetAccessToken(string url, string body)
        {
            using (HttpClient client = new HttpClient())
            {
                StringContent content = new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded");
                HttpResponseMessage response = client.PostAsync(url, content).GetAwaiter().GetResult();
                string json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                Token token = JsonConvert.DeserializeObject<Token>(json);
                MethodInfo save = GetType().GetMethod("SaveCredentials", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(Token), typeof(string) }, null);
                save.Invoke(null, new object[] { token, json });
            }
        }
    }
}
