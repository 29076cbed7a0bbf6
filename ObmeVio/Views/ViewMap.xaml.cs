/*
 * Shows a map of one student's bus trip, with a route line, pins for the student, the school and
 * the bus, and a bottom sheet with three detail tabs. The constructor only stores the trip and
 * student. OnAppearing builds the map once through GetMapData and then starts DrawBusPin, which
 * every ten seconds fetches the bus location, replaces the bus pin and refreshes the arrival text
 * through UpdateTripTimeInfo; OnDisappearing clears flag to end that loop. OnSizeAllocated sets
 * movementDistance, which the tab handlers and Close_details use to tell whether the sheet is
 * collapsed. busOnRoadIndex and distance find the route point nearest the bus.
 */
using System;
using ObmeVio.Views.ContentViews;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using ObmeVio.Models;
using System.Net.Http;
using Newtonsoft.Json;
using System.Linq;
using System.Globalization;

namespace ObmeVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewMap : ContentPage
    {
        /// <summary>
        /// Keeps the DrawBusPin loop running while true; OnAppearing sets it and OnDisappearing
        /// clears it.
        /// </summary>
        bool flag = true;
        /// <summary>
        /// TranslationY of the body when the sheet is collapsed, so only AboveLayout shows; set on
        /// every size change.
        /// </summary>
        double movementDistance;


        TripData TripData;
        Student SelectedStudent;

        TripCurrentData trip = new TripCurrentData();
        /// <summary>
        /// Supplies the route points for the trip through GetCourseSegment.
        /// </summary>
        Course course = new Course();
        /// <summary>
        /// Built once in GetMapData; DrawBusPin edits its pins in place on later polls.
        /// </summary>
        CustomMap customMap;
        List<Position> SegmentPoints;
        /// <summary>
        /// Route points for this student and course, kept after the map is built.
        /// </summary>
        List<Position> lstDecodedPoints;



        public ViewMap(TripData TripData, Student SelectedStudent)
        {
            InitializeComponent();

            this.TripData = TripData;
            this.SelectedStudent = SelectedStudent;
            
            
            viewmap_stacklayout.IsVisible = false;
        }
        /// <summary>
        /// Keeps GetMapData to the first OnAppearing, so returning to the page does not add a
        /// second map.
        /// </summary>
        bool _firstAppearance = true;

        /// <summary>
        /// Shows the overlay and spinner that cover the page while GetMapData loads;
        /// WaitingScreenOff hides both again.
        /// </summary>
        private void WaitingScreenOn()
        {
           
            actIndBackground.IsVisible = true;
            actInd.IsVisible = true;
            actInd.IsRunning = true;

        }


        private void WaitingScreenOff()
        {
            actIndBackground.IsVisible = false;
            actInd.IsVisible = false;
            actInd.IsRunning = false;

        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            body.TranslationY = 0;
            // Example: a page height of 800 with AboveLayout 120 high pushes the body down by 680,
            // leaving only the top strip in view.
            movementDistance = height - AboveLayout.Height;
            body.TranslationY = movementDistance;

        }

        private async void Handle_Tapped_trips(object sender, EventArgs e)
        {
       
            // Only one panel is shown at a time; DrawBusPin relies on the first child being the
            // panel on show.
            DynamicPageView.Children.Clear();


            DynamicPageView.Children.Add(new Trip_details(TripData, SelectedStudent));
            viewmap_stacklayout.IsVisible = true;

            // The chosen tab gets the accent color at full opacity and the other two are dimmed to
            // 0.3; the supervisor and riding-status handlers follow the same pattern.
            first.TextColor = Color.FromHex("#2377A3");
            first.Opacity = 1;
            second.Opacity = 0.3;
            second.TextColor = Color.Black;
            third.Opacity = 0.3;
            third.TextColor = Color.Black;

            var availableSizeHeight = Main.Height;
            var current = body.TranslationY;

            // Exact equality means the sheet only slides up when it sits at the collapsed
            // position; if it is already raised, only the panel changes.
            if (body.TranslationY == movementDistance)
            {
                // Example: Main.Height 800 and a collapsed offset of 680 give (800 − 680) / 2 =
                // 60, so the sheet rises to 60 from the top.
                var updatedHeight = (availableSizeHeight - current) / 2;

                await body.TranslateTo(0, updatedHeight, 100, Easing.SinInOut);
                
            }
            

        }

        private async void Handle_Tapped_supervisor(object sender, EventArgs e)
        {
            viewmap_stacklayout.IsVisible = true;
            DynamicPageView.Children.Clear();

            DynamicPageView.Children.Add(new SupervisorDetails(TripData, SelectedStudent));

            first.Opacity = 0.3;
            first.TextColor = Color.Black;

            second.TextColor = Color.FromHex("#2377A3");
            second.Opacity = 1;
            third.Opacity = 0.3;
            third.TextColor = Color.Black;

            var availableSizeHeight = Main.Height;
            var current = body.TranslationY;

            if (body.TranslationY == movementDistance)
            {
                var updatedHeight = (availableSizeHeight - current) / 2;

                await body.TranslateTo(0, updatedHeight, 100, Easing.SinInOut);
            }
        }

        private async void Handle_Riding_Status(object sender, EventArgs e)
        {
            viewmap_stacklayout.IsVisible = true;
            DynamicPageView.Children.Clear();

            DynamicPageView.Children.Add(new Riding_Status(TripData, SelectedStudent));

            first.Opacity = 0.3;
            first.TextColor = Color.Black;
            second.Opacity = 0.3;
            second.TextColor = Color.Black;

            third.TextColor = Color.FromHex("#2377A3");
            third.Opacity = 1;

            var availableSizeHeight = Main.Height;
            var current = body.TranslationY;

            if (body.TranslationY == movementDistance)
            {
                var updatedHeight = (availableSizeHeight - current) / 2;

                await body.TranslateTo(0, updatedHeight, 100, Easing.SinInOut);
            }
        }

        private async void Close_details(object sender, EventArgs e)
        {
            // The slide-down is awaited before the panel is hidden, so the content stays visible
            // while it moves; all three tabs then return to black at full opacity.
            await body.TranslateTo(0, movementDistance, 100, Easing.SinInOut);
            viewmap_stacklayout.IsVisible = false;

            first.TextColor = Color.Black;
            first.Opacity = 1;

            second.TextColor = Color.Black;
            second.Opacity = 1;

            third.TextColor = Color.Black;
            third.Opacity = 1;
        }

        /// <summary>
        /// async void: callers cannot await it, and the waiting overlay is what covers the load.
        /// Any failure, such as a missing Application property or an unparsable coordinate, leaves
        /// the map off the page and is shown in an alert.
        /// </summary>
        public async void GetMapData()
        {
            WaitingScreenOn();

            try
            {       
                customMap = new CustomMap
                {

                    MapType = MapType.Street,
                    WidthRequest = App.ScreenWidth,
                    HeightRequest = App.ScreenHeight,
                    IsShowingUser = true
                };


                // The student key and the course ID select the route; the points become the map's
                // route line.
                lstDecodedPoints = await course.GetCourseSegment(SelectedStudent.tkvsbt011000.ToString(), TripData.CourseID.ToString());
                customMap.RouteCoordinates.AddRange(lstDecodedPoints);

                // Student coordinates are parsed with the invariant culture, so they must use a
                // dot as the decimal separator whatever the device locale.
                var StudentPin = new CustomPin
                {
                    Type = PinType.SavedPin,
                    Position = new Position(double.Parse(SelectedStudent.tkvsbt011008, CultureInfo.InvariantCulture), double.Parse(SelectedStudent.tkvsbt011009, CultureInfo.InvariantCulture)),
                    Label = SelectedStudent.tkvsbt011002,
                    Id = "Student" + SelectedStudent.tkvsbt011001
                };


                // School position and name come from the Application properties; a missing key
                // throws and ends in the alert.
                var SchoolPin = new CustomPin
                {
                    Type = PinType.Place,
                    Position = new Position(double.Parse(Application.Current.Properties["SchoolLat"].ToString(), CultureInfo.InvariantCulture), double.Parse(Application.Current.Properties["SchoolLong"].ToString(), CultureInfo.InvariantCulture)),
                    Label = Application.Current.Properties["SchoolName1"].ToString(),
                    Id = "School" + SelectedStudent.tkvsbt011000.ToString()
                };

                var CoursePin = new CustomPin
                {
                    Type = PinType.Generic,
                    Position = new Position(double.Parse(TripData.LastLat, CultureInfo.InvariantCulture), double.Parse(TripData.lastLong, CultureInfo.InvariantCulture)),
                    Label = TripData.CourseName,
                    Id = "Course" + TripData.CourseID.ToString()
                };

                customMap.CustomPins = new List<CustomPin> { StudentPin, SchoolPin, CoursePin };

                customMap.Pins.Add(StudentPin);
                customMap.Pins.Add(SchoolPin);
                customMap.Pins.Add(CoursePin);

                // Centers the view on the last known bus position with a 300 m radius.
                customMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(double.Parse(TripData.LastLat, CultureInfo.InvariantCulture), double.Parse(TripData.lastLong, CultureInfo.InvariantCulture)), Distance.FromMeters(300)));


                // Stores the index of the route point nearest the bus on the map; an empty route
                // makes busOnRoadIndex throw.
                customMap.busOnRoadIndex = busOnRoadIndex(lstDecodedPoints.ToArray(), new Position(double.Parse(TripData.LastLat, CultureInfo.InvariantCulture), double.Parse(TripData.lastLong, CultureInfo.InvariantCulture)));
                main.Children.Add(customMap);

                UpdateTripTimeInfo(TripData.LastLat, TripData.lastLong);
            }
            catch (Exception ex)
            {
                await DisplayAlert("View Map", ex.Message, "OK");
            }


            WaitingScreenOff();
        }

        protected override void OnAppearing()
        {
            // Shows the student's name followed by a second student value in single quotes.
            studentName.Text = SelectedStudent.tkvsbt011002 + " '" + SelectedStudent.tkvsbt013003 + "'";
            // The map and its pins are built once. Each later appearance only restarts polling,
            // and flag must be set true again before DrawBusPin runs.
            if (_firstAppearance)
            {
                _firstAppearance = false;
                GetMapData();
            }

            flag = true;
            // Queued on the main thread so the pin and label changes in the loop happen there.
            // GetMapData is not awaited, so the loop's first ten-second wait is what usually gives
            // the map time to be built.
            Device.BeginInvokeOnMainThread(() =>
            {
                DrawBusPin();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The loop tests flag only at the top, so a poll already past its delay still finishes
            // that pass.
            flag = false;
        }

        private async void DrawBusPin()
        {
         
            try
            {
                while (flag == true)
                {

                    // Polling waits first, so the first bus refresh lands ten seconds after the
                    // page appears. The loop stops only when flag is false, which OnDisappearing
                    // sets; after an exception it starts again while the page shows.
                    await Task.Delay(10000);

                    // The panel is identified by the text of its ToString. Only the trip-details
                    // panel is rebuilt each cycle; the supervisor and riding-status panels are
                    // left as they are.
                    var shownPanel = DynamicPageView.Children.FirstOrDefault();

                    if (shownPanel != null && shownPanel.ToString().Contains("Trip_details"))
                    {
                        DynamicPageView.Children.Clear();
                        DynamicPageView.Children.Add(new Trip_details(TripData, SelectedStudent));
                    }




                    var tripdata = new TripData();
                    // A new TripData is used only to fetch the latest location; the stored
                    // TripData keeps its original coordinates.
                    var data = await tripdata.GetCurrentTripLoc(SelectedStudent.tkvsbt011000.ToString(), TripData.CourseID.ToString());

                    var CoursePin = new CustomPin
                    {
                        Type = PinType.Generic,
                        Position = new Position(double.Parse(data.LastLat, CultureInfo.InvariantCulture), double.Parse(data.lastLong, CultureInfo.InvariantCulture)),
                        Label = TripData.CourseName,
                        Id = "Course" + TripData.CourseID.ToString()
                    };

                    // Removes by position, not by Id: this assumes the bus pin is still the third
                    // pin, as GetMapData added it after the student and school pins. If GetMapData
                    // has not added the pins, this throws and polling starts again.
                    customMap.Pins.RemoveAt(2);
                    customMap.Pins.Add(CoursePin);
                    // Keeps CustomPins index 2 pointing at the same pin object that was just added
                    // to Pins.
                    customMap.CustomPins[2] = CoursePin;



                    UpdateTripTimeInfo(data.LastLat, data.lastLong);

                }
            }
            catch
            {
                if (flag) DrawBusPin();
            }
        }

        private async void UpdateTripTimeInfo(string LastLat, string lastLong)
        {
            try
            {
                // The reply is read as '&'-separated fields: field 0 is seconds to arrival, fields
                // 1 and 2 are shown together, and field 3 becomes the page title.
                var RouteDuratinKM = await TripData.GetRouteDuratinKM(LastLat, lastLong, SelectedStudent.tkvsbt011008, SelectedStudent.tkvsbt011009);

                var lstRouteDuratinKM = RouteDuratinKM.Split('&');

                var result = lstRouteDuratinKM[0];

                var timeinsec = double.Parse(result, CultureInfo.InvariantCulture);

                // Example: a reply starting with "600" gives an ETA ten minutes from now, shown in
                // 12-hour "hh:mm" form.
                var ETA = DateTime.Now.AddSeconds(timeinsec);


                studentClass.Text = lstRouteDuratinKM[1] + ' ' + lstRouteDuratinKM[2] + " . " + ETA.ToString("hh:mm");
                Title = lstRouteDuratinKM[3];

            }
            catch
            {
            }
        }

        /// <summary>
        /// Linear scan for the route point closest to the bus. Ties keep the earlier index, because
        /// the test is strict. Example: distances of 500, 120 and 300 m return 1. The array must
        /// hold at least one point.
        /// </summary>
        private int busOnRoadIndex(Position[] arrayPosition, Position busPoint)
        {
            double distance_point_1 = distance(arrayPosition[0].Latitude, arrayPosition[0].Longitude, busPoint.Latitude, busPoint.Longitude, 'K');
            int indexTemp = 0;
            for (int i = 1; i < arrayPosition.Length; i++)
            {
                double distance_point_2 = distance(arrayPosition[i].Latitude, arrayPosition[i].Longitude, busPoint.Latitude, busPoint.Longitude, 'K');
                if (distance_point_2 < distance_point_1)
                {
                    distance_point_1 = distance_point_2;
                    indexTemp = i;
                }
            }

            return indexTemp;
        }

        private double distance(double lat1, double lon1, double lat2, double lon2, char unit)
        {

            double theta = lon1 - lon2;
            // Spherical law of cosines: the result after Acos is the central angle between the two
            // points in radians.
            double dist = Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2)) + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * Math.Cos(deg2rad(theta));
            dist = Math.Acos(dist);

            dist = rad2deg(dist);

            // Converts the angle in degrees to statute miles: 60 nautical miles per degree, at
            // 1.1515 statute miles each.
            dist = dist * 60 * 1.1515;


            if (unit == 'K')
            {
                // With 'K' the value is in kilometres, so the final multiply by 1000 gives meters.
                // Example: one degree of longitude along the equator gives about 69.09 miles,
                // 111.19 km, or 111189 m.
                dist = dist * 1.609344;
            }
            else if (unit == 'N')
            {
                // 'N' converts statute miles to nautical miles; any other character leaves the
                // value in miles before the multiply by 1000.
                dist = dist * 0.8684;
            }

            return dist * 1000; //in Meters;
        }

        private double deg2rad(double deg)
        {
            return (deg * Math.PI / 180.0);
        }

        private double rad2deg(double rad)
        {
            return (rad / Math.PI * 180.0);
        }

        /// <summary>
        /// Decodes the encoded-polyline format. Each character minus 63 gives five data bits plus a
        /// continuation bit (32). Values are zigzag signed and scaled by 100000, and each one is a
        /// delta from the previous point.
        /// </summary>
        private List<Position> FnDecodePolylinePoints(string encodedPoints)
        {
            // Null or empty input returns null, not an empty list.
            if (string.IsNullOrEmpty(encodedPoints))
                return null;
            var poly = new List<Position>();
            char[] polylinechars = encodedPoints.ToCharArray();
            int index = 0;

            int currentLat = 0;
            int currentLng = 0;
            int next5bits;

            while (index < polylinechars.Length)
            {
                int sum = 0;
                int shifter = 0;
                do
                {
                    next5bits = polylinechars[index++] - 63;
                    // Chunks are stacked low bits first, five at a time. Example: 'A' (65) gives 2
                    // with no continuation, so sum is 2; its low bit is 0, so the delta is +1, or
                    // 0.00001 degrees.
                    sum |= (next5bits & 31) << shifter;
                    shifter += 5;
                } while (next5bits >= 32 && index < polylinechars.Length);

                // Stops when the latitude used up the input, so a point with no longitude is never
                // added.
                if (index >= polylinechars.Length)
                    break;

                currentLat += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                sum = 0;
                shifter = 0;
                do
                {
                    next5bits = polylinechars[index++] - 63;
                    sum |= (next5bits & 31) << shifter;
                    shifter += 5;
                } while (next5bits >= 32 && index < polylinechars.Length);

                // Stops only if the longitude ran out while its continuation bit was still set.
                if (index >= polylinechars.Length && next5bits >= 32)
                    break;

                currentLng += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);


                // The running integer totals are degrees times 100000, so dividing gives decimal
                // degrees.
                Position p = new Position(Convert.ToDouble(currentLat) / 100000.0, Convert.ToDouble(currentLng) / 100000.0);
                poly.Add(p);
            }



            return poly;
        }
    }
}
