namespace Lorralor.Assemble.Model.Compatibility
{
    public enum LEDState
    {
        /// <summary>
        /// The combined states count on from the single colours and are not bit masks; for example,
        /// GreenRed is 5, not 1 | 3.
        /// </summary>
        None = 0,
        Green = 1,
        Yellow = 2,
        Red = 3,
        GreenYellow = 4,
        GreenRed = 5,
        YellowRed = 6,
        GreenYellowRed = 7,
        /// <summary>
        /// The runtime's states by the colour they show: starting yellow, loading a schema green
        /// and yellow, errors red (with yellow for schema and serializing errors), a connected
        /// client green, a stopped server off.
        /// </summary>
        Startup = Yellow,
        LOAD_SCHEMA = GreenYellow,
        Error = Red,
        SCHEMA_ERROR = YellowRed,
        SERIALIZE_ERROR = YellowRed,
        CLIENTCONNECTED = Green,
        SERVER_STOPPED = None
    }
}
