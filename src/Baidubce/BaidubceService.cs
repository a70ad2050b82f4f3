/*
 * Sends a meter photo to a remote OCR service and returns the text of the first recognized block.
 * GetOcrMeterAsync first calls GetAccessTokenAsync to get a token through the client-credentials
 * grant. It then posts the Base64 image as form fields, with the token in the query string. Both
 * calls build their own RestClient against the same base Url, which is read once at construction.
 * When no usable result comes back, an empty string is returned.
 */
using Zalvotia.Ics.MeterReader.Baidubce.Dtos;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using RestSharp;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;

namespace Zalvotia.Ics.MeterReader.Baidubce
{
    public class BaidubceService : ITransientDependency
    {
        #region Baidu
        private const string API_KEY = "YOUR_API_KEY";
        private const string SECRET_KEY = "YOUR_SECRET_KEY";
        private readonly ILogger<BaidubceService> Logger;
        private readonly string Url;
        public BaidubceService(ILogger<BaidubceService> logger, IConfiguration configuration)
        {
            Logger = logger;
            // The ?? fallback only applies when the key is missing; an empty configured value is
            // kept as the base Url.
            Url = configuration["Baidubce:Url"] ?? "https://aip.baidubce.com";
        }

        /// <summary>
        /// A new token is fetched on every call, so each image costs two HTTP round trips.
        /// </summary>
        public async Task<string> GetOcrMeterAsync(byte[] imageData)
        {
            var options = new RestClientOptions(Url);
            using var client = new RestClient(options);
            var request = new RestRequest("/rest/2.0/ocr/v1/meter", Method.Post);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            request.AddHeader("Accept", "application/json");
            {
                var accessToken = await GetAccessTokenAsync();
                request.AddQueryParameter("access_token", accessToken);
                // On a POST, RestSharp sends these parameters as form-url-encoded body fields, so
                // the image travels as a Base64 text field.
                request.AddParameter("image", Convert.ToBase64String(imageData));
                request.AddParameter("probability", "false");
                request.AddParameter("poly_location", "false");
            }
            var response = await client.ExecuteAsync<BaidubceWordResultDto>(request);
            // The raw body is logged before any checks, so a reply that failed to deserialize can
            // still be inspected.
            Logger.LogInformation(response.Content);
            var result = response.Data;
            if (result == null || result.words_result == null || result.words_result.Length == 0)
            {
                return "";
            }
            // Only the first block is used; for blocks "01234" and "5", the result is "01234".
            var wordsResult = result.words_result[0];
            if (string.IsNullOrEmpty(wordsResult.words))
            {
                return "";
            }
            return wordsResult.words;
        }

        /// <summary>
        /// With no method given, the request is a GET, so the credentials go in the query string;
        /// if no body deserializes, "" is returned and passed on as the token.
        /// </summary>
        protected async Task<string> GetAccessTokenAsync()
        {
            var options = new RestClientOptions(Url);
            using var client = new RestClient(options);
            var request = new RestRequest("/oauth/2.0/token");
            {
                request.AddParameter("grant_type", "client_credentials");
                request.AddParameter("client_id", API_KEY);
                request.AddParameter("client_secret", SECRET_KEY);
            }
            var response = await client.ExecuteAsync<BaidubceTokenResultDto>(request);
            // Only the status code is logged here, unlike the OCR reply.
            Logger.LogInformation("Token request status: {StatusCode}", response.StatusCode);
            if (response.Data == null)
            {
                return "";
            }
            return response.Data.access_token;
        }

        #endregion
    }
}
