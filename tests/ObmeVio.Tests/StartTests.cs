/*
 * Checks that a first run shows Welcome, and that after logging in and restarting, the stored
 * login opens straight to the master-detail page with the student list.
 */
using ObmeVio.Views;
using Xunit;

namespace ObmeVio.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstRunShowsWelcomeAndAStoredLoginShowsTheStudentList()
        {
            using (var session = new Session())
            {
                session.Shown<Welcome>();
                session.LogIn();
                session.Restart();
                session.Shown<MasterDetailPage1>();
                session.Shown<StudentList>();
                session.Shows("Youssef Omar Grade 3 On Bus");
            }
        }
    }
}
