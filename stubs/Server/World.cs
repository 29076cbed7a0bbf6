/*
 * The replacement web service's world (part of stubs/Server), read from world.json beside it:
 * schools, parents, students, courses with their path and the bus's place on it, today's trips,
 * and named places. The service changes it in memory as the app posts.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Server
{
    public class World
    {
        public WorldSettings Settings { get; set; }
        public List<School> Schools { get; set; }
        public List<Parent> Parents { get; set; }
        public List<StudentRecord> Students { get; set; }
        public List<CourseRecord> Courses { get; set; }
        public List<Trip> Trips { get; set; }
        public List<Place> Places { get; set; }
    }

    public class WorldSettings
    {
        public string AppSecret { get; set; }
        public string HashKey { get; set; }
        public string AccountKey { get; set; }
        public double SpeedMetersPerSecond { get; set; }
    }

    public class School
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string Lat { get; set; }
        public string Lng { get; set; }
        public string Phone { get; set; }
        /// <summary>The feature flags tkvsbt006025 to tkvsbt006032.</summary>
        public JObject Flags { get; set; }
    }

    public class Parent
    {
        public int Id { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string MotherEmail { get; set; }
        public string Address { get; set; }
        /// <summary>Whether this number was verified before (CheckLimit answers "used before").</summary>
        public bool Verified { get; set; }
    }

    public class StudentRecord
    {
        public int Id { get; set; }
        public int SchoolId { get; set; }
        public int ParentId { get; set; }
        public string BusCode { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Class { get; set; }
        public string Address { get; set; }
        public string Lat { get; set; }
        public string Lng { get; set; }
        public string PaidUntil { get; set; }
        public string Morning { get; set; }
        public string Finish { get; set; }
        public List<int> Courses { get; set; } = new List<int>();
        /// <summary>Notification settings, under their tkvsbt names.</summary>
        public JObject Settings { get; set; }
        /// <summary>The accounts (encrypted e-mails) this student is linked to.</summary>
        public List<string> Accounts { get; set; } = new List<string>();
        public List<Device> Devices { get; set; } = new List<Device>();
    }

    public class Device
    {
        public string Vid { get; set; }
        public string Token { get; set; }
        public int Os { get; set; }
        public bool IsActive { get; set; }
    }

    public class CourseRecord
    {
        public short Id { get; set; }
        public int SchoolId { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        /// <summary>false: to school; true: from school.</summary>
        public bool Direction { get; set; }
        public string Supervisor { get; set; }
        public string Mobile { get; set; }
        public string Bus { get; set; }
        public List<double[]> Path { get; set; }
        /// <summary>The index of the path point the bus is at.</summary>
        public int BusAt { get; set; }
    }

    public class Trip
    {
        public int StudentId { get; set; }
        public short CourseId { get; set; }
        public byte? RidingStatus { get; set; }
        public bool IsFinished { get; set; }
        public string LeavingTime { get; set; }
        public string RideDropTime { get; set; }
    }

    public class Place
    {
        public string Name { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
    }
}
