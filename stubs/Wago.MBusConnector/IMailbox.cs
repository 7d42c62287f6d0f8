// Stand-in for the WAGO M-Bus connector library: the mailbox of a WAGO terminal, which the
// application implements over its fieldbus.
namespace Wago.MBusConnector.MBusTunnelProtocol.Mailbox
{
    public interface IMailbox
    {
        bool IsOpen { get; }

        /// <summary>
        /// Puts one message into the terminal's mailbox.
        /// </summary>
        bool Send(byte[] message);

        /// <summary>
        /// The next message the terminal put into its mailbox, or null when there is none.
        /// </summary>
        byte[] Receive();
    }
}
