/*
 * Holds the display fields of one virtual port connection row: connector name, port name and type,
 * hardware address, the FB name, guid and address, and a connection id. It also keeps a link to
 * the underlying VirtualPortConnectionListItem.
 */
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.View.Controls
{
    public class VirtualConnectionDisplayItem
    {
        string _ConnectorName;
        public string ConnectorName
        {
            get { return _ConnectorName; }
            set { _ConnectorName = value; }
        }

        string _PortName;
        public string PortName
        {
            get { return _PortName; }
            set { _PortName = value; }
        }

        string _PortTyp;
        public string PortTyp
        {
            get { return _PortTyp; }
            set { _PortTyp = value; }
        }

        string _HardwareAddress;
        public string HardwareAddress
        {
            get { return _HardwareAddress; }
            set { _HardwareAddress = value; }
        }

        string _FBName;
        public string FBName
        {
            get { return _FBName; }
            set { _FBName = value; }
        }

        /// <summary>
        /// Defaults to false. Nothing in this class sets it, so it stays false until a caller marks
        /// the row.
        /// </summary>
        bool _NotFound=false;
        public bool NotFound
        {
            get { return _NotFound; }
            set { _NotFound = value; }
        }

        VirtualPortConnectionListItem _Item;
        public VirtualPortConnectionListItem Item
        {
            get { return _Item; }
            set { _Item = value; }
        }

        string _FBGuid;
        public string FBGuid
        {
            get { return _FBGuid; }
            set { _FBGuid = value; }
        }

        /// <summary>
        /// These fields have fixed sizes: FBAddress ranges from 0 to 65535 and ConId from 0 to 255.
        /// </summary>
        ushort _FBAddress;
        public ushort FBAddress
        {
            get { return _FBAddress; }
            set { _FBAddress = value; }
        }

        byte _ConId;
        public byte ConId
        {
            get { return _ConId; }
            set { _ConId = value; }
        }
    }
}
