// Stand-in for the app's servers: the two answer families the program reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace AppServer
{
    /// <summary>
    /// ApiUrl calls take form or query parameters and answer JSON with lowercase keys, dates as
    /// yyyy-MM-dd HH:mm:ss and errors as {"code":int,"message"}; gateway calls take and give JSON
    /// under the [DataMember] names and refuse with 422 {"code":"string","message"}.
    /// </summary>
    public static class Api
    {
        /// <summary>The query parameters and, for a form body, its fields.</summary>
        public static async Task<Dictionary<string, string>> Params(HttpRequest request)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in request.Query)
            {
                result[pair.Key] = pair.Value.ToString();
            }
            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync();
                foreach (var pair in form)
                {
                    result[pair.Key] = pair.Value.ToString();
                }
            }
            return result;
        }

        /// <summary>An ApiUrl error, which the program reads as ApiError(code, message).</summary>
        public static IResult Error(int code, string message, int status = 400)
        {
            return Results.Json(new Dictionary<string, object> { ["code"] = code, ["message"] = message }, statusCode: status);
        }

        /// <summary>A gateway refusal, which the program reads as ApiGatewayValidationException.</summary>
        public static IResult Refused(string code, string message)
        {
            return Results.Json(new Dictionary<string, object> { ["code"] = code, ["message"] = message }, statusCode: 422);
        }

        /// <summary>A call that needs a user came with no token.</summary>
        public static IResult NoUser()
        {
            return Results.Json(new Dictionary<string, object> { ["error"] = "invalid_token", ["message"] = "A signed-in user is needed." }, statusCode: 401);
        }

        /// <summary>The text's UTF-8 bytes, gzipped, as the program's compressed files and series are.</summary>
        public static byte[] Gzip(string text)
        {
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
            {
                gzip.Write(Encoding.UTF8.GetBytes(text));
            }
            return output.ToArray();
        }

        /// <summary>A reader of gzipped bytes sent as base64, as the program uploads its files.</summary>
        public static Stream Gunzip(string base64)
        {
            return new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress);
        }

        /// <summary>An ApiUrl date-time.</summary>
        public static string Date(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
