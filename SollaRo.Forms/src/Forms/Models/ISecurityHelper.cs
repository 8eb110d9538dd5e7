/*
 * Used by CustomDelegatingHandler to hash a body with MD5 and set signature headers.
 */
using System.Net.Http;

namespace SollaRo.Forms.Models
{
    public interface ISecurityHelper
    {
        byte[] ComputeMD5Hash(byte[] content);
        void SetSecurityHeader(byte[] secretKeyByteArray, byte[] signature, ref HttpRequestMessage request, string APPId, string nonce, string requestTimeStamp);
    }
}
