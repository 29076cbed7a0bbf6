/*
 * Turns a bus trip's progress into once-a-day alerts for a parent, and posts the parent's alert
 * settings to the server. The settings object carries on/off switches and minute thresholds. The
 * server save serializes these fields under their own names. Each alert method first reads a
 * switch from Application.Current.Properties, whose keys are the same field names. Some methods
 * then ask TripData for the route time from the bus's last position to the student's location.
 * Before showing anything, each method checks and sets a per-course, per-day, per-student flag in
 * those same Properties. The local popup always comes first, and most methods then also send
 * through the platform's INotificationsCS service.
 */
using System;
using System.Threading.Tasks;
using ObmeVio.Models;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http;

namespace ObmeVio
{
    /// <summary>
    /// One type serves both as the JSON body posted to the server and as the home of the alert
    /// methods, which read their switches from application properties rather than from this
    /// instance.
    /// </summary>
    public class NotificationSettings
    {
        public int tkvsbt011000 { get; set; }
        public int tkvsbt011001 { get; set; }
        public bool tkvsbt011039 { get; set; } // 1 Pick up
        public bool tkvsbt011043 { get; set; } // 2 Arrival_to_school
        public bool tkvsbt011048 { get; set; } // 3 Start_Course
        public bool tkvsbt011049 { get; set; } // 4 Drop
        public string tkvsbt011045 { get; set; }
        /// <summary>
        /// A public field rather than a property, like tkvsbt011051; Json.NET serializes public
        /// fields by default, so both still appear in the posted JSON.
        /// </summary>
        public byte? tkvsbt011040; // 6 NoOfMinutes
        public bool tkvsbt011052 { get; set; } // 8 Start_Course_Drop Afternoon
        public byte? tkvsbt011051; // 7 NoOfDropMinutes
        public bool tkvsbt011053 { get; set; } // 9 DefaultPickup
        public bool tkvsbt011054 { get; set; } // 10 DefaultDrop

