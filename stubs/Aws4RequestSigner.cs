// Stand-in for the Aws4RequestSigner package (not served here): signs an HTTP request with AWS
// Signature Version 4 (body hash, x-amz-date, Authorization header). Called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Aws4RequestSigner
{
    public class AWS4RequestSigner
    {
        const string Algorithm = "AWS4-HMAC-SHA256";
        readonly string _accessKey;
        readonly string _secretKey;

        public AWS4RequestSigner(string accessKey, string secretKey)
        {
            _accessKey = accessKey;
            _secretKey = secretKey;
        }

        public async Task<HttpRequestMessage> Sign(HttpRequestMessage request, string service, string region, TimeSpan? timeOffset = null)
        {
            DateTime now = DateTime.UtcNow + (timeOffset ?? TimeSpan.Zero);
            string amzDate = now.ToString("yyyyMMdd'T'HHmmss'Z'");
            string dateStamp = now.ToString("yyyyMMdd");
            byte[] body = request.Content == null ? Array.Empty<byte>() : await request.Content.ReadAsByteArrayAsync();
            string payloadHash = Hex(SHA256.HashData(body));

            request.Headers.Host = request.RequestUri.Authority;
            request.Headers.Add("x-amz-date", amzDate);
            request.Headers.Add("x-amz-content-sha256", payloadHash);

            var headers = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["host"] = request.RequestUri.Authority,
                ["x-amz-content-sha256"] = payloadHash,
                ["x-amz-date"] = amzDate,
            };
            if (request.Content?.Headers.ContentType != null)
            {
                headers["content-type"] = request.Content.Headers.ContentType.ToString();
            }
            string signedHeaders = string.Join(";", headers.Keys);
            string canonicalRequest = string.Join("\n",
                request.Method.Method,
                CanonicalPath(request.RequestUri),
                CanonicalQuery(request.RequestUri),
                string.Concat(headers.Select(h => $"{h.Key}:{h.Value.Trim()}\n")),
                signedHeaders,
                payloadHash);

            string scope = $"{dateStamp}/{region}/{service}/aws4_request";
            string stringToSign = $"{Algorithm}\n{amzDate}\n{scope}\n{Hex(SHA256.HashData(Encoding.UTF8.GetBytes(canonicalRequest)))}";

            byte[] key = Hmac(Encoding.UTF8.GetBytes("AWS4" + _secretKey), dateStamp);
            key = Hmac(key, region);
            key = Hmac(key, service);
            key = Hmac(key, "aws4_request");
            string signature = Hex(Hmac(key, stringToSign));

            request.Headers.TryAddWithoutValidation("Authorization",
                $"{Algorithm} Credential={_accessKey}/{scope}, SignedHeaders={signedHeaders}, Signature={signature}");
            return request;
        }

        static string CanonicalPath(Uri uri)
        {
            IEnumerable<string> segments = uri.AbsolutePath.Split('/').Select(s => Uri.EscapeDataString(Uri.UnescapeDataString(s)));
            string path = string.Join("/", segments);
            return path.Length == 0 ? "/" : path;
        }

        static string CanonicalQuery(Uri uri)
        {
            string query = uri.Query.TrimStart('?');
            if (query.Length == 0)
            {
                return string.Empty;
            }
            return string.Join("&", query.Split('&')
                .Select(p => p.Split('=', 2))
                .Select(p => (Key: Uri.EscapeDataString(Uri.UnescapeDataString(p[0])), Value: Uri.EscapeDataString(Uri.UnescapeDataString(p.Length > 1 ? p[1] : ""))))
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => $"{p.Key}={p.Value}"));
        }

        static byte[] Hmac(byte[] key, string data) => HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(data));

        static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();
    }
}
