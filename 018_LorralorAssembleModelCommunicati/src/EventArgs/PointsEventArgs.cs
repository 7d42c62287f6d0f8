/*
 * Wraps a PointsInformation instance as event data; it is stored as given and is read-only
 * afterwards.
 */
using System;
using Lorralor.Assemble.Model.Points;
namespace Lorralor.Assemble.Model.Communication.EventArgs
{
    public class PointsEventArgs : System.EventArgs
    {
        public PointsEventArgs(PointsInformation points)
        {
            Points = points;
        }
        public PointsInformation Points { get; }
    }
}
