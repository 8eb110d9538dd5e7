/*
 * SendAsync asks DependencyService for the platform ISecurityHelper, builds the signing text, lets
 * the helper set headers on the request, and only then sends it on through the inner
 * HttpClientHandler.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SollaRo.Forms.Models;
using Xamarin.Forms;

namespace SollaRo.Forms.Data
{
    /// <summary>
    /// Signs every service request: an HMAC, made by the platform's ISecurityHelper, over the app
    /// id, the method, the request address, a timestamp, a nonce and the MD5 of the body.
    /// </summary>
    public class CustomDelegatingHandler : DelegatingHandler
    {
        public CustomDelegatingHandler() : base(new HttpClientHandler())
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var securityHelper = DependencyService.Get<ISecurityHelper>();

            var requestContentBase64String = string.Empty;
            var requestUri = WebUtility.UrlEncode(request.RequestUri.AbsoluteUri.ToLower());
            // Whole seconds since the Unix epoch in UTC, truncated: 86401.9 seconds gives "86401".
            var requestTimeStamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
            var nonce = Guid.NewGuid().ToString("N");

            // Without content the last part of the signing text stays empty.
            if (request.Content != null)
            {
                var content = await request.Content.ReadAsByteArrayAsync();
                requestContentBase64String = Convert.ToBase64String(securityHelper.ComputeMD5Hash(content));
            }

            // The parts are joined without separators, so a verifier must join the same values in
            // this order.
            var signatureRawData = AppSettings.AppID + request.Method.Method + requestUri + requestTimeStamp + nonce + requestContentBase64String;
            // The Base64 APISecretKey is decoded to key bytes; request goes by ref, so whatever
            // the helper leaves there is what gets sent.
            securityHelper.SetSecurityHeader(Convert.FromBase64String(AppSettings.APISecretKey), Encoding.UTF8.GetBytes(signatureRawData),
                ref request, AppSettings.AppID, nonce, requestTimeStamp);

            return await base.SendAsync(request, cancellationToken);
        }
    }
}
