/*
 * Shows the signed-in parent's students with a live ride status and opens a trip map for a tapped
 * child. OnAppearing fills the list either from a list passed to the constructor or from a server
 * lookup by the stored email account. The list is cached in application properties, and its rows
 * are then updated from trip data. On the first appearance, an endless 20-second poll is also
 * started to re-run that update. The students field, the list view's ItemsSource and the
 * popupIsOpen flag are the state shared between the handlers.
 */
using Newtonsoft.Json;
using Plugin.LocalNotifications;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ObmeVio.Models;
using ObmeVio.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObmeVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StudentList : ContentPage
    {

        /// <summary>
        /// List given to the constructor. It stays null with the parameterless constructor, so each
        /// fill fetches the students by email instead.
        /// </summary>
        private List<Student> studentsList;
        /// <summary>
        /// Class-wide values that Refresh sends with every student's device registration. They are
        /// read as they stand at the moment Refresh runs.
        /// </summary>
        public static string token, vid;
        public static int os;

        /// <summary>
        /// Set once the add-student popup has been pushed, so the back button closes the popup
        /// instead of asking to exit.
        /// </summary>
        private bool popupIsOpen;

        /// <summary>
        /// Localized labels, resolved once when the page is created, with the culture held by
        /// LocalizationExtension.Ci; they are used by the exit confirmation dialog.
        /// </summary>
        private string yes = App.resmgr.GetString("yes", ObmeVio.Extensions.LocalizationExtension.Ci);
        private string no = App.resmgr.GetString("No", ObmeVio.Extensions.LocalizationExtension.Ci);
        private string exitapp = App.resmgr.GetString("exitapp", ObmeVio.Extensions.LocalizationExtension.Ci);

        public StudentList()
        {
            InitializeComponent();
            Title= App.resmgr.GetString("Home", ObmeVio.Extensions.LocalizationExtension.Ci);
        }


        public StudentList(List<Student> studentsList)
        {
            InitializeComponent();
            this.studentsList = studentsList; 
            Title = App.resmgr.GetString("Home", ObmeVio.Extensions.LocalizationExtension.Ci);
        }

        /// <summary>
        /// Shows the overlay and spinner; fillStudentListView and the tap handler bracket their
        /// async work with this pair.
        /// </summary>
        void WaitingScreenOn()
        {
            actIndBackground.IsVisible = true;
            actInd.IsVisible = true;
            actInd.IsRunning = true;
        }
        void WaitingScreenOff()
        {
            actIndBackground.IsVisible = false;
            actInd.IsVisible = false;
            actInd.IsRunning = false;
        }

        /// <summary>
        /// Resets the popup flag because any popup is gone once the page reappears, then fills the
        /// list each time the page is shown.
        /// </summary>
        protected override void OnAppearing()
        { 

            popupIsOpen = false;

            fillStudentListView(studentsList);

            // The "firstAppearance" property is stored as a string and flipped to "false" here.
            // This means later appearances, or a return from TripMap, never start a second polling
            // loop.
            if (Boolean.Parse(Application.Current.Properties["firstAppearance"].ToString()))
            {
                Application.Current.Properties["firstAppearance"] = "false";
                Device.BeginInvokeOnMainThread(() =>
                {
                    PollStudentStatuses();
                });
            }
        }


        /// <summary>
        /// Async void, so callers continue at its first await and cannot observe its completion or
        /// its errors. Any failure leaves the view with no items.
        /// </summary>
        public async void fillStudentListView(List<Student> studentsList)
        {
            WaitingScreenOn();
            try
            {
                List<Student> students = null;
                // students is still null here, so this clears the view before loading.
                studentListView.ItemsSource = students;

                if (studentsList != null)
                    students = studentsList;
                else
                {
                    Student student = new Student();
                    students = await student.getListOfStudent(Application.Current.Properties["EmailAccount"].ToString());
                }

                // The save is async void and not awaited, so the cache write can finish after the
                // list is already shown.
                saveStudentsListInSharedPrefference(students);
                // Select has side effects and ToList forces them to run. Every student starts as
                // "At Home" before updateStudentStatus refines the statuses from trip data.
                students.Select(c => { c.studentStatus = "At Home"; c.studentStatusColor = "#f45e41"; return c; }).ToList();

                studentListView.ItemsSource = students;

                //call the update functions
                updateStudentStatus(students);
            }
            catch (Exception)
            {
                studentListView.ItemsSource = null;
            }
            WaitingScreenOff();
        }

        public async void saveStudentsListInSharedPrefference(List<Student> studentsList)
        {
            try
            {
                string myStudentsList = JsonConvert.SerializeObject(studentsList);
                Application.Current.Properties["studentsList"] = myStudentsList;
                await Application.Current.SavePropertiesAsync();

            }
            catch (Exception)
            {
                //no internet or no sharedPreference
            }
        }

        /// <summary>
        /// Works on the list bound to the view, not on its parameter, so it sees whatever the last
        /// fill or update bound there. The results are made visible by binding a new list at the
        /// end. Any exception is swallowed, so a failed trip call leaves the displayed list as it
        /// was.
        /// </summary>
        public async void updateStudentStatus(List<Student> studentsList)
        {
            try
            {
                var ns = new NotificationSettings();
                TripData TripDataServices = new TripData();

                List<Student> students = (studentListView.ItemsSource as List<Student>);
                Student[] studentsArray = students.ToArray();

                if (studentsArray != null)
                {
                    for (var i = 0; i < studentsArray.Length; i++)
                    {
                        // Only students whose tkvsbt011042 date is today or later get a trip
                        // lookup. Others keep their current status, and the tap handler answers
                        // them with the non-payment alert.
                        if (studentsArray[i].tkvsbt011042 != null)
                        {
                            if (((DateTime)studentsArray[i].tkvsbt011042).Date >= DateTime.Now.Date)
                            {
                                // tkvsbt011000 and tkvsbt011001 are passed to the trip service as
                                // the school id and student id.
                                string School_id = studentsArray[i].tkvsbt011000.ToString();
                                string Student_id = studentsArray[i].tkvsbt011001.ToString();

                                // Trips are awaited one student at a time, so the update takes as
                                // long as all the calls together.
                                var currentTrip = (await TripDataServices.GetStudentTrip(School_id, Student_id));

                                if (currentTrip == null)
                                {
                                    studentsArray[i].studentStatus = "At Home";
                                    studentsArray[i].studentStatusColor = "#f45e41";
                                }
                                else
                                {
                                    // A Riding_status of 0 falls through every branch, so the
                                    // student keeps the status already set.
                                    if (currentTrip.Riding_status != 0)
                                    {
                                        if (!currentTrip.IsFinished)
                                        {
                                            if (!currentTrip.CourseDirection)//coming TO school //
                                            {
                                                // Topic names are built by concatenation. For
                                                // example, CourseID 7 and school 3 give "tid7scid3",
                                                // and adding student 12 gives "tid7scid3sid12".
                                                DependencyService.Get<IAccountsService>().SetTopic("tid" + currentTrip.CourseID + "scid" + School_id);

                                                if (currentTrip.Riding_status == 1)//riding, Wait=0
                                                {
                                                    studentsArray[i].studentStatus = "On Bus";
                                                    studentsArray[i].studentStatusColor = "#5ff442";
                                                }
                                                else//not riding, Wait=0
                                                {
                                                    studentsArray[i].studentStatus = "At Home";
                                                    studentsArray[i].studentStatusColor = "#f45e41";
                                                    DependencyService.Get<IAccountsService>().SetTopic("tid" + currentTrip.CourseID + "scid" + School_id + "sid" + Student_id);
                                                }
                                            }
                                            else
                                            {//Leave school//
                                                DependencyService.Get<IAccountsService>().SetTopic("tid" + currentTrip.CourseID + "scid" + School_id);

                                                // On the trip away from school a child riding (status
                                                // 1) with an empty LeavingTime is still on the bus,
                                                // and only then is the per-student topic subscribed.
                                                if (currentTrip.Riding_status == 1 && currentTrip.LeavingTime == "")
                                                {
                                                    studentsArray[i].studentStatus = "On Bus";
                                                    studentsArray[i].studentStatusColor = "#5ff442";
                                                    DependencyService.Get<IAccountsService>().SetTopic("tid" + currentTrip.CourseID + "scid" + School_id + "sid" + Student_id);
                                                }
                                                else
                                                {
                                                    studentsArray[i].studentStatus = "At Home";
                                                    // This "At Home" uses a different colour from the
                                                    // other "At Home" cases, so the leaving-school case
                                                    // can be told apart in the list.
                                                    studentsArray[i].studentStatusColor = "#f1f441";
                                                }
                                            }
                                        }
                                        else //is finshed//
                                        {
                                            if (!currentTrip.CourseDirection)
                                            {
                                                DependencyService.Get<IAccountsService>().SetTopic("tid" + currentTrip.CourseID + "scid" + School_id);
                                                if (currentTrip.Riding_status == 1)
                                                {
                                                    studentsArray[i].studentStatus = "At School";
                                                    studentsArray[i].studentStatusColor = "#f1f441";
                                                }
                                                else
                                                {
                                                    studentsArray[i].studentStatus = "At Home";
                                                    studentsArray[i].studentStatusColor = "#f45e41";
                                                }
                                            }
                                            else
                                            {
                                                // A finished trip away from school sets the status
                                                // without subscribing any topic.
                                                studentsArray[i].studentStatus = "At Home";
                                                studentsArray[i].studentStatusColor = "#f45e41";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // A new list instance is bound so the view rebinds and shows the changed
                    // statuses.
                    studentListView.ItemsSource = studentsArray.ToList();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Started only once per app run by OnAppearing, and loops for the life of the page. Each
        /// pass waits 20 seconds, refreshes the statuses, and reloads the whole list if the view
        /// has lost its items.
        /// </summary>
        async void PollStudentStatuses()
        {

                while (true)
                {

                    try
                    {
                        await Task.Delay(20000);
                        var students = (studentListView.ItemsSource as List<Student>);

                        // updateStudentStatus catches its own errors and is not awaited, so the
                        // catch below mostly sees failures from the reload path and the view
                        // access.
                        updateStudentStatus(students);

                        if (studentListView.ItemsSource == null)
                        {
                            WaitingScreenOn();
                            // fillStudentListView turns its own waiting screen on and off. The
                            // surrounding pair hides the screen as soon as the fill reaches its
                            // first await.
                            fillStudentListView(studentsList);
                            WaitingScreenOff();
                        }

                    }
                    catch (Exception)
                    {
                        WaitingScreenOn();
                        if (studentListView.ItemsSource == null)
                            fillStudentListView(studentsList);
                        await DisplayAlert("Error!", "Connection Error", "OK");
                        WaitingScreenOff();
                    }
                }
            
        }

        /// <summary>
        /// A tap is refused with an alert when tkvsbt011042 is missing or before today. Otherwise,
        /// GetStudentCourse decides the outcome: no course gives "no trip", a Riding_status of 0
        /// gives "absent", and anything else opens TripMap with the course and student.
        /// </summary>
        public async void studentListViewClicked(object sender, ItemTappedEventArgs e)
        {
            WaitingScreenOn();
            try
            {
                Student selectedStudent = (Student)e.Item;
                if (selectedStudent.tkvsbt011042 == null || (selectedStudent.tkvsbt011042).Value.Date < DateTime.Now.Date)
                    await DisplayAlert("Non Payment Message!", "Sorry service is not available for non-payment.", "OK");
                else
                {
                    string School_id = selectedStudent.tkvsbt011000.ToString();
                    string Student_id = selectedStudent.tkvsbt011001.ToString();

                    TripData TripDataServices = new TripData();
                    var currentTrip = await TripDataServices.GetStudentCourse(School_id, Student_id);
                    if (currentTrip != null)
                    {
                        if (currentTrip.Riding_status == 0)
                            await DisplayAlert("Sorry!", "Your child is absent today.", "OK");
                        else await Navigation.PushAsync(new TripMap(currentTrip, selectedStudent));
                    }
                    else
                        await DisplayAlert("no!", "There is no trip.", "OK");

                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Student List", ex.Message, "OK");
            }
            WaitingScreenOff();
        }
         
        /// <summary>
        /// The page passes itself to the popup. The flag is set only after the push succeeds, so a
        /// failed push leaves back-button handling unchanged.
        /// </summary>
        public async void addStudentClicked(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.Instance.PushAsync(new StudentCodePopup(this));
                popupIsOpen = true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Nav", ex.Message, "OK");
            }
        }
          
        /// <summary>
        /// Shows the list (null reloads it) and registers the device token for each child it holds.
        /// </summary>
        public async void Refresh(List<Student> studentsList)
        {
            // The fill is started without waiting, so the token registration runs alongside the
            // list load.
            ApiServices aps = new ApiServices();

            fillStudentListView(studentsList);

            popupIsOpen = false;

            // A null list reloads from the server but registers no tokens. Each registration is
            // awaited in turn on a worker thread, with true and the static vid, token and os
            // values.
            foreach (Student student in studentsList ?? new List<Student>())
            {
                await Task.Run(() => aps.SendTokenToServer(student.tkvsbt011001, student.tkvsbt011000, StudentList.vid, StudentList.token, true, StudentList.os));

            }


        }

        /// <summary>
        /// Always returns true, so this page is never popped by the back button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (popupIsOpen)
            {
                try
                {
                    // The popup removal is not awaited. The flag is cleared and the press is
                    // consumed right away.
                    PopupNavigation.Instance.PopAsync();
                    popupIsOpen = false;
                    return true;
                }
                catch (Exception ex)
                {
                    return base.OnBackButtonPressed();
                }
            }
            else
            {
                // The dialog is async, so it is shown on the main thread while the method returns
                // immediately. If the user confirms, the properties are saved before the process
                // is killed, so the latest cached values persist.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert("Exit page", exitapp, yes, no))
                    {
                        base.OnBackButtonPressed();
                        await Application.Current.SavePropertiesAsync();
                        Process.GetCurrentProcess().Kill();
                    }
                });
            }
            return true; // if false it pop the last page.
        }


    }


}
