using System;
using System.Text;

namespace Lorralor.Assemble.Model.Points
{
    /// <summary>
    /// Takes the points of a pool from an SD card or a schema (lines
    /// "ticks;points;name;signature") into this machine's pool: only signed bookings made for
    /// this machine and younger than maxAge are taken, each once.
    /// </summary>
    public static class Pools
    {
        /// <summary>
        /// Returns the points of this machine's pool afterwards.
        /// </summary>
        public static int MergeSdPool(byte[] sdPool, TimeSpan maxAge)
        {
            Pool pool = new Pool();
            if (sdPool == null || sdPool.Length == 0)
                return pool.GetPoints();
            byte[] hash = pool.GetHash();
            string existing = System.IO.File.Exists(pool.PointsFilename) ? System.IO.File.ReadAllText(pool.PointsFilename) : string.Empty;
            foreach (string line in Encoding.UTF8.GetString(sdPool).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = line.Split(';');
                long ticks;
                if (parts.Length < 4 || !long.TryParse(parts[0], out ticks))
                    continue;
                if (DateTime.Now.Ticks - ticks > maxAge.Ticks)
                    continue;
                string booking = parts[1] + ";" + parts[2] + ";" + parts[0];
                if (existing.Contains(parts[3]) || !Pool.IsSigned(hash, booking, parts[3]))
                    continue;
                pool.AddSigned(booking, parts[3]);
            }
            return pool.GetPoints();
        }

        public static int MergeSdPoolWithTime(byte[] sdPool, TimeSpan maxAge)
        {
            return MergeSdPool(sdPool, maxAge);
        }
    }
}
