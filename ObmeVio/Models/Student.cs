/*
 * Each async method here sends its arguments as one JSON object by POST to the base address stored
 * under "ServiceURL" in the application properties, with the endpoint name appended. It parses the
 * reply as dynamic JSON and takes the member named after the endpoint plus "Result". The value is
 * returned only for a success status; any other status, or an exception thrown inside the try
 * block, gives null (an empty string for firebaseTopic). The methods share only the ServiceURL
 * field, so they can be called in any order.
 */
using System;
using System.Collections.Generic;

namespace ObmeVio.Models
{
    /// <summary>
    /// Replies are mapped onto these properties by Json.NET, which matches JSON member names to
    /// property names case-insensitively; JSON members with no matching property are ignored, and
    /// properties with no matching member keep their defaults.
    /// </summary>
    public class Student
    {
        /// <summary>
        /// The int and bool properties are not nullable, so a JSON null for one of them makes the
        /// conversion throw; the calling method catches this and returns null.
        /// </summary>
        public int tkvsbt011000 { get; set; }
        public int tkvsbt011001 { get; set; }
        public string tkvsbt011002 { get; set; }
        public string tkvsbt011003 { get; set; }
        public string tkvsbt013003 { get; set; }
        public string tkvsbt006002 { get; set; }
        public string tkvsbt006003 { get; set; }
        public string tkvsbt006004 { get; set; }
        public string tkvsbt006005 { get; set; }
        public string tkvsbt006006 { get; set; }
        public string tkvsbt006007 { get; set; }
        public string tkvsbt006020 { get; set; }
        public bool tkvsbt006025 { get; set; }
        public bool tkvsbt006026 { get; set; }
        public bool tkvsbt006027 { get; set; }
        public bool tkvsbt006028 { get; set; }
        public bool tkvsbt006029 { get; set; }
        public bool tkvsbt006030 { get; set; }
        public bool tkvsbt006031 { get; set; }
        public bool tkvsbt006032 { get; set; }

        public string tkvsbt011006 { get; set; }
        public string tkvsbt011007 { get; set; }
        public string tkvsbt011008 { get; set; }
        public string tkvsbt011009 { get; set; }
        public string tkvsbt011013 { get; set; }
        public string tkvsbt011014 { get; set; }
        public string tkvsbt011066 { get; set; }
        /// <summary>
        /// These nullable properties accept a JSON null as null instead of throwing during
        /// conversion.
        /// </summary>
        public short? tkvsbt011029 { get; set; }
        public short? tkvsbt011030 { get; set; }
        public short? tkvsbt011031 { get; set; }
        public short? tkvsbt011032 { get; set; }
        public short? tkvsbt011033 { get; set; }
        public short? tkvsbt011034 { get; set; }
        public short? tkvsbt011035 { get; set; }
        public short? tkvsbt011036 { get; set; }
        public short? tkvsbt011037 { get; set; }
        public short? tkvsbt011038 { get; set; }

         public byte? tkvsbt011040 { get; set; }
        public DateTime? tkvsbt011042 { get; set; }
        public bool? tkvsbt011039 { get; set; }
        public bool? tkvsbt011043 { get; set; }
        public bool? tkvsbt011048 { get; set; }
        public bool? tkvsbt011049 { get; set; }
        public byte? tkvsbt011051 { get; set; }
        public bool? tkvsbt011052 { get; set; }
        public bool? tkvsbt011053 { get; set; }
        public bool? tkvsbt011054 { get; set; }

        public string studentStatus { get; set; }
        public string studentStatusColor { get; set; }

        /// <summary>
        /// This is read in the field initializer, so it runs each time an instance is constructed,
        /// including every Student that ToObject builds from a reply. The "ServiceURL" key must
        /// therefore exist before any instance is made. The endpoint name is concatenated directly,
        /// so the base must end with a path separator: a base ending in "/" plus "CheckMobile"
        /// gives ".../CheckMobile".
        /// </summary>
        string ServiceURL = Xamarin.Forms.Application.Current.Properties["ServiceURL"].ToString();
        /// <summary>
        /// Sends BusCode, Password and AccountEmail and converts the CheckParentPrivilegeResult
        /// member into a single Student.
        /// </summary>
        public async System.Threading.Tasks.Task<Student> CheckParentPrivilege(string BusCode, string Password, string AccountEmail)
        {
            var content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { BusCode = BusCode, Password = Password, AccountEmail = AccountEmail }),
                                                            System.Text.Encoding.UTF8, "application/json");

