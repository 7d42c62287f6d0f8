/*
 * Wraps one OPC UA client session built on the OPC Foundation .NET client stack. Connect builds
 * the application instance, its configuration and the certificate check on first use, then creates
 * a session and attaches keep-alive, closing and notification handlers; every browse, read and
 * write afterwards goes through that shared m_session, so Connect must come first.
 * BrowseOPCItemIDs walks one level of hierarchical references into Tree nodes and infers a .NET
 * type for each child from one batched value read. Read and Write turn OPCItemList entries, whose
 * ItemID strings are parsed as NodeIds, into batched Read and Write service calls. A failed
 * keep-alive starts a SessionReconnectHandler whose completion swaps in the reconnected session,
 * and Disconnect tears the session down and clears all session-bound state.
 */
using Opc.Ua;
using Opc.Ua.Client;
using Opc.Ua.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Lorralor.Assemble.Model.Communication.OpcUa
{
    using Lorralor.Assemble.Model.Compatibility;

    #region Generic Class Declarations
    /// <summary>
    /// Client for an OPC UA server: connects, browses, reads and writes node values.
    /// </summary>
    public class OPC_UA
    {
        #region Fields
        /// <summary>
        /// Loaded on the first Connect and reused by later connections, because Connect only loads
        /// it while the field is null.
        /// </summary>
        private ApplicationConfiguration m_configuration;
        private ApplicationInstance m_application;
        /// <summary>
        /// Becomes true once the certificate check succeeds. Later Connect calls then skip both the
        /// check and the validator subscription, so the validation handler is attached only once
        /// per object.
        /// </summary>
        private bool m_haveAppCertificate;
        /// <summary>
        /// The live session. It is null before Connect and after Disconnect, and
        /// Session_ReconnectComplete replaces it with the handler's session. IsConnected,
        /// HasSession and every service call read it directly.
        /// </summary>
        private Session m_session;
        /// <summary>
        /// Non-null only while a reconnect is running. Session_KeepAlive checks it for null, so at
        /// most one reconnect is in flight at a time. Session_ReconnectComplete and Disconnect set
        /// it back to null.
        /// </summary>
        private SessionReconnectHandler m_reconnectHandler;
        /// <summary>
        /// Bound to the session that existed when it was created. Disconnect clears it, so the next
        /// Browse or Write creates a new browser for the new session. BrowseOPCItemIDs always
        /// replaces it.
        /// </summary>
        private Browser m_browser;
        /// <summary>
        /// Maps attribute ids to names. attributeIdToString fills it on its first call.
        /// </summary>
        private System.Collections.Hashtable m_attributeMap;
        /// <summary>
        /// Copied from the configuration's AutoAcceptUntrustedCertificates when the certificate
        /// loads. The validation handler uses it to decide whether untrusted server certificates
        /// are accepted.
        /// </summary>
        private bool m_autoAccept = false;
        /// <summary>
        /// Invocation list behind the ServerClosed event. Session_SessionClosing raises it.
        /// </summary>
        private Event_ServerClosed m_srvEvent;
        /// <summary>
        /// Invocation list behind CertificateEvent. When it holds any handler, that handler alone
        /// makes the validation decision and the built-in logic below is skipped.
        /// </summary>
        private certificateValidation m_certificateEvent;
        /// <summary>
        /// Name given to the last session that was created successfully.
        /// </summary>
        private string m_sessionName;
        /// <summary>
        /// Identity used for the last session: anonymous when no user name was given, otherwise
        /// user name and password.
        /// </summary>
        private UserIdentity m_userIdentity;
        private bool m_bTrace = false;
        #endregion

        #region public Events
        /// <summary>
        /// Event_ServerClosed()
        /// </summary>
        public event Event_ServerClosed ServerClosed
        {
            // Adds without a lock. It reads the current delegate, combines it with the new
            // handler, and publishes the result only if no other thread changed the field in
            // between; otherwise it reads again and retries. This keeps concurrent subscribers
            // from losing each other's handlers.
            add
            {
                Event_ServerClosed srv, srv_old;
                do
                {
                    srv_old = m_srvEvent;
                    srv = srv_old + value;
                } while (System.Threading.Interlocked.CompareExchange<Event_ServerClosed>(ref m_srvEvent, srv, srv_old) != srv_old);
            }
            // Removes with the same compare-and-retry loop. Removing a handler that is not
            // attached leaves the list unchanged. Removing the last handler leaves the field null,
            // which Session_SessionClosing checks before raising.
            remove
            {
                Event_ServerClosed srv, srv_old;
                do
                {
                    srv_old = m_srvEvent;
                    srv = srv_old - value;
                } while (System.Threading.Interlocked.CompareExchange<Event_ServerClosed>(ref m_srvEvent, srv, srv_old) != srv_old);
            }
        }

        /// <summary>
        /// certificateValidation();
        /// </summary>
        public event certificateValidation CertificateEvent
        {
            // Same compare-and-retry add as ServerClosed. Attaching any handler here hands all
            // certificate decisions to the subscriber.
            add
            {
                certificateValidation eve, eve_old;
                do
                {
                    eve_old = m_certificateEvent;
                    eve = eve_old + value;
                } while (System.Threading.Interlocked.CompareExchange<certificateValidation>(ref m_certificateEvent, eve, eve_old) != eve_old);
            }
            // Compare-and-retry removal. Once the list is empty again,
            // CertificateValidator_CertificateValidation falls back to its own accept logic.
            remove
            {
                certificateValidation eve, eve_old;
                do
                {
                    eve_old = m_certificateEvent;
                    eve = eve_old - value;
                } while (System.Threading.Interlocked.CompareExchange<certificateValidation>(ref m_certificateEvent, eve, eve_old) != eve_old);
            }
        }
        #endregion

        /// <summary>
        /// Turns on the extra LogMfc.Debug output in IsConnected, Connect, the namespace lookup,
        /// browsing, reads, writes, certificate checks and notifications.
        /// </summary>
        public bool Trace
        {
            get { return m_bTrace; }
            set { m_bTrace = value; }
        }

        /// <summary>
        /// True only when a session exists and its keep-alive has not stopped. A session that lost
        /// keep-alive reports false here while HasSession stays true, for example during a
        /// reconnect.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                var isConnected = m_session != null && m_session.KeepAliveStopped == false; ;
                if (Trace)
                {
                    // With Trace on, every query of this property writes a short marker to the
                    // log: C01 when connected, C00 when not.
                    if (isConnected == true)
                    {
                        Lorralor.Assemble.Model.Compatibility.LogMfc.Debug("C01");
                    }
                    else
                    {
                        Lorralor.Assemble.Model.Compatibility.LogMfc.Debug("C00");
                    }
                }
                return isConnected;
            }
        }

        /// <summary>
        /// Tests only whether a session object exists, whatever its keep-alive state.
        /// </summary>
        public bool HasSession
        {
            get { return (m_session != null); }
        }

        /// <summary>
        /// The reference can be replaced after an automatic reconnect. Callers should read it again
        /// rather than keep an old copy.
        /// </summary>
        public Session Session
        {
            get { return m_session; }
        }


        #region Public Static Methods
        /// <summary>
        /// Queries the discovery endpoint of a host for the endpoints of the available OPC UA servers.
        /// </summary>
        /// <param name="hostName">Name of the host (blank or 'localhost' for your own machine) to search.</param>
        /// <returns>A list of found server URLs.</returns>
        public static IList<string> GetUAServers(string hostName)
        {
            // Construct the Full Discovery Url
            string discoveryUrl = "opc.tcp://" + hostName + ":52601/UADiscovery"; // endpoint/uri
            System.Uri url = new System.Uri(discoveryUrl);

            int i, j;
            // Call FindServers() in the Discovery service.
            ApplicationDescriptionCollection servers = null;

            Discovery client = new Discovery();
            // Fills servers with one application description per registered server. A failure in
            // this call is not caught and reaches the caller.
            client.FindServers(url, ref servers);


            List<string> list = new List<string>();

            // Only each server's first discovery URL is queried. An error from GetEndpoints is
            // swallowed, so one unreachable server does not stop the scan. An error outside that
            // inner try, such as a server with no discovery URLs, is rethrown naming that server's
            // application.
            for (i = 0; i < servers.Count; i++)
            {
                try
                {
                    EndpointDescriptionCollection endpoints = null;
                    System.Uri discoveryEndpoint = new System.Uri(servers[i].DiscoveryUrls[0]);
                    try
                    {
                        client.GetEndpoints(discoveryEndpoint, ref endpoints);
                        // Every endpoint of a server is added. A server that offers several
                        // security modes therefore adds several entries, and identical URLs are
                        // not removed.
                        for (j = 0; j < endpoints.Count; j++)
                            list.Add(endpoints[j].EndpointUrl);
                    }
                    catch (System.Exception) { };
                }
                catch (System.Exception) { throw new System.Exception("There was some problem while processing this URL: " + servers[i].ApplicationName?.ToString()); }
            }

            // Empty when no server or no endpoint was found.
            return list;
        }
        #endregion

        /// <summary>
        /// Exposed to COM. It uses the fixed session name "TestClient" and an anonymous user.
        /// </summary>
        [ComVisible(true)]
        public void Connect(string url, string namespaceUri)
        {
            Connect(url, namespaceUri, "TestClient");
        }

        /// <summary>
        /// Connects to an OPC UA server with an anonymous user.
        /// </summary>
        /// <param name="url">Endpoint URL of the OPC UA server.</param>
        /// <param name="namespaceUri">Name of the node to look up below the root after connecting.</param>
        /// <param name="sessionName">Name of the session.</param>
        public void Connect(string url, string namespaceUri, string sessionName)
        {
            // Empty user name and password make the full overload choose an anonymous identity.
            Connect(url, namespaceUri, sessionName, string.Empty, string.Empty);
        }

        /// <summary>
        /// Connects in these steps: application instance, configuration, certificate check,
        /// endpoint selection, identity, session creation, event wiring, namespace lookup. Each
        /// async library call is awaited with .Result, so the calling thread blocks and failures
        /// arrive wrapped in AggregateException.
        /// </summary>
        public void Connect(string url, string namespaceUri, string sessionName, string userName, string password)
        {

            // Any earlier session is torn down first, so the object owns at most one session at a
            // time.
            if (m_session != null)
                Disconnect();

            if (m_application == null)
            {
                LogMfc.Debug("Creation of ApplicationInstance");
                // Created once per object. The configuration section name is FlashMfc.VolumeName
                // followed by "_UA_Config", so that value decides which configuration is loaded.
                m_application = new ApplicationInstance
                {
                    ApplicationName = "OpcUaClient",
                    ApplicationType = ApplicationType.Client,
                    ConfigSectionName = FlashMfc.VolumeName + "_UA_Config"
                };
            }

            if (m_configuration == null)
            {
                LogMfc.Debug("Creation of ApplicationConfiguration with section " + m_application.ConfigSectionName);
                m_configuration = m_application.LoadApplicationConfiguration(false).Result;
                if (m_configuration.TraceConfiguration != null)
                    LogMfc.Debug("   trace =" + m_configuration.TraceConfiguration.TraceMasks.ToString());
            }

            if (m_haveAppCertificate == false)
            {
                LogMfc.Debug("Check the application certificate.");
                // The arguments follow the library's signature of silent flag, minimum key size
                // and lifetime in months, so a certificate created here is valid for 12 months.
                m_haveAppCertificate = m_application.CheckApplicationInstanceCertificate(false, 0, 12).Result;
                if (!m_haveAppCertificate)
                {
                    // m_haveAppCertificate stays false, so the next Connect repeats the check.
                    throw new Exception("Application instance certificate invalid!");
                }
                else if (m_haveAppCertificate)
                {
                    LogMfc.Debug("Check the application certificate Loaded.");
                    // The configured ApplicationUri is replaced by the URI inside the certificate,
                    // so the session reports an application URI that matches its own certificate.
                    m_configuration.ApplicationUri = Opc.Ua.Utils.GetApplicationUriFromCertificate(m_configuration.SecurityConfiguration.ApplicationCertificate.Certificate);
                    if (m_configuration.SecurityConfiguration.AutoAcceptUntrustedCertificates)
                    {
                        m_autoAccept = true;
                    }
                    // Reached only inside the one-time certificate branch, so repeated Connect
                    // calls do not stack validation handlers.
                    m_configuration.CertificateValidator.CertificateValidation += new CertificateValidationEventHandler(CertificateValidator_CertificateValidation);
                    LogMfc.Debug("My Application Certificate Uri " + m_configuration.ApplicationUri + (m_autoAccept ? " [AutoAccept ON]" : " [AutoAccept OFF]"));
                }
                else
                {
                    LogMfc.Debug("My Application Certificate invalid");
                }
            }

            LogMfc.Debug("Connecting Server Url" + url);
            // useSecurity is true whenever this line runs, because a failed certificate check has
            // already thrown. 15000 ms bounds the endpoint discovery call.
            EndpointDescription endpointDescription = CoreClientUtils.SelectEndpoint(url, m_haveAppCertificate, 15000);
            // Only the text after the last '#' of the policy URI is logged, so
            // "...#Basic256Sha256" is logged as "Basic256Sha256". Without a '#', LastIndexOf
            // returns -1, the start index becomes 0, and the whole URI is logged.
            LogMfc.Debug("   Connecting SecurityPolicyUri:" + endpointDescription.SecurityPolicyUri.Substring(endpointDescription.SecurityPolicyUri.LastIndexOf('#') + 1));

            // A user name selects user name and password authentication; an empty or null one
            // selects an anonymous token.
            if (string.IsNullOrEmpty(userName))
            { m_userIdentity = new UserIdentity(new AnonymousIdentityToken()); }
            else
            { m_userIdentity = new UserIdentity(userName, password); }



            LogMfc.Debug("Create a session with OPC UA server. [" + sessionName + "]");
            EndpointConfiguration endpointConfiguration = EndpointConfiguration.Create(m_configuration);
            ConfiguredEndpoint endpoint = new ConfiguredEndpoint(null, endpointDescription, endpointConfiguration);
            // Passes false for updateBeforeConnect, a 60000 ms session timeout, the chosen
            // identity and no preferred locales. It blocks until the server answers.
            m_session = Session.Create(m_configuration, endpoint, false, sessionName, (uint)60000, m_userIdentity, null).Result;
            if (Trace)
            {
                LogMfc.Debug("    Session name[" + sessionName + "] SessionId=" + m_session.SessionId.ToString());
            }

            // Stored only after the session was created successfully.
            m_sessionName = sessionName;
            // Asks the server to return every diagnostic field with its responses.
            m_session.ReturnDiagnostics = DiagnosticsMasks.All;
            // Disconnect removes these handlers again. KeepAlive feeds the reconnect logic, and
            // with the 10000 ms interval a lost server is noticed within about ten seconds.
            m_session.KeepAlive += new KeepAliveEventHandler(Session_KeepAlive);
            m_session.SessionClosing += new System.EventHandler(Session_SessionClosing);
            m_session.KeepAliveInterval = 10000;
            m_session.Notification += new NotificationEventHandler(Session_Notification);

            if (Trace)
                LogMfc.Debug("    server namespaceUri [" + namespaceUri);
            // The lookup only produces trace output. A browse failure inside it propagates and
            // aborts Connect after m_session has already been assigned.
            LocateNamespace(namespaceUri);

            LogMfc.Debug("Connected to OPC Server[" + sessionName + "] SessionId:" + m_session.SessionId.ToString() + ") with Endpoint");

        }

        /// <summary>
        /// Forwards the session's closing notice to ServerClosed subscribers, passing the session
        /// as the sender.
        /// </summary>
        private void Session_SessionClosing(object sender, EventArgs e)
        {
            if (m_srvEvent != null)
                m_srvEvent(sender, e);
        }

        /// <summary>
        /// Looks for the node with the given name below the "Siemens" node of the root folder.
        /// </summary>
        /// <param name="namespaceUri">Browse name of the node to find.</param>
        private void LocateNamespace(string namespaceUri)
        {
            // Starts at the standard root folder in namespace 0 and browses one level down through
            // Browse, which follows hierarchical references.
            NodeId objectNode = new NodeId(Opc.Ua.Objects.RootFolder, 0);
            ReferenceDescriptionCollection referenceDescriptions;
            this.Browse(objectNode, out referenceDescriptions);
            foreach (var ii in referenceDescriptions)
            {
                if (Trace)
                    LogMfc.Debug("    Inside [" + ii.BrowseName.Name);
                // Only the first child whose browse name equals this literal is searched. The
                // outer break stops after it, whether or not the inner search matched.
                if (ii.BrowseName.Name == "Siemens")
                {
                    objectNode = (NodeId)ii.NodeId;
                    ReferenceDescriptionCollection referenceDescriptions2;
                    this.Browse(objectNode, out referenceDescriptions2);
                    foreach (var l in referenceDescriptions2)
                    {
                        if (Trace)
                            LogMfc.Debug("    Inside Siemens [" + ii.BrowseName.Name);
                        // namespaceUri is compared with browse names, not with namespace URIs. The
                        // first match ends the inner loop.
                        if (l.BrowseName.Name == namespaceUri)
                        {
                            if (Trace)
                                LogMfc.Debug("    NodeId Found namespaceUri " + l.NodeId.NamespaceIndex.ToString() + "::" + l.NodeId.Identifier.ToString());
                            // A match whose type definition is FolderType only adds another trace
                            // line; nothing is stored.
                            if (ExpandedNodeId.ToNodeId(l.TypeDefinition, null) == Opc.Ua.ObjectTypes.FolderType)
                            {
                                if (Trace)
                                    LogMfc.Debug("    Eureka NodeId " + l.NodeId.Identifier.ToString());
                            }
                            break;
                        }
                    }
                    break;
                }
            }

        }

        /// <summary>
        /// Returns 0 when every step succeeded and -1 when any step threw. Each step has its own
        /// try, so a failure in one still lets the later ones run.
        /// </summary>
        public int Disconnect()
        {
            int ret = 0;
            try
            {
                // The reconnect handler is disposed first. Because finally then nulls the field, a
                // late Session_ReconnectComplete from that handler fails its ReferenceEquals check
                // and cannot install a session after the teardown.
                if (m_reconnectHandler != null)
                {
                    try
                    {
                        m_reconnectHandler.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ret = -1;
                        LogMfc.Debug("m_reconnectHandler.Dispose():: Have exception, Go on with next step. message:" + ex.Message);
                    }
                }
                if (m_session != null)
                {
                    // Keep-alive and notification handlers are detached before Close, so a
                    // keep-alive failure during shutdown cannot start a new reconnect. A new
                    // delegate instance removes the old subscription because delegates compare
                    // equal by target and method.
                    m_session.KeepAlive -= new KeepAliveEventHandler(Session_KeepAlive);
                    m_session.Notification -= new NotificationEventHandler(Session_Notification);
                    try
                    {
                        // Waits up to 10000 ms for the server to confirm the close.
                        m_session.Close(10000);
                    }
                    catch (Exception ex)
                    {
                        ret = -1;
                        LogMfc.Debug("m_session.Close():: Have exception, Go on with next step. message:" + ex.Message);
                    }

                    // SessionClosing stays attached through Close, so a SessionClosing raised
                    // during Close still reaches ServerClosed subscribers.
                    m_session.SessionClosing -= new System.EventHandler(Session_SessionClosing);
                    try
                    {
                        m_session.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ret = -1;
                        LogMfc.Debug("m_session.Dispose():: Have exception, Go on with next step.  message:" + ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                ret = -1;
                LogMfc.Debug("Have exception, Go on with next step.  message:" + ex.Message);
            }
            finally
            {
                // Runs even after failures, so the object is always left ready for a new Connect.
                m_reconnectHandler = null;
                m_session = null;
                m_browser = null;
            }

            return ret;
        }


        /// <summary>
        /// Browses the children of a tree node (or of the root folder) and fills in their data types.
        /// </summary>
        /// <param name="szFilter">Not used.</param>
        /// <param name="parentTree">Node whose children are browsed; null to start at the root folder.</param>
        /// <returns>0 if all goes well; negative value otherwise.</returns>
        public int BrowseOPCItemIDs(string szFilter, ref OPC_UA.Tree parentTree)
        {
            // Always makes a new browser for the current session, and it becomes the shared
            // m_browser that later Browse calls reuse.
            m_browser = new Browser(m_session);

            Opc.Ua.NodeId occursRelativeTo;

            // With no parent, a new root node is created and the server's root folder is browsed.
            // Because parentTree is passed by ref, the caller receives the new node.
            if (parentTree == null)
            {
                occursRelativeTo = new Opc.Ua.NodeId(Opc.Ua.Objects.RootFolder, 0);

                // first create node for der root
                parentTree = new OPC_UA.Tree();
                parentTree.DataType = typeof(String);
                parentTree.Caption = "Siemens";
            }
            else
            {
                // An existing node can only be expanded if an earlier browse stored its reference.
                // The node created at the root has none, so passing it back returns -1.
                ReferenceDescription reference = parentTree.refDescription;
                if (reference == null)
                    return -1;

                occursRelativeTo = (NodeId)reference.NodeId;
                // Old children are dropped, so browsing the same node again refreshes its children
                // instead of adding duplicates.
                parentTree.Childs.Clear();
            }

            ReferenceDescriptionCollection references;

            // Browse either returns 0 or throws, so browse exceptions reach the caller rather than
            // a negative return value.
            int error = this.Browse(occursRelativeTo, out references);

            if (references == null)
                return -1;

            if (error == 0)
            {
                // Checked marks a node whose children have been browsed.
                if (parentTree != null) parentTree.Checked = true;

                ReadValueIdCollection atributesToRead = new ReadValueIdCollection();

                for (int i = 0; i < references.Count; i++)
                {
                    // References that point to other servers carry absolute ids and are skipped.
                    // Children and read requests are added together, so result j always belongs to
                    // Childs[j].
                    if (references[i].NodeId.IsAbsolute == false)
                    {
                        Tree tempNode;
                        tempNode = new Tree();
                        tempNode.Caption = references[i].BrowseName.Name;
                        tempNode.refDescription = references[i];
                        tempNode.NodeID = references[i].NodeId.ToString();
                        // Each child's Value attribute is requested; the type of the value
                        // returned decides the child's DataType.
                        atributesToRead.Add(new ReadValueId
                        {
                            NodeId = (NodeId)references[i].NodeId,
                            AttributeId = Attributes.Value
                        });
                        parentTree.Childs.Add(tempNode);
                    }
                }

                // Read all the atributs for all children at once
                int atributesToReadCount = atributesToRead.Count;
                DataValueCollection readValueResults = null;
                DiagnosticInfoCollection diagnosticInfos = null;

                if (atributesToRead.Count > 0)
                {
                    // One Read covers every child, with maxAge 0 and no timestamps, since only
                    // each value's type is used.
                    ResponseHeader responseHeader = this.m_session.Read(null, 0, Opc.Ua.TimestampsToReturn.Neither, atributesToRead, out readValueResults, out diagnosticInfos);
                    // Throws if the server returned a different number of results than requested,
                    // so the loop below sees exactly one result per child.
                    ClientBase.ValidateResponse(readValueResults, atributesToRead);
                    ClientBase.ValidateDiagnosticInfos(diagnosticInfos, atributesToRead);


                    // For example, with children A holding an Int32 and B returning a Bad status,
                    // A.DataType becomes int and B.DataType becomes StatusCode.
                    for (int j = 0; j < readValueResults.Count; j++)
                    {
                        Opc.Ua.BuiltInType builtInType;
                        if (j < atributesToReadCount)
                        {
                            // read atributes of children

                            if (readValueResults[j].StatusCode == StatusCodes.BadAttributeIdInvalid)
                            {
                                continue;
                            }

                            // get browse name for attribute.
                            string browseName = Opc.Ua.Attributes.GetBrowseName(atributesToRead[j].AttributeId);

                            // convert the value to a display string.
                            if (Opc.Ua.StatusCode.IsBad(readValueResults[j].StatusCode))
                            {
                                // Any other Bad status sets the child's type to StatusCode instead
                                // of a value type.
                                builtInType = BuiltInType.StatusCode;
                                string displayValue = Opc.Ua.Utils.Format("{0}", readValueResults[j].StatusCode);
                            }
                            else
                            {
                                // Takes the built-in type from the returned value. Types that
                                // ToSystemType has no case for become string.
                                builtInType = Opc.Ua.TypeInfo.Construct(readValueResults[j].Value).BuiltInType;
                                string displayValue = Opc.Ua.Utils.Format("{0}", readValueResults[j].Value);
                            }
                        }
                        else
                        {
                            if (readValueResults[j].StatusCode == StatusCodes.BadNodeIdUnknown)
                            {
                                continue;
                            }

                            string referenceText = Opc.Ua.Utils.Format("{0}", references[j - atributesToReadCount]);

                            if (Opc.Ua.StatusCode.IsBad(readValueResults[j].StatusCode))
                            {
                                builtInType = BuiltInType.Null;
                                string displayValue = Opc.Ua.Utils.Format("{0}", readValueResults[j].StatusCode);
                            }
                            else
                            {
                                builtInType = Opc.Ua.TypeInfo.Construct(readValueResults[j].Value).BuiltInType;
                                string displayValue = Opc.Ua.Utils.Format("{0}", readValueResults[j].Value);
                            }
                        }

                        // Overwrites the default type only for children that reached this line.
                        parentTree.Childs[j].DataType = ToSystemType(builtInType);
                    }

                }

            }

            return error;
        }

        /// <summary>
        /// Maps an OPC UA built-in type to the matching .NET type.
        /// </summary>
        private System.Type ToSystemType(Opc.Ua.BuiltInType type)
        {
            // Maps OPC UA built-in types to .NET types. Two choices differ from a direct match:
            // ByteString maps to string, and Integer and UInteger both map to int. Enumeration
            // maps to System.Enum, and every type without a case, including Null, maps to string.
            switch (type)
            {
                case BuiltInType.Boolean:
                    return typeof(bool);
                case BuiltInType.Byte:
                    return typeof(byte);
                case BuiltInType.Int16:
                    return typeof(short);
                case BuiltInType.UInt16:
                    return typeof(ushort);
                case BuiltInType.Int32:
                    return typeof(int);
                case BuiltInType.UInt32:
                    return typeof(uint);
                case BuiltInType.Int64:
                    return typeof(long);
                case BuiltInType.UInt64:
                    return typeof(ulong);
                case BuiltInType.Float:
                    return typeof(float);
                case BuiltInType.Double:
                    return typeof(double);
                case BuiltInType.String:
                    return typeof(string);
                case BuiltInType.DateTime:
                    return typeof(DateTime);
                case BuiltInType.Guid:
                    return typeof(Guid);
                case BuiltInType.ByteString:
                    return typeof(string);
                case BuiltInType.XmlElement:
                    return typeof(System.Xml.XmlElement);
                case BuiltInType.NodeId:
                    return typeof(NodeId);
                case BuiltInType.ExpandedNodeId:
                    return typeof(ExpandedNodeId);
                case BuiltInType.StatusCode:
                    return typeof(StatusCode);
                case BuiltInType.QualifiedName:
                    return typeof(QualifiedName);
                case BuiltInType.LocalizedText:
                    return typeof(LocalizedText);
                case BuiltInType.ExtensionObject:
                    return typeof(ExtensionObject);
                case BuiltInType.DataValue:
                    return typeof(DataValue);
                case BuiltInType.Variant:
                    return typeof(Variant);
                case BuiltInType.DiagnosticInfo:
                    return typeof(DiagnosticInfo);
                case BuiltInType.Integer:
                    return typeof(int);
                case BuiltInType.UInteger:
                    return typeof(int);
                case BuiltInType.Enumeration:
                    return typeof(System.Enum);
                default:
                    return typeof(string);
            }
        }

        private void ProcessReferences(ReferenceDescriptionCollection references)
        {
        }

        /// <summary>
        /// Reuses m_browser or creates one for the current session. The reference type and the 5000
        /// reference limit are set again on every call, so they apply no matter which method
        /// created the browser.
        /// </summary>
        public int Browse(NodeId nodeId, out ReferenceDescriptionCollection browseResults)
        {
            int ret = 0;
            if (m_browser == null)
                m_browser = new Browser(m_session);

            m_browser.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HierarchicalReferences;
            browseResults = null;
            // Any browse failure is rethrown to the caller, so 0 is the only value this method
            // returns.
            try
            {
                m_browser.MaxReferencesReturned = 5000;
                browseResults = m_browser.Browse(nodeId);

            }
            catch (System.Exception)
            {
                ret = -1;
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Performs a read on all NodeIds in the itemList and return values in itemList[].DV
        /// </summary>
        /// <param name="itemList">Nodes to read.</param>
        public void Read(ref OPCItemList itemList)
        {
            // Read the var values of all nodes of the itemList at once.

            NodeIdCollection nodesToRead = new NodeIdCollection();
            // Each ItemID must be a NodeId string such as "ns=3;s=Motor.Speed", meaning namespace
            // 3 with a string identifier. An invalid string throws here, before any server call.
            foreach (OPCItem var in itemList)
            {
                string path = var.ItemID;
                if (Trace)
                    LogMfc.Debug("ReadValues:path: " + path);
                NodeId loopNodeId = NodeId.Parse(path);
                nodesToRead.Add(loopNodeId);
            }


            DataValueCollection results;
            // One Read covers all items. Results come back in request order, so results[i] belongs
            // to itemList[i].
            ReadValues(nodesToRead, out results);
            for (int i = 0; i < nodesToRead.Count; i++)
            {
                itemList[i].DataValue = results[i].Value;
                // The server timestamp is converted to local time.
                itemList[i].Timestamp = results[i].ServerTimestamp.ToLocalTime();
                // Quality receives the raw status code even when it is Good. Error is written only
                // for non-Good results, so a good read does not reset an Error set earlier.
                itemList[i].Quality = results[i].StatusCode.Code;
                if (results[i].StatusCode != StatusCodes.Good)
                {
                    itemList[i].Error = results[i].StatusCode.Code;
                }


            }
        }

        /// <summary>
        /// Reads whatever attributes the caller requested, with both timestamps. The diagnostics
        /// are discarded.
        /// </summary>
        private void ReadAttributes(ReadValueIdCollection nodesToRead, out DataValueCollection results)
        {
            results = null;
            DiagnosticInfoCollection diagnosticInfos = null;
            ResponseHeader responseHeader = this.m_session.Read(
                null,
                0,
                Opc.Ua.TimestampsToReturn.Both,
                nodesToRead,
                out results,
                out diagnosticInfos);
        }

        /// <summary>
        /// Parses one path and delegates to ReadValues, so results has a single entry.
        /// </summary>
        private void ReadValue(string path, out DataValueCollection results)
        {
            string nodePath = path;

            if ((this.Trace))
            {
                LogMfc.Debug("ReadValues:path: " + nodePath);
            }

            NodeIdCollection nodesToRead = new NodeIdCollection();



            nodesToRead.Add(NodeId.Parse(nodePath));
            ReadValues(nodesToRead, out results);
        }


        /// <summary>
        /// Reads the values.
        /// </summary>
        /// <param name="nodesToRead">The nodes to read.</param>
        /// <param name="results">The results.</param>
        public ResponseHeader ReadValues(NodeIdCollection nodesToRead, out DataValueCollection results)
        {
            // Requests the Value attribute of every node. Handle is a client-side tag holding the
            // attribute name and is not used by the server.
            results = null;
            ReadValueIdCollection atributesToRead = new ReadValueIdCollection();
            for (int i = 0; i < nodesToRead.Count; i++)
            {
                atributesToRead.Add(
                        new ReadValueId
                        {
                            NodeId = nodesToRead[i],
                            AttributeId = Attributes.Value,
                            Handle = attributeIdToString(Attributes.Value)
                        });
            }
            DiagnosticInfoCollection diagnosticInfos = null;
            // maxAge 0 asks the server for a fresh value rather than a cached one. The response
            // header goes back to the caller, and the diagnostics are dropped.
            return this.m_session.Read(
                                null,
                                0,
                                Opc.Ua.TimestampsToReturn.Both,
                                atributesToRead,
                                out results,
                                out diagnosticInfos);
        }


        /// <summary>
        /// Writes the values of all items of the list; each value is converted to the current data type of its node.
        /// </summary>
        /// <param name="itemList">Items with node ids and new values.</param>
        public void Write(OPCItemList itemList)
        {
            // For each item, the ItemID is parsed and the node's current value is read to learn
            // its runtime type. The new value is converted to that type, and all converted values
            // are sent in one Write.
            NodeIdCollection nodesToWrite = new NodeIdCollection();
            DataValueCollection values = new DataValueCollection();
            foreach (OPCItem var in itemList)
            {
                string path = var.ItemID;
                if (Trace)
                    LogMfc.Debug("WriteValue:path: " + path);
                NodeId id = NodeId.Parse(path);
                nodesToWrite.Add(id);
                if (m_browser == null)
                    m_browser = new Browser(m_session);

                // Costs one extra round trip per item. The node must already hold a value, because
                // that value's runtime type drives the conversion below.
                Opc.Ua.DataValue result = m_session.ReadValue(id);


                // Lets 0 and 1 be written to Boolean nodes. An int 0 prints as "0" and becomes
                // false through ToInt16, an int 1 becomes true, and a string "True" becomes true.
                if (result.Value.GetType() == typeof(Boolean))
                {
                    if (var.DataValue.ToString() == "0" || var.DataValue.ToString() == "False")
                        var.DataValue = Convert.ToBoolean(Convert.ToInt16(var.DataValue));
                    else if (var.DataValue.ToString().ToUpper() == "1" || var.DataValue.ToString().ToUpper() == "TRUE")
                        var.DataValue = Convert.ToBoolean(var.DataValue);
                }

                // Converts to the node's current type. For example, DataValue "12" against a node
                // holding an Int16 becomes short 12. A value that cannot convert throws here,
                // before anything is written.
                Opc.Ua.Variant tempVariant = new Opc.Ua.Variant((System.Convert.ChangeType(var.DataValue, result.Value.GetType())));
                values.Add(new DataValue(tempVariant));
            }
            {
                StatusCodeCollection results;
                this.WriteValues(nodesToWrite, values, out results);

                // A Bad status in the first result becomes an exception carrying its symbolic
                // name.
                if (Opc.Ua.StatusCode.IsBad(results[0]))
                    throw new System.Exception(StatusCode.LookupSymbolicId(results[0].Code));
            }
        }


        /// <summary>
        /// The target type is the runtime type of the object passed as type. Passing (short)0, for
        /// example, makes valueIn "7" become short 7. Any failure, including a Bad status, is
        /// rethrown with the message prefixed by "Write Failed ".
        /// </summary>
        private void WriteValue(NodeId nodesId, string valueIn, object type)
        {
            try
            {
                NodeIdCollection nodesToWrite = new NodeIdCollection();
                DataValueCollection values = new DataValueCollection();
                StatusCodeCollection results;
                Opc.Ua.Variant tempVariant = new Opc.Ua.Variant((System.Convert.ChangeType(valueIn, type.GetType())));
                nodesToWrite.Add(nodesId);
                values.Add(new DataValue(tempVariant));
                this.WriteValues(nodesToWrite, values, out results);

                if (Opc.Ua.StatusCode.IsBad(results[0]))
                    throw new System.Exception(StatusCode.LookupSymbolicId(results[0].Code));
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Write Failed " + ex.Message);
            }
        }

        /// <summary>
        /// Pairs nodesToWrite[ii] with values[ii] by index, so values needs at least as many
        /// entries as there are nodes. Each write targets the Value attribute, and diagnostics are
        /// discarded.
        /// </summary>
        private void WriteValues(NodeIdCollection nodesToWrite, DataValueCollection values, out StatusCodeCollection results)
        {
            results = null;
            DiagnosticInfoCollection diagnosticInfos = null;

            WriteValueCollection nodesToRead = new WriteValueCollection();

            for (int ii = 0; ii < nodesToWrite.Count; ii++)
            {
                nodesToRead.Add(
                                new WriteValue()
                                {
                                    NodeId = nodesToWrite[ii],
                                    AttributeId = Attributes.Value,
                                    Handle = attributeIdToString(Attributes.Value),
                                    Value = values[ii]
                                }
                               );

            }
            this.m_session.Write(null, nodesToRead, out results, out diagnosticInfos);
        }

        /// <summary>
        /// Called when certificate validation needs to made.
        /// </summary>
        private void CertificateValidator_CertificateValidation(Opc.Ua.CertificateValidator validator, Opc.Ua.CertificateValidationEventArgs e)
        {
            // Subject name plus hex thumbprint; used only to identify the certificate in log
            // lines.
            string key = e.Certificate.SubjectName?.ToString() + ":" + e.Certificate.GetCertHashString();

            // A subscriber takes over completely: the built-in accept logic is skipped, and the
            // subscriber must set e.Accept itself.
            if (this.m_certificateEvent != null)
            {
                if (Trace)
                    LogMfc.Debug("◎M2.CertificateValidation.s:[" + key);
                m_certificateEvent(validator, e);
                return;
            }
            // Only the untrusted-certificate error is handled. For any other validation error,
            // Accept is left as it came in.
            if (e.Error.StatusCode == StatusCodes.BadCertificateUntrusted)
            {
                // Starts from the auto-accept setting. It is then accepted if auto-accept is on or
                // the thumbprint equals the fixed literal.
                e.Accept = m_autoAccept;
                if (m_autoAccept || e.Certificate.GetCertHashString() == "AC8A7F9B388E99663CD96DC085B86DBA2C4E70D9")
                {
                    e.Accept = true;
                    try
                    {
                        // An accepted certificate is added to the trusted peer store, so later
                        // connections pass validation without coming here. A store failure is only
                        // logged, and the certificate is still accepted for this connection.
                        using (ICertificateStore store = m_configuration.SecurityConfiguration.TrustedPeerCertificates.OpenStore())
                        {
                            store.Add(e.Certificate);
                        }
                        LogMfc.Debug("◎M2.CertificateValidation:Won't Ask again to accept, until you remove trust. [" + key);
                    }
                    catch (System.Exception ex)
                    {
                        LogMfc.Debug("◎M2.CertificateValidation:Error" + key + ", message=" + ex.Message);
                    }
                }
                else
                {
                    // In this branch auto-accept is off, so Accept remains false and the
                    // connection is refused.
                    LogMfc.Debug("◎M2.CertificateValidation:Accpt it!!, because you are using server (like dadotnet) that is not supposed to have signed certificate [" + key);
                    return;
                }
            }
            else
            {
                LogMfc.Debug("◎M2.CertificateValidation:Accpt it!! , because you are not using server (like matrikon) that issue a validation error." + key);
            }
        }

        /// <summary>
        /// Called when session keep alive is returned.
        /// </summary>
        private void Session_KeepAlive(Opc.Ua.Client.Session session, Opc.Ua.Client.KeepAliveEventArgs e)
        {
            // Only a non-good keep-alive status starts a reconnect. The null check on the handler
            // allows a single reconnect at a time, and BeginReconnect retries every 10000 ms until
            // it completes.
            if ((e.Status != null) && Opc.Ua.ServiceResult.IsNotGood(e.Status))
            {
                LogMfc.Debug(String.Format("Session KeepAlive Event: {0} {1}/{2}", e.Status, session.OutstandingRequestCount, session.DefunctRequestCount));
                if (m_reconnectHandler == null)
                {
                    LogMfc.Debug("Session KeepAlive Event: Reconnect, from my own control =" + m_session.SessionId.ToString());
                    this.m_reconnectHandler = new SessionReconnectHandler();
                    this.m_reconnectHandler.BeginReconnect(session, 10000, new EventHandler(Session_ReconnectComplete));
                }
            }
        }
        /// <summary>
        /// Called when a re-connect attempt was completed.
        /// </summary>
        private void Session_ReconnectComplete(object sender, EventArgs e)
        {
            // Ignores completion from a handler that is no longer current, for example one that
            // Disconnect has already disposed and cleared.
            if (!Object.ReferenceEquals(sender, this.m_reconnectHandler))
            {
                return;
            }

            // Takes the handler's session, which may be a new object, then disposes and clears the
            // handler so the next keep-alive failure can start a fresh reconnect.
            m_session = m_reconnectHandler.Session;
            this.m_reconnectHandler.Dispose();
            this.m_reconnectHandler = null;
            LogMfc.Debug("Session KeepAlive Event: Reconnected SessionId= " + m_session.SessionId.ToString());
        }


        /// <summary>
        /// Called when a publish event from the server was received.
        /// </summary>
        public void Session_Notification(Session session, NotificationEventArgs e)
        {
            // Every publish response is logged with the session, the subscription and the count of
            // notifications.
            LogMfc.Debug("⚡⚡C00.Session_Notification:Session.SessionId=" + m_session.SessionId.ToString() + ", Subscription.Id=" + e.Subscription.Id.ToString() + ", NotificationMessage.NotificationData.Count=" + e.NotificationMessage.NotificationData.Count);
            if (Trace && e.NotificationMessage.NotificationData.Count > 0)
            {
                NotificationMessage message = e.NotificationMessage;
                if (message.NotificationData.Count > 0)
                {
                    // With Trace on, each data change is logged under the Handle of its monitored
                    // item. The key is null when that Handle is not a string.
                    IList<MonitoredItemNotification> notifications = message.GetDataChanges(false);
                    foreach (var ii in notifications)
                    {
                        string key = e.Subscription.FindItemByClientHandle(ii.ClientHandle).Handle as string;
                        LogMfc.Debug("⚡⚡C01.Session_Notification:[" + key + "] value=" + ii.Value?.ToString());
                    }
                }
            }
        }

        #region Atribute hash table and ToString methods

        /// <summary>
        /// Converts a node attribute id to a string.
        /// </summary>
        public string attributeIdToString(uint attributeId)
        {
            // Filled on first use with the standard attribute ids 1 to 22; for example, 13 maps to
            // Value, matching Attributes.Value. Keys are stored as uint, so the boxed uint
            // argument finds them.
            if (m_attributeMap == null)
            {
                m_attributeMap = new Hashtable();
                m_attributeMap.Add(17u, "AccessLevel");
                m_attributeMap.Add(16u, "ArrayDimensions");
                m_attributeMap.Add(3u, "BrowseName");
                m_attributeMap.Add(11u, "ContainsNoLoops");
                m_attributeMap.Add(14u, "DataType");
                m_attributeMap.Add(5u, "Description");
                m_attributeMap.Add(4u, "DisplayName");
                m_attributeMap.Add(12u, "EventNotifier");
                m_attributeMap.Add(21u, "Executable");
                m_attributeMap.Add(20u, "Historizing");
                m_attributeMap.Add(10u, "InverseName");
                m_attributeMap.Add(8u, "IsAbstract");
                m_attributeMap.Add(19u, "MinimumSamplingInterval");
                m_attributeMap.Add(2u, "NodeClass");
                m_attributeMap.Add(1u, "NodeId");
                m_attributeMap.Add(9u, "Symmetric");
                m_attributeMap.Add(18u, "UserAccessLevel");
                m_attributeMap.Add(22u, "UserExecutable");
                m_attributeMap.Add(7u, "UserWriteMask");
                m_attributeMap.Add(13u, "Value");
                m_attributeMap.Add(15u, "ValueRank");
                m_attributeMap.Add(6u, "WriteMask");
            }
            // The Hashtable indexer returns null for a missing key, so an unknown id gives null
            // rather than an exception.
            return (string)m_attributeMap[attributeId];
        }


        /// <summary>
        /// Attributes the value to string.
        /// </summary>
        /// <param name="nodeRead">The node read.</param>
        /// <param name="result">The result.</param>
        public string attributeValueToString(Opc.Ua.ReadValueId nodeRead, DataValue result)
        {


            // A missing result or a null value gives an empty string.
            if (result == null || result.Value == null)
            {
                return string.Empty;
            }

            string value = string.Empty;

            // Formats enum and bit-mask attributes as names. A value of the wrong CLR type gives
            // "Unexpected data type: " followed by its type name, and any other attribute falls
            // back to the value's ToString.
            switch (nodeRead.AttributeId)
            {
                case Attributes.NodeClass:
                    {
                        // NodeClass is expected as int and mapped to its name. A number with no
                        // matching case gives "Unknown".
                        if (result.Value.GetType() == typeof(int))
                        {
                            switch ((NodeClass)((int)result.Value))
                            {
                                case NodeClass.Unspecified: { value = "Unspecified"; break; }
                                case NodeClass.Object: { value = "Object"; break; }
                                case NodeClass.Variable: { value = "Variable"; break; }
                                case NodeClass.Method: { value = "Method"; break; }
                                case NodeClass.ObjectType: { value = "ObjectType"; break; }
                                case NodeClass.VariableType: { value = "VariableType"; break; }
                                case NodeClass.ReferenceType: { value = "ReferenceType"; break; }
                                case NodeClass.DataType: { value = "DataType"; break; }
                                case NodeClass.View: { value = "View"; break; }
                                default: { value = "Unknown"; break; }
                            }
                        }
                        else
                        {
                            value = "Unexpected data type: " + result.Value.GetType().ToString();
                        }
                        break;
                    }

                case Attributes.WriteMask:
                case Attributes.UserWriteMask:
                    {
                        // Each set bit adds its name, separated by ", ". For example, a mask with
                        // the AccessLevel and BrowseName bits gives "AccessLevel, BrowseName", and
                        // 0 gives "None".
                        if (result.Value.GetType() == typeof(uint))
                        {
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.AccessLevel) == (uint)AttributeWriteMask.AccessLevel)
                            {
                                value = "AccessLevel";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.BrowseName) == (uint)AttributeWriteMask.BrowseName)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "BrowseName";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.ContainsNoLoops) == (uint)AttributeWriteMask.ContainsNoLoops)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "ContainsNoLoops";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.DataType) == (uint)AttributeWriteMask.DataType)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "DataType";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.Description) == (uint)AttributeWriteMask.Description)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "Description";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.DisplayName) == (uint)AttributeWriteMask.DisplayName)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "DisplayName";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.EventNotifier) == (uint)AttributeWriteMask.EventNotifier)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "EventNotifier";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.Executable) == (uint)AttributeWriteMask.Executable)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "Executable";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.Historizing) == (uint)AttributeWriteMask.Historizing)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "Historizing";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.InverseName) == (uint)AttributeWriteMask.InverseName)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "InverseName";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.IsAbstract) == (uint)AttributeWriteMask.IsAbstract)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "IsAbstract";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.MinimumSamplingInterval) == (uint)AttributeWriteMask.MinimumSamplingInterval)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "MinimumSamplingInterval";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.Symmetric) == (uint)AttributeWriteMask.Symmetric)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "Symmetric";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.UserAccessLevel) == (uint)AttributeWriteMask.UserAccessLevel)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "UserAccessLevel";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.UserExecutable) == (uint)AttributeWriteMask.UserExecutable)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "UserExecutable";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.UserWriteMask) == (uint)AttributeWriteMask.UserWriteMask)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "UserWriteMask";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.ValueRank) == (uint)AttributeWriteMask.ValueRank)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "ValueRank";
                            }
                            if ((((uint)result.Value) & (uint)AttributeWriteMask.WriteMask) == (uint)AttributeWriteMask.WriteMask)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "WriteMask";
                            }

                            if (value.Length == 0)
                            {
                                value = "None";
                            }
                        }
                        else
                        {
                            value = "Unexpected data type: " + result.Value.GetType().ToString();
                        }
                        break;
                    }

                case Attributes.EventNotifier:
                    {
                        // Same comma list for the event notifier byte. The subscribe bit is shown
                        // as "Subscribe", and 0 gives "None".
                        if (result.Value.GetType() == typeof(byte))
                        {
                            if ((((byte)result.Value) & EventNotifiers.HistoryRead) == EventNotifiers.HistoryRead)
                            {
                                value = "HistoryRead";
                            }
                            if ((((byte)result.Value) & EventNotifiers.HistoryWrite) == EventNotifiers.HistoryWrite)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "HistoryWrite";
                            }
                            if ((((byte)result.Value) & EventNotifiers.SubscribeToEvents) == EventNotifiers.SubscribeToEvents)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "Subscribe";
                            }
                            if (value.Length == 0)
                            {
                                value += "None";
                            }
                        }
                        else
                        {
                            value = "Unexpected data type: " + result.Value.GetType().ToString();
                        }
                        break;
                    }

                case Attributes.DataType:
                    {
#pragma warning disable 612, 618
                        if (result.Value.GetType() == typeof(NodeId))
                        {
                            NodeId nodeId = (NodeId)result.Value;
                            INode temp = this.m_session.NodeCache.Find(nodeId);
                            if (temp != null)
                            {
                                value = string.Format("{0}", temp);
                            }
                            else
                            {
                                value = string.Format("{0}", nodeId);
                            }
                        }
                        else
                        {
                            value = "Unexpected data type: " + result.Value.GetType().ToString();
                        }
#pragma warning restore 612, 618
                        break;
                    }

                case Attributes.AccessLevel:
                case Attributes.UserAccessLevel:
                    {
                        // For example, byte 3 has the CurrentRead and CurrentWrite bits set and
                        // gives "Read, Write"; 0 gives "None".
                        if (result.Value.GetType() == typeof(byte))
                        {
                            if ((((byte)result.Value) & AccessLevels.CurrentRead) == AccessLevels.CurrentRead)
                            {
                                value = "Read";
                            }
                            if ((((byte)result.Value) & AccessLevels.CurrentWrite) == AccessLevels.CurrentWrite)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "Write";
                            }
                            if ((((byte)result.Value) & AccessLevels.HistoryRead) == AccessLevels.HistoryRead)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "HistoryRead";
                            }
                            if ((((byte)result.Value) & AccessLevels.HistoryWrite) == AccessLevels.HistoryWrite)
                            {
                                if (value.Length > 0)
                                {
                                    value += ", ";
                                }
                                value += "HistoryWrite";
                            }

                            if (value.Length == 0)
                            {
                                value = "None";
                            }
                        }
                        else
                        {
                            value = "Unexpected data type: " + result.Value.GetType().ToString();
                        }
                        break;
                    }

                // Any other attribute is shown with its value's ToString.
                default:
                    {
                        value = result.Value.ToString();
                        break;
                    }
            }

            return value;
        }


        /// <summary>
        /// Plain data holder for one alarm or event record. Strings start empty, times at
        /// DateTime.MinValue and flags at false, so fields that were never filled keep these
        /// defaults.
        /// </summary>
        public class AEEvent_Type
        {
            public int Severity = 0;
            public string Sourceid = string.Empty;
            public string Source = string.Empty;
            public string Condition = string.Empty;
            public string Branch = string.Empty;
            public string Type = string.Empty;
            public DateTime Time = DateTime.MinValue;
            public DateTime ReceiveTime = DateTime.MinValue;
            public object Condition_tag = null;
            public string State = string.Empty;
            public string Message = string.Empty;
            public string Comment = string.Empty;
            public bool isActive = false;
            public bool isAcknowledged = false;
            public bool isConfirmed = false;
            public bool isSuppressed = false;
            public bool isShelved = false;

        }


        /// <summary>
        /// Severity filter for alarms and events.
        /// </summary>
        public enum AE_Filters_Severity
        {
            /// <summary>
            /// The numeric values do not follow severity order: Max is 3 while Medium is 4. Compare
            /// these members by name, not by number.
            /// </summary>
            All = 0,  // All Severity
            Low = 1,  // Low Severity
            High = 2,  // Hight Severity
            Max = 3,  // Maximum seveity
            Medium = 4,  // Medium Severity
            MediumHigh = 5,  // Medium to High Severity
            MediumLow = 6,  // Medium to Low Severity
            Min = 7,   // Min severity
        };

        /// <summary>
        /// Type filter for alarms and events.
        /// </summary>
        public enum AE_Filters_Type
        {
            All = 0,  // AllTypes
            Alarm = 1,  // Alarms
            LimitAlarms = 2,                // LimitAlarms
            DiscreteAlarms = 3,                // DiscreteAlarms
            Dialogs = 4    // Dialogs
        };


        /// <summary>
        /// BrowseOPCItemIDs fills this node. Caption comes from the browse name and NodeID from the
        /// NodeId's string form. refDescription must be set before the node can be expanded again,
        /// and DataType stays string until a value read says otherwise.
        /// </summary>
        public class Tree
        {
            public ReferenceDescription refDescription;
            public int ID = 0;
            public bool Checked = false;
            public string NodeID = null;

            public string Caption;
            public System.Type DataType = typeof(String);

            /// <summary>
            /// Holds one entry per browsed child, in the same order as the read results that set
            /// their DataType.
            /// </summary>
            public System.Collections.Generic.List<Tree> Childs = new System.Collections.Generic.List<Tree>();
        }

        public enum AE_call
        {
            Add_Command = 0,
            Disable = 1,
            Enable = 2,
            Acknowledge = 3,
            Confirm = 4
        }
        #endregion
    }
    #endregion
}
