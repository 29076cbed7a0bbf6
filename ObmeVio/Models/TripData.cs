/*
 * Holds a student's course and trip details and fetches them, plus live bus position, path, route
 * text and ride status, from a JSON web service. Each call posts a JSON body to ServiceURL
 * followed by the operation name, parses the reply, and reads the property named after the
 * operation with "Result" appended. That value is returned only on a success status. Any
 * exception, missing property or failed status gives null, or false for Set_Riding_Status.
 * ServiceURL is read from Application.Current.Properties whenever a TripData is constructed,
 * including when Json.NET builds one from a reply, so the "ServiceURL" key must be set before any
 * instance exists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ObmeVio.Models
{
    public class TripData
    {
        public short CourseID { get; set; }
        public string CourseName { get; set; }
        public string CourseName2 { get; set; }
        public string TripStartTime { get; set; }
        public string TripEndTime { get; set; }
        /// <summary>
        /// Nullable, so a course without a ride or drop time deserializes to null instead of
        /// failing.
        /// </summary>
        public TimeSpan? Ride_Drop_Time { get; set; }
        public bool CourseDirection { get; set; }
        public string LastLat { get; set; }
        public string lastLong { get; set; }
        public string lastUpdateTime { get; set; }

        public string SupervisorName { get; set; }
        public string MobileNumber { get; set; }
        public string BusNumber { get; set; }
        /// <summary>
        /// Null when the reply carries no riding status.
        /// </summary>
        public byte? Riding_status { get; set; }
        public bool IsFinished { get; set; }
        public string LeavingTime { get; set; }

        /// <summary>
        /// Operation names are appended with no separator, so the stored value must already end
        /// where a name can follow; a missing key makes every construction throw.
        /// </summary>
        private string ServiceURL = Application.Current.Properties["ServiceURL"].ToString();

        //Get Student Course
        public async Task<TripData> GetStudentCourse(string SchoolID, string StudentID)
        {
            // IDs are sent as JSON strings, e.g. SchoolID 3 and StudentID 17 give { "SchoolID":
            // "3" , "StudentID": "17" }.
            var content = new StringContent("{ \"SchoolID\": \"" + SchoolID + "\" , \"StudentID\": \"" + StudentID + "\" }", Encoding.UTF8, "application/json");
            using var client = new HttpClient();
            try
            {
                var response = await client.PostAsync(ServiceURL + "GetStudentCourse", content);
                // The untyped parse lets each method index the reply by its result property name.
                dynamic parsed = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());

                // Deserialization runs before the status check, so an error body without this
                // property throws here, and the catch turns that into null.
                dynamic jsonResult = parsed["GetStudentCourseResult"].ToObject<TripData>();
                if (response.IsSuccessStatusCode)
                    return jsonResult;

            }
            catch (Exception)
            {

            }
            // Null stands for every failure: network error, unreadable JSON, missing result or
            // non-success status.
            return null;
        }

        //Get Student Trip
        public async Task<TripData> GetStudentTrip(string SchoolID, string StudentID)
        {
            var content = new StringContent("{ \"SchoolID\": \"" + SchoolID + "\" , \"StudentID\": \"" + StudentID + "\" }", Encoding.UTF8, "application/json");
            using var client = new HttpClient();
            try
            {
                var response = await client.PostAsync(ServiceURL + "GetStudentTrip", content);
                dynamic parsed = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());

                // Same pattern as GetStudentCourse, reading GetStudentTripResult into a TripData.
                dynamic jsonResult = parsed["GetStudentTripResult"].ToObject<TripData>();
                if (response.IsSuccessStatusCode)
                    return jsonResult;

            }
            catch (Exception)
            {

            }
            return null;
        }

        //Get Current Trip Location
        public async Task<TripCurrentData> GetCurrentTripLoc(string SchoolID, string CourseID)
        {
            // CourseID travels as a string here, although TripData.CourseID is a short, so the
            // caller converts it.
            var content = new StringContent("{ \"SchoolID\": \"" + SchoolID + "\" , \"CourseID\": \"" + CourseID + "\" }", Encoding.UTF8, "application/json");
            using var client = new HttpClient();
            try
            {
                var response = await client.PostAsync(ServiceURL + "GetCurrentTripLoc", content);
                dynamic parsed = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());

                // Only the four live-position fields are read, into the smaller TripCurrentData.
                dynamic jsonResult = parsed["GetCurrentTripLocResult"].ToObject<TripCurrentData>();
                if (response.IsSuccessStatusCode)
                    return jsonResult;

            }
            catch (Exception)
            {

            }
            return null;
        }

        //Get Route Details
        public async Task<string> GetRouteDetails(string FirstLatPoint, string FirstLngPoint, string SecondLatPoint, string SecondLngPoint)
        {
            // Both points go as strings, e.g. "24.7", "46.6" for the first, and are sent exactly
            // as the caller formatted them.
            var content = new StringContent("{ \"FirstLatPoint\": \"" + FirstLatPoint + "\" , \"FirstLngPoint\": \"" + FirstLngPoint + "\" , \"SecondLatPoint\": \"" + SecondLatPoint + "\" , \"SecondLngPoint\": \"" + SecondLngPoint + "\" }", Encoding.UTF8, "application/json");
            using var client = new HttpClient();
            try
            {
                var response = await client.PostAsync(ServiceURL + "GetRouteDetails", content);
                dynamic parsed = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());

                // The token is passed back as a string with no further parsing, so its format is
                // whatever the service sends.
                dynamic jsonResult = parsed["GetRouteDetailsResult"];
                if (response.IsSuccessStatusCode)
                    return jsonResult;

            }
            catch (Exception)
            {

            }
            return null;
        }

        //Get Route Duration and Distance
        public async Task<string> GetRouteDuratinKM(string FirstLatPoint, string FirstLngPoint, string SecondLatPoint, string SecondLngPoint)
        {
            // Same request body as GetRouteDetails; only the operation name differs.
            var content = new StringContent("{ \"FirstLatPoint\": \"" + FirstLatPoint + "\" , \"FirstLngPoint\": \"" + FirstLngPoint + "\" , \"SecondLatPoint\": \"" + SecondLatPoint + "\" , \"SecondLngPoint\": \"" + SecondLngPoint + "\" }", Encoding.UTF8, "application/json");
            using var client = new HttpClient();
            try
            {
                var response = await client.PostAsync(ServiceURL + "GetRouteDuratinKM", content);
                dynamic parsed = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());

                dynamic jsonResult = parsed["GetRouteDuratinKMResult"];
                if (response.IsSuccessStatusCode)
                    return jsonResult;

            }
            catch (Exception)
            {

            }
            return null;
        }

        //Get Trip Path
        public async Task<List<Position>> GetTripPath(string SchoolID, string CourseID)
        {
            var content = new StringContent("{ \"SchoolID\": \"" + SchoolID + "\" , \"CourseID\": \"" + CourseID + "\" }", Encoding.UTF8, "application/json");
            using var client = new HttpClient();
            try
            {
                var response = await client.PostAsync(ServiceURL + "GetTripPath", content);
                dynamic parsed = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());

                // Each element of the result array becomes a map Position, and the service's order
                // is kept, so the list can be drawn as a path.
                List<Position> jsonResult = parsed["GetTripPathResult"].ToObject<List<Position>>();
                if (response.IsSuccessStatusCode)
                    return jsonResult;

            }
            catch (Exception)
            {

            }
            return null;
        }

        //Set Riding Status
        public async Task<bool> Set_Riding_Status(string Student_id, string Course_id)
        {
            var content = new StringContent("{ \"Student_id\": \"" + Student_id + "\" , \"Course_id\": \"" + Course_id + "\"}", Encoding.UTF8, "application/json");
            using var client = new HttpClient();
            try
            {
                var response = await client.PostAsync(ServiceURL + "Set_Riding_Status", content);
                dynamic parsed = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());

                // The service's own bool is returned, so true means the service accepted the
                // status change.
                dynamic jsonResult = parsed["Set_Riding_StatusResult"].ToObject<bool>();
                if (response.IsSuccessStatusCode)
                    return jsonResult;

            }
            catch (Exception)
            {

            }
            // False covers both a refusal by the service and any failure, so callers cannot tell
            // them apart.
            return false;
        }
    }
    /// <summary>
    /// Carries only the live-position fields, with the same names as in TripData so the JSON maps
    /// onto them by name.
    /// </summary>
    public class TripCurrentData
    {
        public string TripEndTime { get; set; }
        public string LastLat { get; set; }
        public string lastLong { get; set; }
        public string lastUpdateTime { get; set; }
        
    }
}