            // A new HttpClient is created for every call and disposed when the call ends; each
            // method in this class repeats this pattern.
            using System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
            try
            {
                System.Net.Http.HttpResponseMessage response = await client.PostAsync(ServiceURL + "CheckParentPrivilege", content);
                dynamic result = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                // This conversion runs before the status check. On an error reply whose body is
                // not JSON or lacks the member, the parse or the call on a null dynamic throws,
                // and the catch turns that into null.
                Student Item = result["CheckParentPrivilegeResult"].ToObject<Student>();

                // IsSuccessStatusCode is true only for status codes 200 to 299, so a parsed reply
                // with any other status falls through to the null return.
                if (response.IsSuccessStatusCode)
                {
                    return Item;
                }
            }
            catch (Exception er)
            {

            }

            return null;
        }


        /// <summary>
        /// Unlike the other methods, the body is built without an explicit encoding; StringContent
        /// then uses UTF-8. The content type is set on the next line.
        /// </summary>
        public async System.Threading.Tasks.Task<string> firebaseTopic(string token, string message, string title, bool typ)
        {
            System.Net.Http.HttpContent content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                token = token,
                message = message,
                title = title,
                typ = typ
            }));

            // Replacing the header leaves "application/json" with no charset parameter, although
            // the body is still UTF-8.
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            using System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
            try
            {
                System.Net.Http.HttpResponseMessage response = await client.PostAsync(ServiceURL + "firebaseTopic", content);
                dynamic result = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                // If the reply lacks firebaseTopicResult, Done is null, so a success status
                // returns null here rather than the empty string.
                string Done = result["firebaseTopicResult"];
                if (response.IsSuccessStatusCode)
                {
                    return Done;
                }
            }
            catch (Exception er)
            {

            }

            // Failures return an empty string, so callers cannot tell a failure from a service
            // reply that is itself an empty string.
            return "";
        }

        /// <summary>
        /// Sends Mobile, Hash and token and returns the CheckMobileResult string. That is null when
        /// the member is missing or the call fails.
        /// </summary>
        public async System.Threading.Tasks.Task<string> CheckMobile(string Mobile, string Hash, string token)
        {
            var content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { Mobile = Mobile, Hash = Hash, token = token }),
                                                            System.Text.Encoding.UTF8, "application/json");

            using System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
            try
            {
                System.Net.Http.HttpResponseMessage response = await client.PostAsync(ServiceURL + "CheckMobile", content);
                dynamic result = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                string Item = result["CheckMobileResult"];
 

                if (response.IsSuccessStatusCode)
                {
                    return Item;
                }
            }
            catch (Exception er)
            {

            }

            return null;
        }

        /// <summary>
        /// Sends only Mobile and returns CheckLimitResult as a string. As with CheckMobile, null
        /// means either a failure or a missing member.
        /// </summary>
        public async System.Threading.Tasks.Task<string> CheckLimit(string Mobile)
        {
            var content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { Mobile = Mobile }),
                                                            System.Text.Encoding.UTF8, "application/json");

            using System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
            try
            {
                System.Net.Http.HttpResponseMessage response = await client.PostAsync(ServiceURL + "CheckLimit", content);
                dynamic result = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                string Item = result["CheckLimitResult"];

                if (response.IsSuccessStatusCode)
                {
                    return Item;
                }
            }
            catch (Exception er)
            {

            }

            return null;
        }

        /// <summary>
        /// Takes the same three arguments as CheckParentPrivilege but calls the AddNewStudent
        /// endpoint and expects a JSON array of students instead of one object.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Student>> AddNewStudent(string BusCode, string Password, string AccountEmail)
        {
            var content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { BusCode = BusCode, Password = Password, AccountEmail = AccountEmail }),
                                                            System.Text.Encoding.UTF8, "application/json");

            using System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
            try
            {
                System.Net.Http.HttpResponseMessage response = await client.PostAsync(ServiceURL + "AddNewStudent", content);
                dynamic result = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                List<Student> Item = result["AddNewStudentResult"].ToObject<List<Student>>();

                if (response.IsSuccessStatusCode)
                {
                    return Item;
                }
            }
            catch (Exception er)
            {

            }

            return null;
        }

        /// <summary>
        /// The method name starts in lower case, while the endpoint and result member use
        /// "GetListOfStudent". The request member is named fatherEmail.
        /// </summary>
        public async System.Threading.Tasks.Task<List<Student>> getListOfStudent(string fatherEmail)
        {
            var content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { fatherEmail = fatherEmail }), System.Text.Encoding.UTF8, "application/json");

            using System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();
            try
            {
                System.Net.Http.HttpResponseMessage response = await client.PostAsync(ServiceURL + "GetListOfStudent", content);
                dynamic result = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                // A JSON empty array becomes an empty list, which callers can tell apart from the
                // null returned on failure.
                List<Student> Item = result["GetListOfStudentResult"].ToObject<List<Student>>();
          

                if (response.IsSuccessStatusCode) {
                    // A successful status returns whatever the conversion produced, including null
                    // when the member was present but set to JSON null.
                    return Item; }
            }
            catch (Exception er)
            {

            }

            return null;
        }



    }
}
