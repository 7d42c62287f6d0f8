using Lorralor.Assemble.Model.Common;
using System;

namespace Lorralor.Assemble.Model.Communication
{
    ///<summary>
    ///Email to be sent to a user
    ///</summary>
    public class Email
    {
        /// <summary>
        /// email subject.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// The Common Server GUID.
        /// </summary>
        public Guid CsGuid { get; private set; }

        /// <summary>
        /// The Field Bus GUID.
        /// </summary>
        public string FbGuidString { get; private set; }

        /// <summary>
        /// The Field Bus Address.
        /// </summary>
        public ushort FbAddress { get; private set; }

        /// <summary>
        /// The virtual client that send the message Id.
        /// </summary>
        public byte ConId { get; private set; }

        /// <summary>
        /// The internal message connection Id.
        /// </summary>
        public ushort ConnectionId { get; private set; }

        /// <summary>
        /// The type of the result, not just an error.
        /// </summary>
        public ResultTypes ResultType { get; private set; }

        /// <summary>
        /// The message id
        /// </summary>
        public SystemMessageId MessageId { get; private set; }

        /// <summary>
        /// Gets the message text.
        /// </summary>
        /// <value>The message text.</value>
        public string[] MessageText { get; private set; }

        /// <summary>
        /// The Stack Trace.
        /// </summary>
        public string StackTrace { get; private set; }

        /// <summary>
        /// When the message was recieved.
        /// </summary>
        public DateTime ReceiveDateTime { get; private set; }

        /// <summary>
        /// The remote address.
        /// </summary>
        public string RemoteAddress { get; private set; }

        /// <summary>
        /// If this is a multi message indicator (repeated exceptions are gathered into one message)
        /// </summary>
        public bool IsMultiMessage { get; private set; }

        /// <summary>
        /// Last time the same message arrived.
        /// </summary>
        public DateTime LastReceiveDateTime { get; private set; }

        /// <summary>
        /// Number of times the same message has occured.
        /// </summary>
        public int Count { get; private set; }

        ///<summary>
        /// Create a new email.
        ///</summary>
        public Email(Guid csGuid, string fbGuidString, ushort fbAddress, byte conId, ushort connectionId, ResultTypes resultType, SystemMessageId messageId, string[] messageText,
            string stackTrace, DateTime receiveDateTime, string remoteAddress, bool isMultiMessage, DateTime lastReceiveDateTime, int count, string subject)
        {
            // No argument is checked. The single-message overload passes false for IsMultiMessage,
            // receiveDateTime as LastReceiveDateTime, and a count of 1.
            CsGuid = csGuid;
            FbGuidString = fbGuidString;
            FbAddress = fbAddress;
            ConId = conId;
            ConnectionId = connectionId;
            ResultType = resultType;
            MessageId = messageId;
            MessageText = messageText;
            StackTrace = stackTrace;
            ReceiveDateTime = receiveDateTime;
            RemoteAddress = remoteAddress;
            // IsMultiMessage, LastReceiveDateTime and Count describe repeated messages gathered
            // into one email. For a single message they are false, its own receive time and 1.
            IsMultiMessage = isMultiMessage;
            LastReceiveDateTime = lastReceiveDateTime;
            Count = count;
            // Subject is the only property that stays settable after construction; every other
            // value is fixed here.
            Subject = subject;
        }

        ///<summary>
        /// Create a new email for a single message.
        ///</summary>
        public Email(Guid csGuid, string fbGuidString, ushort fbAddress, byte conId, ushort connectionId, ResultTypes resultType, SystemMessageId messageId, string[] messageText,
            string stackTrace, DateTime receiveDateTime, string remoteAddress, string subject) :
            this(csGuid, fbGuidString, fbAddress, conId, connectionId, resultType, messageId, messageText, stackTrace, receiveDateTime, remoteAddress, false,
            receiveDateTime, 1, subject)
        {
        }
    }
}
