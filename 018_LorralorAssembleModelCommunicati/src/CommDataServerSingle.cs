/*
 * Lets one caller use a single CommDataServerMulti through both the process-data server and client
 * interfaces, with one CommConnProps object for all calls. Each ProcessType call goes to the inner
 * server together with that shared object, and the response properties (CsGuid, ResponseType,
 * ResponseValue, UseVersion) read their values back from it. Start, Stop and most settings go
 * straight to the inner server, and Start and Stop also set an LED state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Database;

namespace Lorralor.Assemble.Model.Communication
{
    public class CommDataServerSingle : IProcessDataServer, IProcessDataClient
    {
        CommDataServerMulti Server;
        /// <summary>
        /// The one connection-properties object handed to every ProcessType call; the response
        /// properties read from it, so the answer to a request is read from the same object the
        /// next request reuses.
        /// </summary>
        CommConnProps commConnProps = new CommConnProps();
        public CommDataServerSingle(string serverHostname, string smtp, int port, bool emailSSL, bool emailDefaultCredential, string emailUser, string emailPassword, string emailFrom, IMonitor mh, string languageFile, string defaultEmailSubject, int expireDateMonth)
        {
            // Every constructor argument is passed through unchanged; this wrapper keeps none of
            // them itself.
            Server = new CommDataServerMulti(serverHostname, smtp, port, emailSSL, emailDefaultCredential, emailUser, emailPassword, emailFrom, mh, languageFile, defaultEmailSubject, expireDateMonth);
        }

        public List<ResourceDictionary> LanguageResDic
        {
            get { return Server.LanguageResDic; }
        }

        public object Languages
        {
            get { return Server.Languages; }
        }

        public void UpdateTraffic(object oPara)
        {
            // oPara is cast without a type check, so an object of any other type throws
            // InvalidCastException here.
            Server.UpdateTraffic((UpdateTrafficParameter)oPara);
        }
  

        public Guid CsGuid
        {
            get { return commConnProps.CsGuid; }
        }

        public MessageType ResponseType
        {
            get { return commConnProps.ResponseType; }
        }

        public byte[] ResponseValue
        {
            get { return commConnProps.ResponseValue; }
        }

        public uint UseVersion
        {
            get { return commConnProps.UseVersion; }
        }


        public void ProcessType(MessageType type, byte[] data, string remoteAddress)
        {
            Server.ProcessType(type, data, remoteAddress, commConnProps);
        }

        public void ResponseFailed()
        {
            commConnProps.ResponseFailed();
        }

        public void ResponseOk()
        {
            commConnProps.ResponseOk();
        }

        public bool PerformanceCounting { get => Server.PerformanceCounting; set => Server.PerformanceCounting = value; }

        public bool IsAvailable(MessageType type)
        {
            // The message type is not consulted; the answer is the inner server's overall
            // availability.
            return Server.IsAvailable;
        }




        public bool IsRunning => Server.IsRunning;

        public bool Aborted { get => Server.Aborted; set => Server.Aborted=value; }

        public bool Trace { get => Server.Trace ; set => Server.Trace= value; }


        public void Start(object parameter)
        {
            // The parameter is ignored, so this call behaves the same as Start().
            Start();
        }
        public void Start()
        {
            Server.Start();
            // The LED state is set only after the inner Start returns, so if Start throws the LED
            // is left unchanged.
            LED.SetState(LEDState.CLIENTCONNECTED);
        }

        public void Stop()
        {
            Server.Stop();
            LED.SetState(LEDState.SERVER_STOPPED);
        }
    }
}
