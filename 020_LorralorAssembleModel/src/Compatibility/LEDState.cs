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
        GreenYellowRed = 7
    }
}
