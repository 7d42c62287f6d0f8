using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Compatibility
{
    /// <summary>
    /// The controller's status LED. CurrentStateChanged is raised with the new state as a boxed
    /// byte (the LEDState value) whenever the shown state changes.
    /// </summary>
    public static class LED
    {
        private static readonly object StateLock = new object();
        private static LEDState _state;
        private static bool _green;

        public static event RssEventHandler CurrentStateChanged;

        /// <summary>
        /// The state shown: the set state, with green added while ActivateGreen is in effect.
        /// </summary>
        public static LEDState CurrentState
        {
            get
            {
                lock (StateLock)
                {
                    return _green ? AddGreen(_state) : _state;
                }
            }
        }

        public static void SetState(LEDState state)
        {
            Change(() => _state = state);
        }

        /// <summary>
        /// Lights green in addition to the state, e.g. while the I/O cycle runs.
        /// </summary>
        public static void ActivateGreen()
        {
            Change(() => _green = true);
        }

        public static void DeactivateGreen()
        {
            Change(() => _green = false);
        }

        /// <summary>
        /// Announces the current state again, so listeners that missed a change catch up.
        /// </summary>
        public static void CheckWarning()
        {
            OnStateChanged();
        }

        public static void OnStateChanged()
        {
            CurrentStateChanged?.Invoke((byte)CurrentState);
        }

        private static void Change(System.Action change)
        {
            LEDState before;
            LEDState after;
            lock (StateLock)
            {
                before = CurrentState;
                change();
                after = CurrentState;
            }
            if (before != after) OnStateChanged();
        }

        private static LEDState AddGreen(LEDState state)
        {
            switch (state)
            {
                case LEDState.None:
                    return LEDState.Green;
                case LEDState.Yellow:
                    return LEDState.GreenYellow;
                case LEDState.Red:
                    return LEDState.GreenRed;
                case LEDState.YellowRed:
                    return LEDState.GreenYellowRed;
                default:
                    return state;
            }
        }
    }
}
