/*
 * Shared timeout constants for the radio link: between characters, for a response, and for
 * teach-in.
 */
namespace Lorralor.Assemble.Model.Communication.EnOcean.Core
{
    public class Constants
    {
        public const int TIMEOUT_NEXT_CHAR     = 100;
        public const int TIMEOUT_RESPONSE      = 5000;
        public const int TIMEOUT_TEACHIN = 60000;

    }
}
