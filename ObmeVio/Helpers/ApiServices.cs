/*
 * Web-service calls that are not tied to a model: registering a device's push token for a
 * student, and the service's test operation. Each reads "ServiceURL" when it is called, so a
 * test of another address (ServiceLink) reaches that address; null on failure.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObmeVio.Helpers;
using Xamarin.Forms;

namespace ObmeVio
{
    public class ApiServices
    {
        async Task<string> Post(string operation, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            using var client = new HttpClient();
            try
            {
                var response = await client.PostAsync(Application.Current.Properties["ServiceURL"] + operation, content);
                dynamic parsed = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());
                string result = parsed[operation + "Result"];
                if (response.IsSuccessStatusCode)
                    return result;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public Task<string> SendTokenToServer(int StudentID, int SchoolID, string vid, string token, bool IsActive, int os)
        {
            return Post("SendTokenToServer", new { StudentID, SchoolID, vid, token, IsActive, os });
        }

        public Task<string> GetDataUsingDataContract(CompositeType composite)
        {
            return Post("GetDataUsingDataContract", new { composite });
        }
    }
}

namespace ObmeVio.Helpers
{
    public class CompositeType
    {
        public bool BoolValue { get; set; }
        public string StringValue { get; set; }
    }
}
