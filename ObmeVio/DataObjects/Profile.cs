/*
 * The parent's profile from the web service's Get_Profile_data operation; null on failure.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ObmeVio.DataObjects
{
    public class Profile
    {
        public string FatherName { get; set; }
        public string MotherEmail { get; set; }
        public string FirstAddress { get; set; }

        /// <summary>
        /// Posts {"fatherEmail": ...} as JSON to ServiceURL + "Get_Profile_data" and maps the
        /// "Get_Profile_dataResult" object onto a new Profile by property name. A non-success
        /// status returns null, and any exception (no connection, missing key, unreadable body)
        /// also ends in null.
        /// </summary>
        public async Task<Profile> Get_Profile_data(string fatherEmail)
        {
            var content = new StringContent(JsonConvert.SerializeObject(new { fatherEmail }), Encoding.UTF8, "application/json");
            using var client = new HttpClient();
            try
            {
                var response = await client.PostAsync(Application.Current.Properties["ServiceURL"] + "Get_Profile_data", content);
                dynamic parsed = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());
                Profile profile = parsed["Get_Profile_dataResult"].ToObject<Profile>();
                // The body is parsed before the status is checked, so a reply without the result
                // key ends in the catch.
                if (response.IsSuccessStatusCode)
                    return profile;
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
