using System.Collections.Generic;

namespace Lorralor.Assemble.Model.Compatibility
{
    /// <summary>
    /// The single-purpose LEDs of a controller (runtime, schema, online): each is off, on or
    /// blinking.
    /// </summary>
    public static class LEDReder
    {
        public enum Mode
        {
            Off,
            On,
            Blink
        }

        private static readonly Dictionary<LEDBERT, Mode> Modes = new Dictionary<LEDBERT, Mode>();

        public static void SetState(LEDBERT led, bool state)
        {
            lock (Modes)
            {
                Modes[led] = state ? Mode.On : Mode.Off;
            }
        }

        public static void StartBlink(LEDBERT led)
        {
            lock (Modes)
            {
                Modes[led] = Mode.Blink;
            }
        }

        public static Mode GetState(LEDBERT led)
        {
            lock (Modes)
            {
                Mode mode;
                return Modes.TryGetValue(led, out mode) ? mode : Mode.Off;
            }
        }
    }
}
