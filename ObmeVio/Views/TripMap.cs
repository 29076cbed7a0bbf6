/*
 * Shows one student's current trip on a map, but only when the student's tkvsbt006032 is true.
 * GetMapData builds the map once, fetching the route and adding student, school and bus pins in
 * that order, and then finds the route point nearest the bus. DrawBusPin then polls every 10 s and
 * replaces the third pin in place. The flag field ties polling to visibility: OnAppearing sets it
 * and starts the loop, and OnDisappearing clears it so the loop stops after its current wait. Each
 * bus position also refreshes the arrival, duration, distance and location labels through
 * UpdateTripTimeInfo.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using System.Net.Http;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Xml.Serialization;
using System.Net.Mail;
using Plugin.LocalNotifications;

using Application = Xamarin.Forms.Application;

using ObmeVio.Services;
using ObmeVio.Models;
using ObmeVio.Views;

namespace ObmeVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripMap : ContentPage
    {
        double movementDistance;
        Models.TripData TripData;
        Models.Student SelectedStudent;
        Models.CustomMap customMap;
        List<Position> SegmentPoints;
        List<Position> lstDecodedPoints;

        bool flag = true;


        Models.TripCurrentData trip = new TripCurrentData();
        Models.Course course = new Course();

        /// <summary>
        /// Keeps the map from being rebuilt when the page appears again; later appearances only
        /// restart polling.
        /// </summary>
        bool _firstAppearance = true;
        public TripMap(Models.TripData TripData, Models.Student SelectedStudent)
        {
            InitializeComponent();

            this.TripData = TripData;
            this.SelectedStudent = SelectedStudent;
        }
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
        protected override void OnAppearing()
        {
            Title = SelectedStudent.tkvsbt011002;
            LBL_Supervisor.Text = TripData.SupervisorName;
            LBL_BusNum.Text = TripData.BusNumber;

            if (SelectedStudent.tkvsbt006032)
            {
                if (_firstAppearance)
                {
                    _firstAppearance = false;
                    GetMapData();

                }
                flag = true;

                // Started on the main thread, so the loop's awaits resume there and it can change
                // pins and labels.
                Device.BeginInvokeOnMainThread(() => {
                    DrawBusPin();
                });
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            flag = false;
        }

        /// <summary>
        /// Any failure while fetching or parsing, including a missing SchoolLat, SchoolLong,
        /// SchoolName1 or SchoolAddress1 property, shows the exception message in an alert, and the
        /// map is then not added to the page.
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

                lstDecodedPoints = await TripData.GetTripPath(SelectedStudent.tkvsbt011000.ToString(), TripData.CourseID.ToString());

                customMap.RouteCoordinates.AddRange(lstDecodedPoints);// Add all the points of the route to the Polyline   

                // Coordinates are read with the invariant culture, so stored values need a dot as
                // decimal separator, as in "30.0444".
                CustomPin StudPin = new CustomPin
                {
                    Type = PinType.Place,
                    Position = new Position(double.Parse(SelectedStudent.tkvsbt011008, CultureInfo.InvariantCulture), double.Parse(SelectedStudent.tkvsbt011009, CultureInfo.InvariantCulture)),
                    Label = SelectedStudent.tkvsbt011002,
                    Address = SelectedStudent.tkvsbt011006,
                    Id = "Student" + SelectedStudent.tkvsbt011001
                };
                CustomPin SchoolPin = new CustomPin
                {
                    Type = PinType.SavedPin,
                    Position = new Position(double.Parse(Application.Current.Properties["SchoolLat"].ToString(), CultureInfo.InvariantCulture), double.Parse(Application.Current.Properties["SchoolLong"].ToString(), CultureInfo.InvariantCulture)),
                    Label = Application.Current.Properties["SchoolName1"].ToString(),
                    Address = Application.Current.Properties["SchoolAddress1"].ToString(),
                    Id = "School" + SelectedStudent.tkvsbt011000.ToString()
                };
                CustomPin BusPin = new CustomPin
                {
                    Type = PinType.Generic,
                    Position = new Position(double.Parse(TripData.LastLat, CultureInfo.InvariantCulture), double.Parse(TripData.lastLong, CultureInfo.InvariantCulture)),
                    Label = TripData.CourseName,
                    Id = "Course" + TripData.CourseID.ToString()
                };

                // The order student, school, bus matters: DrawBusPin replaces the bus pin by index
                // 2 in both Pins and CustomPins.
                customMap.CustomPins = new List<CustomPin> { StudPin, SchoolPin, BusPin };
                customMap.Pins.Add(StudPin);
                customMap.Pins.Add(SchoolPin);
                customMap.Pins.Add(BusPin);

                customMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                    new Position(double.Parse(TripData.LastLat, CultureInfo.InvariantCulture), double.Parse(TripData.lastLong, CultureInfo.InvariantCulture)), Distance.FromMeters(300)));

                // The index of the route point nearest the bus's last position, stored on the map.
                customMap.busOnRoadIndex = busOnRoadIndex(lstDecodedPoints.ToArray(), new Position(double.Parse(TripData.LastLat, CultureInfo.InvariantCulture), double.Parse(TripData.lastLong, CultureInfo.InvariantCulture)));
                main.Children.Add(customMap);

                UpdateTripTimeInfo(TripData.LastLat, TripData.lastLong);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Trip Map", ex.Message, "OK");
            }
            WaitingScreenOff();
        }
        private async void DrawBusPin()
        {
            try
            {
                while (flag)
                {
                    await Task.Delay(10000);

                    TripData objTripData = new TripData();
                    TripCurrentData objTripCurrentData = await objTripData.GetCurrentTripLoc(SelectedStudent.tkvsbt011000.ToString(), TripData.CourseID.ToString());

                    CustomPin BusPin = new CustomPin
                    {
                        Type = PinType.Generic,
                        Position = new Position(double.Parse(objTripCurrentData.LastLat, CultureInfo.InvariantCulture), double.Parse(objTripCurrentData.lastLong, CultureInfo.InvariantCulture)),
                        Label = TripData.CourseName,
                        Id = "Course" + TripData.CourseID.ToString()
                    };

                    // Index 2 holds the bus pin only because GetMapData added it third; if the
                    // pins are not there yet, this throws and the catch retries.
                    customMap.Pins.RemoveAt(2);
                    customMap.Pins.Add(BusPin);
                    customMap.CustomPins[2] = BusPin;

                    UpdateTripTimeInfo(objTripCurrentData.LastLat, objTripCurrentData.lastLong);
                }
            }
            catch
            {
                // Any failure restarts the loop while flag is true; the new call begins with its
                // own 10 s wait, so retries are spaced like normal rounds.
                if (flag) DrawBusPin();
            }
        }




        #region distance and calculation
        private async void UpdateTripTimeInfo(string LastLat, string lastLong)
        {
            string data;
            try
            {
                data = await TripData.GetRouteDuratinKM(LastLat, lastLong, SelectedStudent.tkvsbt011008, SelectedStudent.tkvsbt011009);
                var dataArr = data.Split('&');

                DateTime time;
                // Field 0 is seconds until arrival: with "600&a&b&c" at 2:15 PM the estimate reads
                // "02:25 PM". A reply with too few fields stops at the first missing one, and the
                // labels from there on keep their older values.
                time = DateTime.Now.AddSeconds(Double.Parse(dataArr[0], CultureInfo.InvariantCulture));
                LBL_EstTime.Text = time.ToString("hh:mm tt");
                LBL_EstDuration.Text = dataArr[1];
                LBL_EstDistance.Text = dataArr[2];
                LBL_Location.Text = dataArr[3];
            }
            catch
            { }
        }
        /// <summary>
        /// Linear scan for the route point closest to busPoint; on a tie the earlier index wins,
        /// since only a strictly smaller distance replaces the minimum. An empty array throws,
        /// which GetMapData's catch turns into an alert.
        /// </summary>
        private int busOnRoadIndex(Position[] arrayPosition, Position busPoint)
        {
            double min = distance(arrayPosition[0].Latitude, arrayPosition[0].Longitude, busPoint.Latitude, busPoint.Longitude, 'K');
            int minIDX = 0;
            for (int i = 1; i < arrayPosition.Length; i++)
            {
                double tmp_distance = distance(arrayPosition[i].Latitude, arrayPosition[i].Longitude, busPoint.Latitude, busPoint.Longitude, 'K');

                if (tmp_distance < min)
                {
                    min = tmp_distance;
                    minIDX = i;
                }
            }
            return minIDX;
        }
        /// <summary>
        /// Spherical law of cosines: the central angle in degrees times 60 gives nautical miles,
        /// times 1.1515 statute miles, then 'K' converts to kilometres, and the final factor of
        /// 1000 gives metres. Example: one degree of latitude apart on the same meridian gives
        /// 69.09 mi, 111.19 km, about 111,190 m.
        /// </summary>
        private double distance(double lat1, double lon1, double lat2, double lon2, char unit)
        {
            double theta = lon1 - lon2;
            double dist = Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2)) + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * Math.Cos(deg2rad(theta));
            dist = Math.Acos(dist);
            dist = rad2deg(dist);
            dist = dist * 60 * 1.1515;
            if (unit == 'K')
            {
                dist = dist * 1.609344;
            }
            else if (unit == 'N')
            {
                dist = dist * 0.8684;
            }
            dist = dist * 1000;
            return (dist);
        }
        private double deg2rad(double deg)
        {
            return (deg * Math.PI / 180.0);
        }
        private double rad2deg(double rad)
        {
            return (rad / Math.PI * 180.0);
        }
        #endregion
        #region decoding route path from google api 
        /// <summary>
        /// Each coordinate is a delta from the previous one, written as 5-bit chunks, low bits
        /// first, with each character being the chunk plus 63 and 32 added while more chunks
        /// follow; the totals are divided by 100000. Example: "A@" gives +1 for latitude and -1 for
        /// longitude, one point (0.00001, -0.00001). Null or empty input returns null.
        /// </summary>
        private List<Position> FnDecodePolylinePoints(string encodedPoints)
        {
            if (string.IsNullOrEmpty(encodedPoints))
            {
                return null;
            }
            List<Position> poly = new List<Position>();
            char[] polylinechars = encodedPoints.ToCharArray();
            int index = 0;
            int currentLat = 0;
            int currentLng = 0;
            while (index < polylinechars.Length)
            {
                int sum;
                int shifter;
                // Calculate next latitude
                {
                    int next5Bits;
                    sum = 0;
                    shifter = 0;
                    do
                    {
                        next5Bits = polylinechars[index++] - 63;
                        sum |= (next5Bits & 31) << shifter;
                        shifter += 5;
                    } while (next5Bits >= 32 && index < polylinechars.Length);

                    // A latitude that uses up the string has no longitude, so it is dropped; "A"
                    // alone yields an empty list.
                    if (index >= polylinechars.Length) break;

                    currentLat += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);
                }
                //calculate next longitude
                {
                    int num;
                    sum = 0;
                    shifter = 0;
                    do
                    {
                        num = polylinechars[index++] - 63;
                        sum |= (num & 31) << shifter;
                        shifter += 5;
                    } while (num >= 32 && index < polylinechars.Length);
                    // Here decoding stops only if the string ran out in the middle of a number; a
                    // longitude ending exactly at the end still yields its point.
                    if (index >= polylinechars.Length && num >= 32) break;
                    currentLng += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);
                }
                Position p = new Position(Convert.ToDouble(currentLat) / 100000.0, Convert.ToDouble(currentLng) / 100000.0);
                poly.Add(p);
            }
            return poly;
        }

        private void SupervisorDialer_func(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri($"tel:{TripData.MobileNumber}"));
        }

        /// <summary>
        /// Only OK records the status for this student and course and returns to the previous page;
        /// Cancel leaves everything as it was.
        /// </summary>
        async private void Riding_status_confirm(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("My child is absent today.", "If your child is not going to school today please press OK", "Ok", "Cancel");
            if (answer == true)
            {
                string StudID = SelectedStudent.tkvsbt011001.ToString();
                string CourseId = TripData.CourseID.ToString();
                TripData objTripData = new TripData();
                objTripData.Set_Riding_Status(StudID, CourseId);
                await Navigation.PopAsync();
            }
        }
        #endregion
    }
}
