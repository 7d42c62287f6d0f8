/*
 * Inserts or updates the port message for one function block address in a control system, using
 * the given Entities context. An existing row gets new text and a new subject. Otherwise a new row
 * is created, linked to its function block and added to the context.
 */
using System;
using System.Linq;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web;
using System.Xml.XPath;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.Model.Points;
using Lorralor.Assemble.Tools.SharedProperty;
using Lorralor.Assemble.ViewModel.Visualization;
using Lorralor.Assemble.View.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Core.Logging;
using Lorralor.Assemble.Porxml;

namespace Lorralor.Assemble.Connect
{
    public partial class UploadService : IUploadService
    {
        /// <summary> Manages the port messages. </summary>
        /// <param name="controlSystemId"> The control system identifier. </param>
        /// <param name="functionBlockId"> The function block identifier. </param>
        /// <param name="message">         The message. </param>
        /// <param name="entities">        The entities. </param>
        private void ManagePortMessages(Guid controlSystemId, Guid functionBlockId, Lorralor.Assemble.ViewModel.Visualization.Message message, Entities entities)
        {
            // Narrowed to short once, so the lookup and any new record use the same address value.
            short fbAddress = (short)message.FBAddress;

            PortMessage portmessage = entities.PortMessage.FirstOrDefault(p => p.ControlSystemID == controlSystemId && p.FunctionBlockID == functionBlockId && p.FBAddress == fbAddress);

            if (portmessage == null)
            {
                portmessage = PortMessage.CreatePortMessage(controlSystemId, functionBlockId, fbAddress);
                // If no matching FunctionBlock exists, FirstOrDefault returns null and the link is
                // left null.
                portmessage.FunctionBlock = entities.FunctionBlock.FirstOrDefault(fb => fb.ControlSystemID == controlSystemId && fb.FunctionBlockID == functionBlockId);
                portmessage.DefaultMessageText = message.DefaultMessageText;
                portmessage.Subject = message.DefaultMessageSubject;

                // The new row is only queued in the context and nothing is saved here, so the
                // caller has to save entities for the change to persist.
                entities.AddToPortMessage(portmessage);
            }
            else
            {
                portmessage.DefaultMessageText = message.DefaultMessageText;
                portmessage.Subject = message.DefaultMessageSubject;
            }
        }
    }
}
