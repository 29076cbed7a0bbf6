/*
 * Tests the student list end to end: each test opens a Session, links children by code and
 * password into its data, logs in, then checks the rows on screen, their colours, alerts, push
 * topics and navigation. Trip data can be reshaped per test through the world callback before the
 * app starts. Students and Colour read the live list from the view. The calls to these helpers
 * that sit outside Until go through Phone.Run. The last test stops the in-process phone and drives
 * a separate Device process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Device;
using Newtonsoft.Json.Linq;
using ObmeVio.Models;
using ObmeVio.Views;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace ObmeVio.Tests
{
    public class StudentListTests
    {
        /// <summary>
        /// Casts the view's ItemsSource to List&lt;Student&gt;, so this throws if the list view is
        /// bound to any other collection type.
        /// </summary>
        static List<Student> Students() => (List<Student>)User.Find<ListView>("studentListView").ItemsSource;

        /// <summary>
        /// Single throws unless exactly one row has that name, so duplicate names or a missing
        /// child fail the test here.
        /// </summary>
        static string Colour(string name) => Students().Single(s => s.tkvsbt011002 == name).studentStatusColor;

        [Fact]
        public void ListLoadsTheChildrenWithTodaysStatusStoresThemAndRefreshes()
        {
            using (var session = new Session(start: false))
            {
                // Linking happens before Start because this session was created with start false.
                session.Link("NV1002", "7350");
                session.Start();
                session.LogIn();
                session.Shows("Youssef Omar Grade 3 On Bus | Salma Omar Grade 1 At Home");
                Assert.Equal("#5ff442", Phone.Run(() => Colour("Youssef Omar")));
                Assert.Equal("#f45e41", Phone.Run(() => Colour("Salma Omar")));
                // The children are also stored as text in the "studentsList" property, so the name
                // must appear there after loading.
                Assert.Contains("Salma Omar", (string)session.Property("studentsList"));
                Assert.Contains("tid7scid1", Phone.Push.Topics);

                // Keeps the current list instance so a later refresh can be detected.
                var shown = Phone.Run(() => Students());
                // The != is a reference comparison, so this waits, with 25 as its limit, until a
                // new list object replaces the shown one, not until the contents change.
                session.Until(() => Students() != shown, 25);
                session.Shows("Youssef Omar Grade 3 On Bus | Salma Omar Grade 1 At Home");
            }
        }

        [Fact]
        public void StatusColoursFollowTheTripDirectionRidingStatusAndEnd()
        {
            using (var session = new Session(start: false, world: world =>
            {
                var students = (JArray)world["Students"];
                foreach (var (id, code) in new[] { (105, "NV1005"), (106, "NV1006") })
                {
                    // Each extra child is a deep copy of the first student, with only Id, BusCode
                    // and Name replaced, so the rest of its data matches that student.
                    var copy = (JObject)students[0].DeepClone();
                    copy["Id"] = id;
                    copy["BusCode"] = code;
                    copy["Name"] = "Child " + id;
                    students.Add(copy);
                }
                // Ids 105 and 106 match the cloned children. Child 105's finished trip on course 7
                // is expected to read At School. Child 106's finished trip on course 8 with a
                // leaving time is expected to read At Home.
                world["Trips"] = JArray.FromObject(new object[]
                {
                    new { StudentId = 101, CourseId = 7, RidingStatus = 2, IsFinished = false, LeavingTime = "" },
                    new { StudentId = 102, CourseId = 8, RidingStatus = 1, IsFinished = false, LeavingTime = "" },
                    new { StudentId = 104, CourseId = 8, RidingStatus = 1, IsFinished = false, LeavingTime = "15:20" },
                    new { StudentId = 105, CourseId = 7, RidingStatus = 1, IsFinished = true, LeavingTime = "" },
                    new { StudentId = 106, CourseId = 8, RidingStatus = 1, IsFinished = true, LeavingTime = "15:30" },
                });
            }))
            {
                foreach (var (code, password) in new[] { ("NV1002", "7350"), ("NV1003", "1194"), ("NV1004", "5567"), ("NV1005", "4821"), ("NV1006", "4821") })
                    session.Link(code, password);
                session.Start();
                session.LogIn();
                session.Shows("Youssef Omar Grade 3 At Home | Salma Omar Grade 1 On Bus | Adam Omar KG 2 At Home | Laila Omar Grade 5 At Home | Child 105 Grade 3 At School | Child 106 Grade 3 At Home");
                // Colours are compared in row order. Two rows reading At Home have one colour and
                // Laila's At Home row has another, so the colour does not follow the status text
                // alone.
                Assert.Equal(new[] { "#f45e41", "#5ff442", "#f45e41", "#f1f441", "#f1f441", "#f45e41" }, Phone.Run(() => Students().Select(s => s.studentStatusColor).ToArray()));
                Assert.Contains("tid7scid1sid101", Phone.Push.Topics);
                Assert.Contains("tid8scid1sid102", Phone.Push.Topics);
            }
        }

        [Fact]
        public void TappingAChildOnTodaysTripOpensTheTripMap()
        {
            using (var session = new Session(loggedIn: true))
            {
                // Row 0 is the first child, Youssef Omar in the default data.
                User.Row("studentListView", 0);
                session.Shown<TripMap>();
                session.Shows("TripMap 'Youssef Omar'");
            }
        }

        [Fact]
        public void TappingAnAbsentUnpaidOrTriplessChildOnlyAlerts()
        {
            using (var session = new Session(start: false))
            {
                session.Link("NV1002", "7350");
                session.Link("NV1003", "1194");
                session.Link("NV1004", "5567");
                session.Start();
                session.LogIn();
                // Waiting for the last child's name ensures all linked rows are present before
                // tapping by index.
                session.Shows("Laila Omar");
                User.Row("studentListView", 1);
                session.Line("[alert] Sorry! | Your child is absent today. | OK");
                User.Row("studentListView", 2);
                session.Line("[alert] Non Payment Message! | Sorry service is not available for non-payment. | OK");
                User.Row("studentListView", 3);
                session.Line("[alert] no! | There is no trip. | OK");
                // None of the three taps may open a trip map; each only shows its alert.
                Assert.Empty(Phone.Run(() => Phone.Window.VisiblePages.OfType<TripMap>()));
            }
        }

        [Fact]
        public void AddStudentPopupAddsAValidCodeAndAlertsOnAnInvalidOne()
        {
            using (var session = new Session(loggedIn: true))
            {
                User.Tap("addStudentClicked");
                session.Shown<StudentCodePopup>();
                User.Type("studentCode", "NV1002");
                User.Type("studentPassword", "7350");
                User.Tap("ADD_button");
                session.Shows("Youssef Omar Grade 3 On Bus | Salma Omar Grade 1 At Home");

                User.Tap("addStudentClicked");
                // The same code with a wrong password must alert and close the popup, leaving the
                // list unchanged.
                User.Type("studentCode", "NV1002");
                User.Type("studentPassword", "0000");
                User.Tap("ADD_button");
                session.Line("[alert] Alert | Invalid student code or password. | OK");
                session.Line("[popup] StudentCodePopup closed");
                session.Shows("Youssef Omar Grade 3 On Bus | Salma Omar Grade 1 At Home");
            }
        }

        [Fact]
        public void BackOnTheListAsksBeforeExitAndOtherPagesReturnToTheList()
        {
            using (var session = new Session(loggedIn: true))
            {
                // The queued false answers the exit alert with No, so the activity must keep
                // running.
                Phone.AlertAnswers.Enqueue(false);
                User.Back();
                session.Line("[alert] Exit page | Do you want to exit the application? | Yes / No");
                Assert.False(Phone.Activity.IsFinishing);
                // Each menu row opens its page, and Back from there returns to the list instead of
                // asking to exit.
                foreach (var (row, page) in new[] { (1, "Profile_Details"), (2, "NotificationSettingsPage"), (3, "School_Info") })
                {
                    User.Row("MenuItemsListView", row);
                    session.Until(() => User.Screen().StartsWith(page));
                    User.Back();
                    session.Until(() => User.Screen().StartsWith("StudentList"));
                }
                Assert.False(Phone.Activity.IsFinishing);

                // Yes ends the app, so it runs on a phone of its own: the Device example.
                Phone.Stop();
                var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
                // ArgumentList passes each value as a separate argument, so paths containing
                // spaces need no quoting.
                foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Device.dll"), "--data", session.DataFolder, "--service", session.Server.ServiceUrl, "--relay", session.Server.PushRelay })
                    start.ArgumentList.Add(arg);
                using (var device = Process.Start(start))
                {
                    // Output is read asynchronously before any input is written or any wait
                    // begins, so a full output pipe cannot block the child process.
                    var printed = device.StandardOutput.ReadToEndAsync();
                    device.StandardInput.WriteLine("wait 4");
                    device.StandardInput.WriteLine("back");
                    // The wait is limited to 20000 milliseconds.
                    bool exited = device.WaitForExit(20000);
                    // Killing a hung process closes its output, which lets printed.Result complete
                    // instead of blocking the test.
                    if (!exited)
                        device.Kill();
                    // The captured output is the failure message, so a timeout shows what the
                    // device printed.
                    Assert.True(exited, printed.Result);
                    Assert.Contains("[alert] Exit page | Do you want to exit the application? | Yes / No", printed.Result);
                }
            }
        }
    }
}