        public NotificationSettings() { }
        /// <summary>
        /// Sets the six switches and two minute thresholds from the arguments; tkvsbt011000,
        /// tkvsbt011001 and tkvsbt011045 keep their defaults (0, 0, null) unless set afterwards.
        /// </summary>
        public NotificationSettings(bool
            Switch_PickUp, bool Switch_Drop, bool Arrival_to_school, bool Start_Course, bool Start_Course_Drop, bool DefaultPickup, 
            bool DefaultDrop, byte numberOfMinutes, byte dropnumberOfMinutes)
        {
            try
            {
                tkvsbt011039 = Switch_PickUp;
                tkvsbt011049 = Switch_Drop;
                tkvsbt011043 = Arrival_to_school;
                tkvsbt011048 = Start_Course;
                tkvsbt011052 = Start_Course_Drop;
                tkvsbt011040 = numberOfMinutes;
                tkvsbt011051 = dropnumberOfMinutes;
                tkvsbt011053 = DefaultPickup;
                tkvsbt011054 = DefaultDrop;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The posted JSON has property names like tkvsbt011039, because the properties are
        /// serialized under their own names. The server reply is parsed as dynamic and reaches the
        /// caller as its text: a JSON string's value, or any other JSON as written. A network
        /// failure returns the exception message in place of a result.
        /// </summary>
        public async Task<string> saveNotficationSettings(NotificationSettings notificationSettings)
        {
            // Read outside the try, so a missing "ServiceURL" key faults the returned Task instead
            // of returning a message.
            string serviceURL = Application.Current.Properties["ServiceURL"].ToString();
            HttpContent content = new StringContent(JsonConvert.SerializeObject(notificationSettings));
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            // A new HttpClient is created on every save and disposed when the save ends.
            using HttpClient httpClient = new HttpClient();
            try
            {
                // The endpoint name is appended directly, so ServiceURL must already end with any
                // separator it needs. The status code is not checked, so an error reply's body is
                // parsed the same way as a success.
                HttpResponseMessage response = await httpClient.PostAsync(serviceURL + "saveNotficationSettings", content);
                string result = await response.Content.ReadAsStringAsync();
                // A body that is not valid JSON makes this throw, and the catch below returns that
                // exception's message.
                dynamic p = JsonConvert.DeserializeObject(result);
                // A body of JSON null yields null here, and the method returns null.
                return p?.ToString();
            }
            catch (Exception e) { return e.Message; }
        }

        /// <summary>
        /// Being async void, callers cannot await it or see its errors; everything inside runs
        /// under a catch-all, so any failure just means no alert.
        /// </summary>
        public async void pickUpNotification(TripData trip, Student student)
        {
            try
            {
                TripData tripData = new TripData();
                // A fresh TripData asks for the route time from the bus's last reported position
                // to the student's tkvsbt011008/tkvsbt011009 location; the reply is treated as
                // whole seconds in text.
                string timeInSecond = await tripData.GetRouteDetails(trip.LastLat, trip.lastLong, student.tkvsbt011008, student.tkvsbt011009);

                // Integer division truncates: "450" gives 7 and "119" gives 1. Text that int.Parse
                // rejects throws here, and the empty catch ends the method with no alert.
                int timeInMin = int.Parse(timeInSecond) / 60;

                // Needs the stored pickup switch to be a boxed true. A missing property key throws
                // and is swallowed. For example, 450 seconds is 7 minutes, which fires when the
                // student's tkvsbt011040 is 7 or more.
                if (Application.Current.Properties["tkvsbt011039"].Equals(true) && timeInSecond != "" && timeInMin <= student.tkvsbt011040)
                {
                    // The key joins the prefix, course ID, today's date as "ddMMMyyyy" and
                    // tkvsbt011001, so each child gets at most one such alert per course per day.
                    // The day changes at local midnight.
                    string pickedUpNotifKey = "PickupNotificationCode" + trip.CourseID.ToString() + DateTime.Now.ToString("ddMMMyyyy") + student.tkvsbt011001;
                    // Sends when the key is absent or holds anything other than the string "true".
                    if (!Application.Current.Properties.ContainsKey(pickedUpNotifKey) || (Application.Current.Properties.ContainsKey(pickedUpNotifKey) && Application.Current.Properties[pickedUpNotifKey].ToString() != "true"))
                    {
                        notification(trip.CourseName, "Dear Parent , Bus is approching for picking " + student.tkvsbt011002 + " up in " + timeInMin + " Min.");
                        // The flag is set before the platform send, so if that send throws,
                        // today's alert still counts as delivered and is not retried.
                        Application.Current.Properties[pickedUpNotifKey] = "true";

                        string message = "Dear Parent , Bus is approching for picking " + student.tkvsbt011002 + " up in " + timeInMin + " Min.";
                        // A second delivery through the platform service registered for
                        // INotificationsCS. If none is registered, Get returns null, and the
                        // resulting exception is caught after the flag is already set.
                        DependencyService.Get<INotificationsCS>().sendNotification("Pick up", message);
                    }
                }

                // Fires once the bus is within 1 truncated minute, meaning under 120 seconds. Its
                // key is its own, so it and pickedUpNotification's message each come once a day.
                if (Application.Current.Properties["tkvsbt011053"].Equals(true) && timeInSecond != "" && timeInMin <= 1)
                {
                    string pickedUpNotifKey = "PickupArrivalNotificationCode" + trip.CourseID.ToString() + DateTime.Now.ToString("ddMMMyyyy") + student.tkvsbt011001;
                    if (!Application.Current.Properties.ContainsKey(pickedUpNotifKey) || (Application.Current.Properties.ContainsKey(pickedUpNotifKey) && Application.Current.Properties[pickedUpNotifKey].ToString() != "true"))
                    {
                        notification(trip.CourseName, " Dear Parent , " + student.tkvsbt011002 + "'s bus has just arrived.");
                        Application.Current.Properties[pickedUpNotifKey] = "true";

                        string message = " Dear Parent , " + student.tkvsbt011002 + "'s bus has just arrived.";
                        DependencyService.Get<INotificationsCS>().sendNotification("Bus arrival", message);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Does not check distance. It marks its "PickupedNotificationCode" key as sent, so it
        /// comes once per course per day.
        /// </summary>
        public async void pickedUpNotification(TripData trip, Student student)
        {
            try
            {
                // Reuses the default-pickup switch tkvsbt011053 and makes no route call. Only the
                // local popup is shown, with no platform send.
                if (Application.Current.Properties["tkvsbt011053"].Equals(true))
                {
                    // The "PickupedNotificationCode" prefix keeps this flag apart from
                    // pickUpNotification's two flags, so a boarding alert can still follow an
                    // arrival alert on the same day.
                    string pickedUpNotifKey = "PickupedNotificationCode" + trip.CourseID.ToString() + DateTime.Now.ToString("ddMMMyyyy") + student.tkvsbt011001;
                    if (!Application.Current.Properties.ContainsKey(pickedUpNotifKey) || (Application.Current.Properties.ContainsKey(pickedUpNotifKey) && Application.Current.Properties[pickedUpNotifKey].ToString() != "true"))
                    {
                        notification(trip.CourseName, " Dear Parent , your Child " + student.tkvsbt011002 + " has boarded the bus.");
                        Application.Current.Properties[pickedUpNotifKey] = "true";
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Mirrors pickUpNotification for the drop leg. It uses the drop switch tkvsbt011049 with
        /// the student's tkvsbt011051 threshold, then the default-drop switch tkvsbt011054.
        /// </summary>
        public async void dropNotification(TripData trip, Student student)
        {
            try
            {
                TripData tripData = new TripData();
                string timeInSecond = await tripData.GetRouteDetails(trip.LastLat, trip.lastLong, student.tkvsbt011008, student.tkvsbt011009);

                // For example, "200" becomes 3 minutes. That fires the first block when
                // tkvsbt011051 is 3 or more, but not the second, which needs 2 or less.
                int timeInMin = int.Parse(timeInSecond) / 60;

                // The threshold is read from the student, not from this object's tkvsbt011051
                // field.
                if (Application.Current.Properties["tkvsbt011049"].Equals(true) && timeInSecond != "" && timeInMin <= student.tkvsbt011051)
                {
                    string DroppedNotifKeys = "DropNotificationCode" + trip.CourseID.ToString() + DateTime.Now.ToString("ddMMMyyyy") + student.tkvsbt011001;
                    if (!Application.Current.Properties.ContainsKey(DroppedNotifKeys) || (Application.Current.Properties.ContainsKey(DroppedNotifKeys) && Application.Current.Properties[DroppedNotifKeys].ToString() != "true"))
                    {
                        notification(trip.CourseName, "Dear Parent, Bus is approching to drop " + student.tkvsbt011002 + " in " + timeInMin + " Min.");
                        Application.Current.Properties[DroppedNotifKeys] = "true";

                        string message = "Dear Parent, Bus is approching to drop " + student.tkvsbt011002 + " in " + timeInMin + " Min.";
                        DependencyService.Get<INotificationsCS>().sendNotification("Safe Bus", message);
                    }
                }
                // Within 2 truncated minutes, meaning under 180 seconds. Its key is its own, so
                // it and dropedNotification's message each come once a day.
                if (Application.Current.Properties["tkvsbt011054"].Equals(true) && timeInSecond != "" && timeInMin <= 2)
                {
                    string DroppedNotifKeys = "DropArrivalNotificationCode" + trip.CourseID.ToString() + DateTime.Now.ToString("ddMMMyyyy") + student.tkvsbt011001;
                    if (!Application.Current.Properties.ContainsKey(DroppedNotifKeys) || (Application.Current.Properties.ContainsKey(DroppedNotifKeys) && Application.Current.Properties[DroppedNotifKeys].ToString() != "true"))
                    {
                        notification(trip.CourseName, " Dear Parent, " + student.tkvsbt011002 + "'s bus has just arrived.");
                        Application.Current.Properties[DroppedNotifKeys] = "true";

                        string message = " Dear Parent, " + student.tkvsbt011002 + "'s bus has just arrived.";
                        DependencyService.Get<INotificationsCS>().sendNotification("Bus arrival", message);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Fires under the same switch and the same 2-minute window as dropNotification's second
        /// block. It only shows the local popup, with no platform send.
        /// </summary>
        public async void dropedNotification(TripData trip, Student student)
        {
            try
            {
                if (Application.Current.Properties["tkvsbt011054"].Equals(true))
                {
                    TripData tripData = new TripData();
                    string timeInSecond = await tripData.GetRouteDetails(trip.LastLat, trip.lastLong, student.tkvsbt011008, student.tkvsbt011009);

                    // The route is queried only after the switch check, so a disabled switch costs
                    // no route call.
                    int timeInMin = int.Parse(timeInSecond) / 60;

                    if (timeInSecond != "" && timeInMin <= 2)
                    {
                        // The "DropedNotificationCode" prefix differs from
                        // "DropArrivalNotificationCode", so on a day when both methods run, the
                        // parent gets both an arrival and an off-boarding alert.
                        string DroppedNotifKeys = "DropedNotificationCode" + trip.CourseID.ToString() + DateTime.Now.ToString("ddMMMyyyy") + student.tkvsbt011001;
                        if (!Application.Current.Properties.ContainsKey(DroppedNotifKeys) || (Application.Current.Properties.ContainsKey(DroppedNotifKeys) && Application.Current.Properties[DroppedNotifKeys].ToString() != "true"))
                        {
                            notification(trip.CourseName, " Dear Parent, your child " + student.tkvsbt011002 + " off-boarded from Bus at Home.");
                            Application.Current.Properties[DroppedNotifKeys] = "true";
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Makes no distance check and gets no route time; it reports the trip start once the
        /// start-course switch tkvsbt011048 is on.
        /// </summary>
        public async void startMorningTripNotification(TripData trip, Student student)
        {
            try
            {
                if (Application.Current.Properties["tkvsbt011048"].Equals(true))
                {
                    // The "startMorningTripNotification" prefix keeps this separate from the
                    // afternoon key. The morning trip heads to the school.
                    string startMorningKey = "startMorningTripNotification" + trip.CourseID.ToString() + DateTime.Now.ToString("ddMMMyyyy") + student.tkvsbt011001;
                    if (!Application.Current.Properties.ContainsKey(startMorningKey) || (Application.Current.Properties.ContainsKey(startMorningKey) && Application.Current.Properties[startMorningKey].ToString() != "true"))
                    {
                        // TripStartTime is concatenated in its default string form, so its format
                        // depends on that member's type.
                        notification(trip.CourseName, " Dear Parent , " + student.tkvsbt011002 + "'s bus started the morning trip and headed to the school at " + trip.TripStartTime);
                        Application.Current.Properties[startMorningKey] = "true";

                        string message = " Dear Parent , " + student.tkvsbt011002 + "'s bus started the morning trip and headed to the school at " + trip.TripStartTime;
                        DependencyService.Get<INotificationsCS>().sendNotification("Morning trip started", message);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Same pattern as the morning method, but gated by tkvsbt011052 and worded for the trip
        /// home.
        /// </summary>
        public async void startAfternoonTripNotification(TripData trip, Student student)
        {
            try
            {
                if (Application.Current.Properties["tkvsbt011052"].Equals(true))
                {
                    // Checked against the afternoon switch tkvsbt011052.
                    string startAfternoonKey = "startAfternoonTripNotification" + trip.CourseID.ToString() + DateTime.Now.ToString("ddMMMyyyy") + student.tkvsbt011001;
                    if (!Application.Current.Properties.ContainsKey(startAfternoonKey) || (Application.Current.Properties.ContainsKey(startAfternoonKey) && Application.Current.Properties[startAfternoonKey].ToString() != "true"))
                    {
                        notification(trip.CourseName, " Dear Parent , " + student.tkvsbt011002 + "'s bus left the school and headed to home at " + trip.TripStartTime);
                        Application.Current.Properties[startAfternoonKey] = "true";

                        string message = " Dear Parent , " + student.tkvsbt011002 + "'s bus left the school and headed to home at " + trip.TripStartTime;
                        DependencyService.Get<INotificationsCS>().sendNotification("Bus left the school", message);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Gated by tkvsbt011043, the switch the constructor fills from Arrival_to_school. It
        /// reports the trip's TripEndTime as the school arrival.
        /// </summary>
        public async void endTripNotification(TripData trip, Student student)
        {
            try
            {
                if (Application.Current.Properties["tkvsbt011043"].Equals(true))
                {
                    // Like the other keys, the date part uses the current culture's month
                    // abbreviation, so the same day written under a different culture gives a
                    // different key.
                    string endTripKey = "EndTripNotificationCode" + trip.CourseID.ToString() + DateTime.Now.ToString("ddMMMyyyy") + student.tkvsbt011001;
                    if (!Application.Current.Properties.ContainsKey(endTripKey) || (Application.Current.Properties.ContainsKey(endTripKey) && Application.Current.Properties[endTripKey].ToString() != "true"))
                    {
                        notification(trip.CourseName, "Dear Parent, " + student.tkvsbt011002 + "'s bus arrived the school at " + trip.TripEndTime);
                        Application.Current.Properties[endTripKey] = "true";

                        string message = "Dear Parent, " + student.tkvsbt011002 + "'s bus arrived the school at " + trip.TripEndTime;
                        DependencyService.Get<INotificationsCS>().sendNotification("Bus arrived the school", message);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Shows an immediate local notification through Plugin.LocalNotifications. There is no
        /// await inside, so the body runs synchronously, and every message it shows is built by the
        /// public methods above.
        /// </summary>
        private async void notification(string title, string message)
        {
            Plugin.LocalNotifications.CrossLocalNotifications.Current.Show(title, message);
        }
    }
}
