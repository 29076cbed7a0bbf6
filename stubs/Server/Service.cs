/*
 * Stand-in for the school-bus web service (Service1.svc) and the push delivery it uses (part of
 * stubs/Server): own code written from the app's callers. Each operation takes the JSON body the
 * app posts to <address>/Service1.svc/<Operation> and answers {"<Operation>Result": ...},
 * computed from the world in world.json. The push relay keeps the messages for a device token
 * or a topic until the phone fetches them from <address>/push/fetch?token=..&topics=...
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public class Service
    {
        readonly World world;
        readonly HttpListener listener = new HttpListener();
        readonly List<PushMessage> pushed = new List<PushMessage>();
        readonly Dictionary<string, HashSet<int>> fetched = new Dictionary<string, HashSet<int>>();

        public Service(string dataFile, int port)
        {
            world = JsonConvert.DeserializeObject<World>(File.ReadAllText(dataFile));
            Address = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Address);
        }

        public string Address { get; }
        public string ServiceUrl => Address + "Service1.svc/";
        public string PushRelay => Address + "push/";

        class PushMessage
        {
            public int Seq;
            public string Target, From, Title, Body;
            public bool IsTopic;
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Close();

        void Handle(HttpListenerContext context)
        {
            string answer;
            int status = 200;
            try
            {
                var path = context.Request.Url.AbsolutePath;
                if (path.StartsWith("/push/fetch"))
                    answer = JsonConvert.SerializeObject(Fetch(context.Request.QueryString["token"], (context.Request.QueryString["topics"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)));
                else if (path.StartsWith("/Service1.svc/"))
                {
                    var operation = path.Substring("/Service1.svc/".Length);
                    var body = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                    lock (world)
                        answer = Answer(operation, body);
                }
                else
                {
                    status = 404;
                    answer = "\"Endpoint not found.\"";
                }
            }
            catch (Exception e)
            {
                status = 400;
                answer = JsonConvert.SerializeObject(e.Message);
            }
            var bytes = Encoding.UTF8.GetBytes(answer);
            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The caller went away, or the service was stopped meanwhile.
            }
        }

        string Answer(string operation, JObject body)
        {
            if (operation == "saveNotficationSettings")
                return JsonConvert.SerializeObject(SaveNotificationSettings(body));
            object result;
            switch (operation)
            {
                case "CheckLimit": result = CheckLimit((string)body["Mobile"]); break;
                case "CheckMobile": result = CheckMobile((string)body["Mobile"], (string)body["Hash"], (string)body["token"]); break;
                case "CheckParentPrivilege": result = CheckParentPrivilege((string)body["BusCode"], (string)body["Password"], (string)body["AccountEmail"]); break;
                case "AddNewStudent": result = AddNewStudent((string)body["BusCode"], (string)body["Password"], (string)body["AccountEmail"]); break;
                case "GetListOfStudent": result = StudentsOf(Encrypt((string)body["fatherEmail"], world.Settings.AccountKey)).Select(StudentJson).ToList(); break;
                case "GetStudentCourse":
                case "GetStudentTrip": result = TodaysTrip(Int((string)body["SchoolID"]), Int((string)body["StudentID"])); break;
                case "GetCurrentTripLoc": result = MoveBus(Int((string)body["SchoolID"]), Int((string)body["CourseID"])); break;
                case "GetTripPath":
                case "GetCourseSegment": result = FindCourse(Int((string)body["SchoolID"]), Int((string)body["CourseID"]))?.Path.Select(p => new { Latitude = p[0], Longitude = p[1] }).ToList(); break;
                case "GetRouteDetails": result = Seconds(body).ToString(CultureInfo.InvariantCulture); break;
                case "GetRouteDuratinKM": result = RouteDurationDistance(body); break;
                case "Set_Riding_Status": result = SetAbsent(Int((string)body["Student_id"]), Int((string)body["Course_id"])); break;
                case "firebaseTopic": result = Send((string)body["token"], (bool?)body["typ"] == true, "Safe Bus", (string)body["title"], (string)body["message"]); break;
                case "SendTokenToServer": result = SendTokenToServer(body); break;
                case "GetDataUsingDataContract": result = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); break;
                case "Get_Profile_data": result = Profile((string)body["fatherEmail"]); break;
                case "GetStudentStatus": result = JsonConvert.SerializeObject(Status(world.Students.FirstOrDefault(s => s.SchoolId == Int((string)body["SchoolID"]) && s.Id == Int((string)body["StudentID"])))); break;
                case "GetParentStudentsStatus": result = JsonConvert.SerializeObject(StudentsOf(Encrypt((string)body["fatherEmail"], world.Settings.AccountKey)).Select(Status).ToList()); break;
                default: throw new InvalidOperationException("Unknown operation " + operation);
            }
            return new JObject { [operation + "Result"] = result == null ? JValue.CreateNull() : JToken.FromObject(result) }.ToString(Formatting.None);
        }

        static int Int(string value) => int.TryParse(value, out var i) ? i : -1;

        /// <summary>The encryption the app applies: TripleDES-ECB under the MD5 of the key, base64 reversed.</summary>
        public static string Encrypt(string text, string key)
        {
            using (var md5 = MD5.Create())
            using (var tdes = TripleDES.Create())
            {
                tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;
                var plain = Encoding.UTF8.GetBytes(text ?? "");
                var chars = Convert.ToBase64String(tdes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).ToCharArray();
                Array.Reverse(chars);
                return new string(chars);
            }
        }

        Parent ParentByMobile(string mobile) => world.Parents.FirstOrDefault(p => p.Mobile == mobile);

        string CheckLimit(string mobile) => ParentByMobile(mobile)?.Verified == true ? "used before" : null;

        string CheckMobile(string mobile, string hash, string token)
        {
            var parent = ParentByMobile(mobile);
            var student = world.Students.FirstOrDefault(s => s.ParentId == parent?.Id);
            if (student == null || hash != Encrypt(world.Settings.AppSecret, world.Settings.HashKey) || string.IsNullOrEmpty(token))
                return null;
            parent.Verified = true;
            return Send(token, false, "Smart Code", "Safe Bus", "Welcome to Safe Bus. Passcode: " + student.BusCode + " Password: " + student.Password + " safebus");
        }

        StudentRecord ByCode(string busCode, string password) => world.Students.FirstOrDefault(s => s.BusCode == busCode && s.Password == password);

        JObject CheckParentPrivilege(string busCode, string password, string encryptedAccount)
        {
            var student = ByCode(busCode, password);
            if (student == null)
                return null;
            if (!student.Accounts.Contains(encryptedAccount))
                student.Accounts.Add(encryptedAccount);
            return StudentJson(student);
        }

        List<JObject> AddNewStudent(string busCode, string password, string accountEmail)
        {
            var account = Encrypt(accountEmail, world.Settings.AccountKey);
            return CheckParentPrivilege(busCode, password, account) == null ? null : StudentsOf(account).Select(StudentJson).ToList();
        }

        IEnumerable<StudentRecord> StudentsOf(string encryptedAccount) => world.Students.Where(s => s.Accounts.Contains(encryptedAccount));

        JObject StudentJson(StudentRecord s)
        {
            var school = world.Schools.First(x => x.Id == s.SchoolId);
            var json = new JObject
            {
                ["tkvsbt011000"] = s.SchoolId,
                ["tkvsbt011001"] = s.Id,
                ["tkvsbt011002"] = s.Name,
                ["tkvsbt011003"] = s.BusCode,
                ["tkvsbt013003"] = s.Class,
                ["tkvsbt006002"] = school.Name,
                ["tkvsbt006003"] = school.Name2,
                ["tkvsbt006004"] = school.Address,
                ["tkvsbt006005"] = school.Address2,
                ["tkvsbt006006"] = school.Lat,
                ["tkvsbt006007"] = school.Lng,
                ["tkvsbt006020"] = school.Phone,
                ["tkvsbt011006"] = s.Address,
                ["tkvsbt011008"] = s.Lat,
                ["tkvsbt011009"] = s.Lng,
                ["tkvsbt011013"] = s.Morning,
                ["tkvsbt011014"] = s.Finish,
                ["tkvsbt011042"] = s.PaidUntil,
            };
            json.Merge(school.Flags);
            json.Merge(s.Settings);
            return json;
        }

        CourseRecord FindCourse(int schoolId, int courseId) => world.Courses.FirstOrDefault(c => c.SchoolId == schoolId && c.Id == courseId);

        /// <summary>Today's trip of the student, the one still running first, with its course.</summary>
        object TodaysTrip(int schoolId, int studentId)
        {
            var trip = world.Trips.Where(t => t.StudentId == studentId && FindCourse(schoolId, t.CourseId) != null).OrderBy(t => t.IsFinished).FirstOrDefault();
            if (trip == null)
                return null;
            var course = FindCourse(schoolId, trip.CourseId);
            var bus = course.Path[course.BusAt];
            return new
            {
                CourseID = course.Id,
                CourseName = course.Name,
                CourseName2 = course.Name2,
                TripStartTime = course.Start,
                TripEndTime = course.End,
                Ride_Drop_Time = trip.RideDropTime,
                CourseDirection = course.Direction,
                LastLat = bus[0].ToString(CultureInfo.InvariantCulture),
                lastLong = bus[1].ToString(CultureInfo.InvariantCulture),
                lastUpdateTime = DateTime.Now.ToString("HH:mm:ss"),
                SupervisorName = course.Supervisor,
                MobileNumber = course.Mobile,
                BusNumber = course.Bus,
                Riding_status = trip.RidingStatus,
                trip.IsFinished,
                trip.LeavingTime,
            };
        }

        /// <summary>The bus moves on one point of its path at each call, and stays at the end.</summary>
        object MoveBus(int schoolId, int courseId)
        {
            var course = FindCourse(schoolId, courseId);
            if (course == null)
                return null;
            course.BusAt = Math.Min(course.BusAt + 1, course.Path.Count - 1);
            var bus = course.Path[course.BusAt];
            return new
            {
                TripEndTime = course.End,
                LastLat = bus[0].ToString(CultureInfo.InvariantCulture),
                lastLong = bus[1].ToString(CultureInfo.InvariantCulture),
                lastUpdateTime = DateTime.Now.ToString("HH:mm:ss"),
            };
        }

        static double Point(JObject body, string name) => double.Parse((string)body[name], CultureInfo.InvariantCulture);

        /// <summary>Great-circle distance in metres.</summary>
        public static double Meters(double lat1, double lng1, double lat2, double lng2)
        {
            double rad = Math.PI / 180, dLat = (lat2 - lat1) * rad, dLng = (lng2 - lng1) * rad;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        double Distance(JObject body) => Meters(Point(body, "FirstLatPoint"), Point(body, "FirstLngPoint"), Point(body, "SecondLatPoint"), Point(body, "SecondLngPoint"));

        int Seconds(JObject body) => (int)Math.Round(Distance(body) / world.Settings.SpeedMetersPerSecond);

        string RouteDurationDistance(JObject body)
        {
            int seconds = Seconds(body);
            double lat = Point(body, "FirstLatPoint"), lng = Point(body, "FirstLngPoint");
            var place = world.Places.OrderBy(p => Meters(lat, lng, p.Lat, p.Lng)).First();
            return seconds + "&" + (seconds + 59) / 60 + " mins&" + (Distance(body) / 1000).ToString("0.0", CultureInfo.InvariantCulture) + " km&" + place.Name;
        }

        bool SetAbsent(int studentId, int courseId)
        {
            var student = world.Students.FirstOrDefault(s => s.Id == studentId);
            if (student == null || !student.Courses.Contains(courseId))
                return false;
            var trip = world.Trips.FirstOrDefault(t => t.StudentId == studentId && t.CourseId == courseId);
            if (trip == null)
                world.Trips.Add(trip = new Trip { StudentId = studentId, CourseId = (short)courseId, LeavingTime = "" });
            trip.RidingStatus = 0;
            return true;
        }

        string SaveNotificationSettings(JObject settings)
        {
            var account = Encrypt((string)settings["tkvsbt011045"], world.Settings.AccountKey);
            var students = StudentsOf(account).Where(s => s.SchoolId == (int)settings["tkvsbt011000"]).ToList();
            if (students.Count == 0)
                return "No students of this school are linked to this account.";
            foreach (var student in students)
                foreach (var name in new[] { "tkvsbt011039", "tkvsbt011040", "tkvsbt011043", "tkvsbt011048", "tkvsbt011049", "tkvsbt011051", "tkvsbt011052", "tkvsbt011053", "tkvsbt011054" })
                    student.Settings[name] = settings[name];
            return "true";
        }

        string SendTokenToServer(JObject body)
        {
            var student = world.Students.FirstOrDefault(s => s.Id == (int)body["StudentID"] && s.SchoolId == (int)body["SchoolID"]);
            if (student == null)
                return null;
            student.Devices.RemoveAll(d => d.Vid == (string)body["vid"]);
            student.Devices.Add(new Device { Vid = (string)body["vid"], Token = (string)body["token"], Os = (int)body["os"], IsActive = (bool)body["IsActive"] });
            return "true";
        }

        object Profile(string email)
        {
            var account = Encrypt(email, world.Settings.AccountKey);
            var parent = world.Parents.FirstOrDefault(p => p.Email == email) ?? world.Parents.FirstOrDefault(p => p.Id == StudentsOf(account).FirstOrDefault()?.ParentId);
            return parent == null ? null : new { FatherName = parent.Name, parent.MotherEmail, FirstAddress = parent.Address };
        }

        object Status(StudentRecord student)
        {
            if (student == null)
                return null;
            var trip = world.Trips.Where(t => t.StudentId == student.Id).OrderBy(t => t.IsFinished).FirstOrDefault();
            return new { StudentID = student.Id, SchoolID = student.SchoolId, Riding_status = trip?.RidingStatus, IsFinished = trip?.IsFinished, CourseID = trip?.CourseId };
        }

        /// <summary>Queues a push message for a device token or a topic.</summary>
        public string Send(string target, bool isTopic, string from, string title, string body)
        {
            if (string.IsNullOrEmpty(target))
                return null;
            // Queued messages stay in memory until the service stops and have no time-to-live.
            // Firebase Cloud Messaging differs: it drops a message that is not delivered within
            // its time-to-live, which is four weeks by default.
            lock (pushed)
                pushed.Add(new PushMessage { Seq = pushed.Count, Target = target, IsTopic = isTopic, From = isTopic ? "/topics/" + target : from, Title = title, Body = body });
            return "sent";
        }

        IEnumerable<object> Fetch(string token, string[] topics)
        {
            lock (pushed)
            {
                if (!fetched.TryGetValue(token ?? "", out var seen))
                    fetched[token ?? ""] = seen = new HashSet<int>();
                // Any token that names the topic when it fetches gets the topic message, even a
                // token that subscribed after the message was sent. Firebase Cloud Messaging
                // differs: it delivers a topic message only to devices already subscribed when it
                // is sent. Each token receives each message once, tracked by its Seq in that
                // token's fetched set.
                var due = pushed.Where(m => !seen.Contains(m.Seq) && (m.IsTopic ? topics.Contains(m.Target) : m.Target == token)).ToList();
                due.ForEach(m => seen.Add(m.Seq));
                return due.Select(m => new { m.From, m.Title, m.Body }).ToList();
            }
        }
    }
}
