/*
 * Fetches a course's path segment from the web service, posting like TripData: the JSON body goes
 * to ServiceURL + "GetCourseSegment" and "GetCourseSegmentResult" is read back; null on failure.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ObmeVio.Models
{
    public class Course
    {
        public async Task<List<Position>> GetCourseSegment(string SchoolID, string CourseID)
        {
            var content = new StringContent(JsonConvert.SerializeObject(new { SchoolID, CourseID }), Encoding.UTF8, "application/json");
            using var client = new HttpClient();
            try
            {
                var response = await client.PostAsync(Application.Current.Properties["ServiceURL"] + "GetCourseSegment", content);
                dynamic parsed = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());
                List<Position> jsonResult = parsed["GetCourseSegmentResult"].ToObject<List<Position>>();
                if (response.IsSuccessStatusCode)
                    return jsonResult;
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
