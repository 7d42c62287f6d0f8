using System;
using System.Linq;
using System.Windows;
using Lorralor.Assemble.Model.Ports.Logic;

namespace Lorralor.Assemble.ViewModel.Visualization
{
    public partial class Schema
    {
        /// <summary>
        /// The text of a port message (GetPortMessage) and the kind its message port gives it
        /// (EMPTY when the port is not found).
        /// </summary>
        private string GetPortMessageSimple(out MessagePortTypes type, string fbGuid, UInt16 fbAddress, string messageBegin, string messageEnd, string[] messageText, ResourceDictionary resDict, string ip, string csname, string receivedateTime, out string fbname, out string subject)
        {
            Functionblock functionblock = FindFunctionblock(fbGuid);
            Message message = functionblock != null ? functionblock.Messages.SingleOrDefault(x => x.Address == fbAddress) : null;
            type = message != null ? (MessagePortTypes)message.ConfigType : MessagePortTypes.EMPTY;
            return GetPortMessage(fbGuid, fbAddress, messageBegin, messageEnd, messageText, resDict, ip, csname, receivedateTime, out fbname, out subject);
        }
    }
}
