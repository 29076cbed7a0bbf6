/*
 * Checks the two trip maps, TripMap opened from the student list and ViewMap pushed with a trip
 * and a student. The tests cover pins, the green and blue route lines, the bus marker as the
 * service moves it, labels, detail panels, dialling and reporting absence. Other tests read
 * coordinates under a German culture, ride out a service outage, and call private helpers of both
 * pages through reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Device;
using ObmeVio.Models;
using ObmeVio.Views;
using ObmeVio.Views.ContentViews;
using StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace ObmeVio.Tests
{
    public class MapTests
    {
        [Fact]
        public void TripMapDrawsTheRouteAndPinsRefreshesTheBusDialsAndReportsAbsence()
        {
            using (var session = new Session(loggedIn: true))
            {
                User.Row("studentListView", 0);
                var page = session.Shown<TripMap>();
                session.Line("[map] marker 'Youssef Omar' at 29.97,31.25 icon location_navigate");
                session.Line("[map] marker 'Nile Valley School' at 29.9602,31.2569 icon Bus_stop");
                session.Line("[map] marker 'Maadi Morning A' at 29.9742,31.2468 icon bus");
                // Green and blue share the bus's point. With the route's 8 points, 3 green and 6
                // blue put the bus at index 2, just as BusAt 7 gives 8 and 1 in the next test.
                session.Line("[map] line green through 3 points");
                session.Line("[map] line blue through 6 points");

                // The school is the second custom pin; its link is set inside Phone.Run, so
                // tapping its info window must open that address.
                Phone.Run(() => page.Descendants().OfType<CustomMap>().Single().CustomPins[1].Url = "https://school.example/");
                User.Marker("Nile Valley School");
                session.Line("[info] Nile Valley School | 12 Corniche El Nil, Maadi");
                User.InfoWindow();
                session.Line("[open] https://school.example/");
                session.Shows("LBL_EstDuration='2 mins' LBL_EstDistance='0.6 km' LBL_Location='Victoria Square' LBL_BusNum='B-12' LBL_Supervisor='Samir Adel'");

                // Each poll moves the bus marker on: first to 29.97,31.25, the same spot as the
                // student's marker, where the location label changes, and then one point further.
                session.Line("[map] marker 'Maadi Morning A' at 29.97,31.25 icon bus", 15);
                session.Shows("LBL_Location='Road 9, Maadi'");
                session.Line("[map] marker 'Maadi Morning A' at 29.9668,31.2521 icon bus", 15);
                User.Marker("Maadi Morning A");
                session.Line("[info] Maadi Morning A");

                User.Tap("SupervisorDialer_func");
                session.Line("[open] tel:01099887766");

                User.Tap("Riding_status_confirm");
                // Absence is checked at the service itself: the student's trip there must change
                // from Riding_status 1 to 0.
                session.Line("[alert] My child is absent today. | If your child is not going to school today please press OK | Ok / Cancel");
                session.Until(() => User.Screen().StartsWith("StudentList"));
                session.Until(() => session.Post("GetStudentTrip", new { SchoolID = "1", StudentID = "101" }).Contains("\"Riding_status\":0"));
            }
        }

        [Fact]
        public void BothMapsDrawTheWholeRouteGreenOnceTheBusReachesTheLastPoint()
        {
            // The world lambda sets the first course's BusAt to 7, the last index of its 8 points,
            // so green covers the whole route and blue keeps only the bus's point.
            using (var session = new Session(loggedIn: true, world: w => w["Courses"][0]["BusAt"] = 7))
            {
                var student = Phone.Run(() => ((List<Student>)User.Find<ListView>("studentListView").ItemsSource)[0]);
                User.Row("studentListView", 0);
                session.Shown<TripMap>();
                session.Line("[map] line green through 8 points");
                session.Line("[map] line blue through 1 points");

                var trip = Phone.Run(() => new TripData()).GetStudentCourse("1", "101").Result;
                Phone.Run(() => App.StudentListPage.Navigation.PushAsync(new ViewMap(trip, student)));
                session.Shown<ViewMap>();
                // The count reaches 2 only when ViewMap draws the same full green line that
                // TripMap drew.
                session.Until(() => session.Lines.Count(l => l == "[map] line green through 8 points") == 2);
            }
        }

        [Fact]
        public void ViewMapSlidingPanelShowsTripAndSupervisorDetailsAndConfirmsAbsence()
        {
            using (var session = new Session(loggedIn: true))
            {
                var student = Phone.Run(() => ((List<Student>)User.Find<ListView>("studentListView").ItemsSource)[0]);
                var trip = Phone.Run(() => new TripData()).GetStudentCourse("1", "101").Result;
                Phone.Run(() => App.StudentListPage.Navigation.PushAsync(new ViewMap(trip, student)));
                var page = session.Shown<ViewMap>();
                session.Line("[map] line green through 3 points");
                session.Shows("studentName='Youssef Omar 'Grade 3'' studentClass='2 mins 0.6 km . ");
                Assert.Equal("Victoria Square", Phone.Run(() => page.Title));

                var panel = page.FindByName<StackLayout>("DynamicPageView");
                var body = page.FindByName<StackLayout>("body");
                // The body's resting offset is read first, so the panel's slide up and its return
                // after Close_details can be compared against it.
                double rest = Phone.Run(() => body.TranslationY);
                User.Tap("Handle_Tapped_trips");
                session.Until(() => panel.Children.FirstOrDefault() is Trip_details details && details.FindByName<Label>("start_time").Text == "07:00" && body.TranslationY < rest);

                User.Tap("Handle_Tapped_supervisor");
                session.Until(() => panel.Children.FirstOrDefault() is SupervisorDetails details && details.FindByName<Label>("SupervisorName").Text == "Samir Adel");
                User.Tap("School_Dialer_func");
                session.Line("[open] tel:0225251234");

                User.Tap("Handle_Riding_Status");
                session.Until(() => panel.Children.FirstOrDefault() is Riding_Status);
                User.Tap("Riding_status_confirm");
                // ViewMap confirms with a single OK alert, unlike TripMap's OK and Cancel
                // question.
                session.Line("[alert] Confirm | Your request has been confirmed. | OK");
                session.Until(() => session.Post("GetStudentTrip", new { SchoolID = "1", StudentID = "101" }).Contains("\"Riding_status\":0"));

                User.Tap("Close_details");
                session.Until(() => body.TranslationY == rest);
            }
        }

        static Position[] PinPositions(Page page) => Phone.Run(() => page.Descendants().OfType<CustomMap>().Single().Pins.Select(p => p.Position).ToArray());

        [Fact]
        public void BothMapsReadCoordinatesInAnyLocaleKeepPollingThroughAnOutageAndTellWhenTheyCannotLoad()
        {
            // In de-DE the dot groups thousands, so reading "29.97" with the thread culture would
            // give 2997, which Position clamps to 90; the expected pins match only if the maps
            // parse coordinates without the thread culture.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var session = new Session(loggedIn: true))
                {
                    var student = Phone.Run(() => ((List<Student>)User.Find<ListView>("studentListView").ItemsSource)[0]);
                    var trip = Phone.Run(() => new TripData()).GetStudentCourse("1", "101").Result;
                    var expected = new[] { new Position(29.97, 31.25), new Position(29.9602, 31.2569), new Position(29.9742, 31.2468) };
                    User.Row("studentListView", 0);
                    var tripMap = session.Shown<TripMap>();
                    session.Line("[map] line blue through 6 points");
                    Assert.Equal(expected, PinPositions(tripMap));
                    User.Back();
                    session.Until(() => User.Screen().StartsWith("StudentList"));

                    Phone.Run(() => App.StudentListPage.Navigation.PushAsync(new ViewMap(trip, student)));
                    var viewMap = session.Shown<ViewMap>();
                    session.Until(() => session.Lines.Count(l => l == "[map] line blue through 6 points") == 2);
                    Assert.Equal(expected, PinPositions(viewMap));

                    // The service is away for one poll, then back on the same address.
                    session.Server.Stop();
                    System.Threading.Thread.Sleep(12000);
                    // The new service takes the old port and the session's world.json, so the app
                    // polls the same address; it starts from the file and not from the stopped
                    // service's in-memory changes.
                    var port = new Uri(session.Server.ServiceUrl).Port;
                    var again = new Server.Service(System.IO.Path.Combine(session.DataFolder, "world.json"), port);
                    again.Start();
                    // The markers logged so far are counted, so only a move after the restart
                    // proves that the maps kept polling through the failed request.
                    int moves = session.Lines.Count(l => l.StartsWith("[map] marker 'Maadi Morning A'"));
                    session.Until(() => session.Lines.Count(l => l.StartsWith("[map] marker 'Maadi Morning A'")) > moves, 15);

                    again.Stop();
                    Phone.Run(() => App.StudentListPage.Navigation.PushAsync(new TripMap(trip, student)));
                    // With the service gone, each new map shows an alert titled with its page name
                    // and an empty message.
                    session.Line("[alert] Trip Map | ");
                    Phone.Run(() => App.StudentListPage.Navigation.PushAsync(new ViewMap(trip, student)));
                    session.Line("[alert] View Map | ");
                }
            }
            finally
            {
                // DefaultThreadCurrentCulture is process-wide, so it is reset to null even when
                // the test fails, leaving later tests on the system culture.
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        /// <summary>
        /// Invokes a non-public instance method by name. An overloaded name throws
        /// AmbiguousMatchException, a missing one fails on a null reference, and errors thrown
        /// inside arrive wrapped in TargetInvocationException.
        /// </summary>
        static object Call(object page, string method, params object[] args) =>
            page.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, args);

        [Fact]
        public void BothMapsDecodePolylinesMeasureDistanceAndFindTheBusOnTheRoute()
        {
            using (var session = new Session(loggedIn: true))
            {
                var student = Phone.Run(() => ((List<Student>)User.Find<ListView>("studentListView").ItemsSource)[0]);
                var trip = Phone.Run(() => new TripData());
                foreach (var page in Phone.Run(() => new Page[] { new TripMap(trip, student), new ViewMap(trip, student) }))
                {
                    var points = (List<Position>)Call(page, "FnDecodePolylinePoints", "_p~iF~ps|U_ulLnnqC_mqNvxq`@");
                    Assert.Equal(new[] { new Position(38.5, -120.2), new Position(40.7, -120.95), new Position(43.252, -126.453) }, points);
                    // An empty string gives null, not an empty list.
                    Assert.Null(Call(page, "FnDecodePolylinePoints", ""));

                    // From the bus's start to the student's stop, the points differ by 0.0042° of
                    // latitude and 0.0032° of longitude. Near 30° north that is about 467 m and
                    // 308 m, roughly 559 m in all, inside 550 to 570.
                    var meters = (double)Call(page, "distance", 29.9742, 31.2468, 29.97, 31.25, 'K');
                    Assert.InRange(meters, 550, 570);

                    var route = new[] { new Position(29.9785, 31.2440), new Position(29.9742, 31.2468), new Position(29.9700, 31.2500), new Position(29.9668, 31.2521) };
                    // The bus sits about 30 m from the third route point, so index 2 is expected.
                    Assert.Equal(2, Call(page, "busOnRoadIndex", route, new Position(29.9698, 31.2502)));
                }
            }
        }
    }
}
