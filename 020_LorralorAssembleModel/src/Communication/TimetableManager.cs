using System;
using System.IO;
using System.Text;
using Lorralor.Assemble.Model.Compatibility;
using Newtonsoft.Json;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// The timetable files of the flash: one JSON file a prefix, device and method, in the
    /// folder "Timetable" of the flash volume.
    /// </summary>
    public static class TimetableManager
    {
        public static string GetTimetableFilename(string prefix, string device, string method)
        {
            return Path.Combine(FlashMfc.VolumeName, "Timetable", prefix + "_" + device + "_" + method + ".json");
        }

        /// <summary>
        /// The timetable in the file, or null when there is no file.
        /// </summary>
        public static Timetable LoadTimetable(string filename)
        {
            if (!File.Exists(filename))
                return null;
            Timetable timetable = JsonConvert.DeserializeObject<Timetable>(File.ReadAllText(filename));
            if (timetable != null && timetable.Schedules == null)
                timetable.Schedules = new System.Collections.Generic.List<Schedule>();
            return timetable;
        }

        public static void SaveTimetable(Timetable timetable, StringBuilder log, string filename)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            File.WriteAllText(filename, JsonConvert.SerializeObject(timetable, Formatting.Indented));
            log.Clear().Append(timetable.Schedules.Count).Append(" schedules saved to ").Append(filename);
        }

        /// <summary>
        /// Drops the schedules before the day and saves the file when any were dropped.
        /// </summary>
        public static void RemoveOldSchedulesAndSave(Timetable timetable, DateTime day, string filename, StringBuilder log)
        {
            int removed = timetable.Schedules.RemoveAll(s => s.Timestamp < day);
            log.Clear().Append(removed).Append(" old schedules removed");
            if (removed > 0)
                SaveTimetable(timetable, log, filename);
        }

        /// <summary>
        /// The minutes between the first two schedules and between the first and the last.
        /// </summary>
        public static void GetDeltaTotalMinutes(Timetable timetable, out double deltaMinutes, out double totalMinutes)
        {
            var schedules = timetable.Schedules;
            deltaMinutes = (schedules[1].Timestamp - schedules[0].Timestamp).TotalMinutes;
            totalMinutes = (schedules[schedules.Count - 1].Timestamp - schedules[0].Timestamp).TotalMinutes;
        }
    }
}
