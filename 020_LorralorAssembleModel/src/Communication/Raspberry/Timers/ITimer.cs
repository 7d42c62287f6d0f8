using System;

namespace Lorralor.Assemble.Model.Communication.Raspberry.Timers
{
    /// <summary>
    /// Provides an interface for scheduling code execution at regular timed intervals.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Timers are typically used to wake up a thread on a regular schedule.
    /// </para>
    /// </remarks>
    public interface ITimer
    {
        /// <summary>
        /// Gets or sets a delegate that is invoked on each timer tick.
        /// </summary>
        /// <value>
        /// A method that has no parameters and returns nothing. The default value is <c>null</c>.
        /// </value>
        System.Action Action { get; set; }

        /// <summary>
        /// Gets or sets the interval between timer ticks.
        /// </summary>
        /// <value>
        /// The interval. The default value is 1 second or 1000 milliseconds.
        /// </value>
        TimeSpan Interval { get; set; }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        /// <param name="startDelay">
        /// The time delay to wait before invoking the <see cref="Action"/> delegate for the first time.
        /// </param>
        void Start(TimeSpan startDelay);

        /// <summary>
        /// Stop the timer.
        /// </summary>
        void Stop();
    }
}
