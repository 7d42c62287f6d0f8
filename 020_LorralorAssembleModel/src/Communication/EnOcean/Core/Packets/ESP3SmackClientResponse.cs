using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;

namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
    /// <summary>
    /// One learned client in the answer to RD_LEARNEDLIENTS.
    /// </summary>
    public class ESP3SmackClientResponse
    {
        public EnoceanId ClientId { get; set; }

        public EnoceanId PostmasterId { get; set; }

        public byte MailboxIndex { get; set; }
    }
}
