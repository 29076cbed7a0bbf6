/*
 * Calls the app's notification and alarm code directly on the phone thread, using the trip of the
 * first listed child. The tests check the notifications and scheduled alarms that the phone
 * prints. Settings are changed by writing fields of the Student object held by the student list.
 * Duplicates are judged by counting printed lines after a short pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Device;
using Newtonsoft.Json.Linq;
using ObmeVio.Models;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace ObmeVio.Tests
{
    public class NotificationTests
    {
        /// <summary>
        /// Takes the first student shown in the list and fetches trip data for course "1" and
        /// student "101". The TripData object is built on the phone thread, but its call is waited
        /// on from the test thread.
        /// </summary>
        static (TripData trip, Student student) TripOfFirstChild(Session session)
        {
            var student = Phone.Run(() => ((List<Student>)User.Find<ListView>("studentListView").ItemsSource)[0]);
            var trip = Phone.Run(() => new TripData()).GetStudentTrip("1", "101").Result;
            return (trip, student);
        }

        /// <summary>
        /// Counts only the lines printed since this session began, so output from earlier tests is
        /// not counted.
        /// </summary>
        static int Count(Session session, string text) => session.Lines.Count(l => l.Contains(text));

        [Fact]
        public void PickUpNotificationComesOncePerCourseADayWithinTheChosenMinutes()
        {
            using (var session = new Session(loggedIn: true))
            {
                var (trip, student) = TripOfFirstChild(session);
                var settings = new NotificationSettings();
                // With a count of 0 minutes, the approach alert becomes an arrival alert and no
                // Pick up line is sent.
                student.tkvsbt011040 = 0;
                Phone.Run(() => settings.pickUpNotification(trip, student));
                session.Line("[notification] Bus arrival |  Dear Parent , Youssef Omar's bus has just arrived.");
                Assert.Equal(0, Count(session, "Pick up |"));

                student.tkvsbt011040 = 10;
                // With 10 minutes, the approach alert goes out twice: once under Pick up and once
                // under the course name.
                Phone.Run(() => settings.pickUpNotification(trip, student));
                session.Line("[notification] Pick up | Dear Parent , Bus is approching for picking Youssef Omar up in 1 Min.");
                session.Line("[notification] Maadi Morning A | Dear Parent , Bus is approching for picking Youssef Omar up in 1 Min.");
                // A second call on the same day must not repeat the alert. The pause lets any late
                // duplicate print before the lines are counted.
                Phone.Run(() => settings.pickUpNotification(trip, student));
                Phone.Run(() => settings.pickedUpNotification(trip, student));
                System.Threading.Thread.Sleep(500);
                Assert.Equal(1, Count(session, "Pick up |"));
                // The only arrival line is still the one from the 0-minute call.
                Assert.Equal(1, Count(session, "Bus arrival |"));
                session.Line("[notification] Maadi Morning A |  Dear Parent , your Child Youssef Omar has boarded the bus.");
                Assert.Equal(1, Count(session, "has boarded the bus"));
                // One key a date, so the same weekday later in the month alerts again.
                Assert.Equal("true", session.Property("PickupNotificationCode7" + DateTime.Now.ToString("ddMMMyyyy") + "101"));
            }
        }

        [Fact]
        public void TripNotificationsFollowTheirSwitches()
        {
            using (var session = new Session(loggedIn: true))
            {
                // Nothing here changes the switches, so each alert follows the settings the
                // student record came with.
                var (trip, student) = TripOfFirstChild(session);
                var settings = new NotificationSettings();
                Phone.Run(() =>
                {
                    settings.pickedUpNotification(trip, student);
                    settings.startMorningTripNotification(trip, student);
                    settings.startAfternoonTripNotification(trip, student);
                    settings.endTripNotification(trip, student);
                    settings.dropNotification(trip, student);
                });
                session.Line("[notification] Maadi Morning A |  Dear Parent , your Child Youssef Omar has boarded the bus.");
                session.Line("[notification] Morning trip started |  Dear Parent , Youssef Omar's bus started the morning trip and headed to the school at 07:00");
                // The end-trip alert reports arrival at school with the time from the trip data,
                // and the afternoon start prints no left the school line with these settings.
                session.Line("[notification] Bus arrived the school | Dear Parent, Youssef Omar's bus arrived the school at 07:45");
                // The drop alert prints both an approach line and an arrival line.
                session.Line("[notification] Safe Bus | Dear Parent, Bus is approching to drop Youssef Omar in 1 Min.");
                session.Line("[notification] Bus arrival |  Dear Parent, Youssef Omar's bus has just arrived.");
                Phone.Run(() => settings.dropedNotification(trip, student));
                session.Line("[notification] Maadi Morning A |  Dear Parent, your child Youssef Omar off-boarded from Bus at Home.");
                System.Threading.Thread.Sleep(500);
                Assert.Equal(0, Count(session, "left the school"));
                Assert.Equal(1, Count(session, "off-boarded"));
            }
        }

        [Fact]
        public void AlarmsAreScheduledFromTheFirstStoredChildsSchedule()
        {
            using (var session = new Session(loggedIn: true))
            {
                // Reads the schedule of the first child stored on the phone. It schedules alarm 19
                // at the finish time and alarm 1 a quarter hour before the morning time, as the
                // next test shows.
                Phone.Run(() => AlarmsService.StartAlarms());
                Assert.EndsWith(" 14:30 | Bus | Your Bus Is Reach Your School", session.Line("[scheduled] 19 at "));
                Assert.EndsWith(" 06:55 | Bus | Your Chid(s) Is Went To Scholl", session.Line("[scheduled] 1 at "));
            }
        }

        [Fact]
        public void AlarmTimesCarryOverTheHourAndSkipMalformedTimes()
        {
            // The world callback edits the service's data before the service starts, so the login
            // fetches the changed schedule.
            using (var session = new Session(loggedIn: true, world: world =>
            {
                world["Students"][0]["Morning"] = "8:05";
                world["Students"][0]["Finish"] = "1430";
            }))
            {
                Phone.Run(() => AlarmsService.StartAlarms());
                // 8:05 less 15 minutes gives 07:50, so the minutes borrow from the hour instead of
                // going negative.
                Assert.EndsWith(" 07:50 | Bus | Your Chid(s) Is Went To Scholl", session.Line("[scheduled] 1 at "));
                // A finish time of 1430 has no colon, fails the format check and schedules no
                // alarm 19, while the morning alarm is still set.
                Assert.DoesNotContain(session.Lines, l => l.StartsWith("[scheduled] 19 "));
            }
        }

        [Fact]
        public void TimeCheckerWantsExactlyHoursAndMinutes()
        {
            // A valid time needs exactly one colon between hours and minutes, so a bare 0710 and a
            // time with seconds both fail.
            Assert.True(TimeChecker.FormatCheck("7:10"));
            Assert.False(TimeChecker.FormatCheck("0710"));
            Assert.False(TimeChecker.FormatCheck("07:10:00"));
        }
    }
}
