/*
 * Reads the children the app stored as JSON under "studentsList" (StudentList stores it) for
 * AlarmsService: each child's schedule is the child's morning time (tkvsbt011013) and school
 * finish time (tkvsbt011014), found by the child's id.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ObmeVio
{
    internal class Store
    {
        static readonly Store instance = new Store();

        public static Store Instance()
        {
            return instance;
        }

        public List<SChild> GetSChildren()
        {
            return JsonConvert.DeserializeObject<List<SChild>>(Application.Current.Properties["studentsList"].ToString());
        }

        public Schedule GetScheduleById(int id)
        {
            return JsonConvert.DeserializeObject<List<Schedule>>(Application.Current.Properties["studentsList"].ToString()).First(s => s.Id == id);
        }
    }

    internal class SChild
    {
        [JsonProperty("tkvsbt011001")]
        public int SchedulId { get; set; }
    }

    internal class Schedule
    {
        [JsonProperty("tkvsbt011001")]
        public int Id { get; set; }
        [JsonProperty("tkvsbt011013")]
        public string MorTime { get; set; }
        [JsonProperty("tkvsbt011014")]
        public string FinTime { get; set; }
    }
}
