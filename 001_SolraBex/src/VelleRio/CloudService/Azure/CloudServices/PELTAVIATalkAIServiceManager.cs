/*
 * Calls a remote talk AI service over HTTP with RestSharp and maps its JSON reply onto
 * PELTAVIATalkAIServiceData, which carries a status, an event name with its parameter, and a
 * DataItem. QueryToPELTAVIA sends a DataItem serialized with Newtonsoft.Json, and CreateMicroCode
 * sends a request with no body to a second URL. Both return null on a non-success status or on any
 * exception, which is traced, so callers must check for null.
 */
using System.Diagnostics;
using RestSharp;
using DravaRen.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelleRio.CloudService.Azure.CloudServices
{
    public class PELTAVIATalkAIServiceData
    {
        public string Status { get; set; }
        public string Event { get; set; }
        public string EventParam { get; set; }
        public DataItem Data { get; set; }
    }

    public class PELTAVIATalkAIServiceManager
    {
        /// <summary>
        /// Both URLs are static and writable, and each call builds a new RestClient from the
        /// current value, so a change takes effect on the next call.
        /// </summary>
        public static string QueryUrl = "https://talk-service.example/api/axiapi";
        public static string MicroCodeUrl = "https://talk-service.example/api/axiapi/microcode";

        public static async Task<PELTAVIATalkAIServiceData> QueryToPELTAVIA(DataItem data)
        {
            try
            {
                var options = new RestClientOptions(QueryUrl);
                using var client = new RestClient(options);
                var request = new RestRequest("") { Method = RestSharp.Method.Get };
                request.AddHeader("Accept", "application/json");
                // The DataItem is turned into a JSON string with Newtonsoft.Json before RestSharp
                // attaches it as the request body.
                request.AddJsonBody(JsonConvert.SerializeObject(data));
                var response = await client.ExecuteAsync(request);
                Trace.WriteLine($"Result ={response?.IsSuccessStatusCode}, {response.Content}");
                // On a success status, content that fails to parse makes DeserializeObject throw,
                // which lands in the catch and also yields null.
                if (response?.IsSuccessStatusCode == true)
                {
                    return JsonConvert.DeserializeObject<PELTAVIATalkAIServiceData>(response?.Content);
                }
            }
            catch (Exception E)
            {
                Trace.WriteLine($"{"QueryToPELTAVIA"}  = {E.StackTrace+" "+E.InnerException?.StackTrace}");

            }
            return null;
        }
        /// <summary>
        /// Same null-on-failure contract as QueryToPELTAVIA; the request has no body.
        /// </summary>
        public static async Task<PELTAVIATalkAIServiceData> CreateMicroCode()
        {
            try
            {
                var options = new RestClientOptions(MicroCodeUrl)
                {
                };
                using var client = new RestClient(options);
                var request = new RestRequest("") { Method = Method.Get };

                RestResponse response = await client.ExecuteAsync(request);
                Trace.WriteLine($"Result ={response?.IsSuccessStatusCode}, {response.Content}");

                if (response?.IsSuccessStatusCode == true)
                {
                    return JsonConvert.DeserializeObject<PELTAVIATalkAIServiceData>(response?.Content);
                }
            }
            catch (Exception E)
            {
                Trace.WriteLine($"{"CreateMicroCode"}  = {E.StackTrace + " " + E.InnerException?.StackTrace}");
            }
            return null;
        }
    }

}  
