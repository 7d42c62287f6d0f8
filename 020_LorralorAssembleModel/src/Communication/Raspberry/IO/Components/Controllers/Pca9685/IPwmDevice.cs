namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Components.Controllers.Pca9685
{
    /// <summary>
    /// Represents the 16-pin 12-bit PWM controller.
    /// </summary>
    /// <remarks>
    /// Unless otherwise mentioned, frequency units are Hertz.
    /// </remarks>
    public interface IPwmDevice
    {
        /// <summary>
        /// Sets the PWM update rate.
        /// </summary>
        /// <param name="frequency">The frequency in Hertz; valid values between 40 and 1000.</param>
        void SetPwmUpdateRate(int frequency);

        /// <summary>
        /// Sets the On and Off times for the PWM signal.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="on">The on time.</param>
        /// <param name="off">The off time.</param>
        void SetPwm(PwmChannel channel, int on, int off);

        /// <summary>
        /// Sets the PWM signal to be always on or always off.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="fullOn">if set to <c>true</c> [full on].</param>
        void SetFull(PwmChannel channel, bool fullOn);
    }
}
