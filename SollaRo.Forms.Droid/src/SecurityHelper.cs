/*
 * Registered for ISecurityHelper on Android, this class hashes content with MD5 and signs outgoing
 * HTTP requests with HMAC-SHA256.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using SollaRo.Forms.Droid;
using SollaRo.Forms.Models;
using Xamarin.Forms;

[assembly: Dependency(typeof(SecurityHelper))]
namespace SollaRo.Forms.Droid
{
    public class SecurityHelper : ISecurityHelper
    {

        public byte[] ComputeMD5Hash(byte[] content)
        {
            var hash = MD5.Create().ComputeHash(content);
            return hash;
        }

        public string GetPrivateKey()
        {
            throw new NotImplementedException();
        }

        public string GetPublicKey()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Keys HMAC-SHA256 with the secret bytes and hashes the signature bytes. The 32-byte
        /// result is Base64-encoded to 44 characters and joined with the app id, nonce and
        /// timestamp by colons. That string goes into the Authorization header under the scheme
        /// given.
        /// </summary>
        public void SetSecurityHeader(byte[] secretKeyByteArray, byte[] signature, ref HttpRequestMessage request, string APPId, string nonce, string requestTimeStamp)
        {
            using (var hmac = new HMACSHA256(secretKeyByteArray))
            {
                var signatureBase64String = Convert.ToBase64String(hmac.ComputeHash(signature));
                request.Headers.Authorization =
                    new AuthenticationHeaderValue("tuka",
                        $"{APPId}:{signatureBase64String}:{nonce}:{requestTimeStamp}");
            }
        }
    }
}
