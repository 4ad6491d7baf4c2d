// Stand-in for Java.Util (Calendar, Date, TimeZone) and Java.IO (File, IOException, FileNotFoundException) of Mono.Android, over the .NET clock and file system
using System;
using System.IO;
using System.Linq;

namespace Java.Util
{
    public enum CalendarField
    {
        Year = 1, Month = 2, DayOfMonth = 5, HourOfDay = 11, Minute = 12, Second = 13, Millisecond = 14
    }

    public class TimeZone : Java.Lang.Object
    {
        public static TimeZone Default => new TimeZone();
    }

    public class Date : Java.Lang.Object
    {
        public long Time { get; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    public class Calendar : Java.Lang.Object
    {
        DateTime local = DateTime.Now;
        /// <summary>
        /// The zone is ignored and the calendar always works in the machine's local time, unlike
        /// Java, which uses the zone given.
        /// </summary>
        public static Calendar GetInstance(TimeZone zone) => new Calendar();
        public static Calendar Instance => new Calendar();
        public long TimeInMillis
        {
            get => new DateTimeOffset(local).ToUnixTimeMilliseconds();
            set => local = DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime;
        }

        public void Set(CalendarField field, int value)
        {
            var t = local;
            switch (field)
            {
                case CalendarField.Year: local = t.AddYears(value - t.Year); break;
                case CalendarField.Month: local = t.AddMonths(value - (t.Month - 1)); break;
                case CalendarField.DayOfMonth: local = t.AddDays(value - t.Day); break;
                case CalendarField.HourOfDay: local = t.AddHours(value - t.Hour); break;
                case CalendarField.Minute: local = t.AddMinutes(value - t.Minute); break;
                case CalendarField.Second: local = t.AddSeconds(value - t.Second); break;
                case CalendarField.Millisecond: local = t.AddMilliseconds(value - t.Millisecond); break;
            }
        }

        /// <summary>
        /// Only minutes, hours, seconds and days move the time, and any other field leaves it
        /// unchanged, whereas Java also adds years, months and milliseconds.
        /// </summary>
        public void Add(CalendarField field, int value)
        {
            var t = local;
            local = field == CalendarField.Minute ? t.AddMinutes(value) : field == CalendarField.HourOfDay ? t.AddHours(value)
                : field == CalendarField.Second ? t.AddSeconds(value) : field == CalendarField.DayOfMonth ? t.AddDays(value) : t;
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public static readonly string Separator = "/";
        readonly string path;
        public File(string path) { this.path = path; }
        public File(File parent, string child) { path = System.IO.Path.Combine(parent.path, child); }
        public File(string parent, string child) { path = System.IO.Path.Combine(parent, child); }
        public string AbsolutePath => System.IO.Path.GetFullPath(path);
        public string Path => path;
        public string Name => System.IO.Path.GetFileName(path);
        public string CanonicalPath => AbsolutePath;
        public long Length() => System.IO.File.Exists(path) ? new FileInfo(path).Length : 0;
        public bool Exists() => System.IO.File.Exists(path) || Directory.Exists(path);
        public bool IsDirectory => Directory.Exists(path);
        /// <summary>
        /// Creates missing parents and returns true even when the directory already existed,
        /// whereas Java's mkdir creates no parents and returns false then.
        /// </summary>
        public bool Mkdir() { Directory.CreateDirectory(path); return true; }
        public bool Mkdirs() => Mkdir();
        public long LastModified() => Exists() ? new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds() : 0;
        public File[] ListFiles() => Directory.Exists(path) ? Directory.GetFileSystemEntries(path).Select(p => new File(p)).ToArray() : null;
        public override string ToString() => path;

        public bool Delete()
        {
            if (System.IO.File.Exists(path)) { System.IO.File.Delete(path); return true; }
            if (Directory.Exists(path) && !Directory.EnumerateFileSystemEntries(path).Any()) { Directory.Delete(path); return true; }
            return false;
        }

        public bool RenameTo(File dest)
        {
            if (!System.IO.File.Exists(path)) return false;
            System.IO.File.Move(path, dest.path, true);
            return true;
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }
}
