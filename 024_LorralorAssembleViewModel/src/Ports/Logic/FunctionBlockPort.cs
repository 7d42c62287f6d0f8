/*
 * Wraps a FunctionBlockPortMfc whose sub function block is a FunctionBlockRss, and keeps the two
 * in step. When the model has or gets a sub block, setEvents subscribes to that block's port, mode
 * and property events. Before a port is added or removed, the FB-input and FB-output connectors of
 * the sending port are captured; after the change they are reported to the sub block as free
 * connectors removed or added. Mode events rebuild DesignerTypes from the block's mode names, and
 * CustomName and the block's Name are mirrored both ways under the canSetName guard. Dispose
 * detaches these handlers, and deserializing rebuilds the modes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.Model.Serializer;
using System.IO;
using Lorralor.Assemble.ViewModel.Ports.Controls.Logic;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.ViewModel.Ports.Logic
{
    public class FunctionBlockPort : LogicPortBase, ISerializeMfc
    {
        /// <summary>
        /// Builds a new model port from the block and address and chains to the other constructor,
        /// so Init runs on both paths.
        /// </summary>
        public FunctionBlockPort(FunctionBlockRss fb, UInt16 iFBAddress)
            : this(new Model.Ports.Logic.FunctionBlockPortMfc(fb, iFBAddress))
        {
        }

        /// <summary>
        /// Connectors captured from a port in PortRemoving; after the removal they go to
        /// OnFreeConnectorRemoved and the list is cleared.
        /// </summary>
        private List<PortConnector> _connectorAddedList;
        /// <summary>
        /// Connectors captured from a port in PortAdding; after the add each one goes to
        /// OnFreeConnectorAdded and the list is cleared.
        /// </summary>
        private List<PortConnector> _connectorAddingList;


        /// <summary>
        /// Re-entrancy guard for the two-way name sync: while one side writes the name, the other
        /// handler skips, so CustomNameChanged and PropertyChanged("Name") cannot keep triggering
        /// each other.
        /// </summary>
        private bool canSetName = true;



        /// <summary>
        /// Written ahead of the base data; DeSerialize accepts only the value 1.
        /// </summary>
        byte _serializeVersion = 0x01;

        public FunctionBlockPort(Model.Ports.Logic.FunctionBlockPortMfc mfcPort)
            : base(mfcPort)
        {
            Init();
        }

        /// <summary>
        /// Zorgt dat de mfcModel gecast wordt zodat er geen casting nodig is in het vm
        /// Return de derivate class van PortMfc
        /// </summary>
        public new Model.Ports.Logic.FunctionBlockPortMfc PortMfc
        {
            get
            {
                // Both constructors store a FunctionBlockPortMfc in the base, and the setter only
                // takes that type, so this cast holds.
                return (Model.Ports.Logic.FunctionBlockPortMfc)base.PortMfc;
            }
            set
            {
                base.PortMfc = value;
            }
        }

        /// <summary>
        /// Get/Set de list waarin de connectors in komen die worden verwijdering worden van de parent.
        /// </summary>
        private List<PortConnector> ConnectorAddedList { get => _connectorAddedList; set => _connectorAddedList = value; }
        /// <summary>
        /// Get/Set de list waarin de connectors in komen die worden toegevoegd aan de parent.
        /// </summary>
        private List<PortConnector> ConnectorAddingList { get => _connectorAddingList; set => _connectorAddingList = value; }

        public override object GetPortControl()
        {
            // Each call returns a new control instance.
            return new FunctionBlock();
        }


        /// <summary>
        /// Init de vm port
        /// </summary>
        private void Init()
        {
            ResourceName = "FunctionBlock";

            CanUseOnVisualization = false;

            // The change subscription is made even when no sub block exists yet, so setEvents runs
            // as soon as the model gets one.
            PortMfc.SubFunctionBlockChanged += _portMfc_SubFunctionBlockChanged;

            // With no sub block yet, wiring is deferred to _portMfc_SubFunctionBlockChanged.
            if (PortMfc.SubFunctionBlock != null)
            {
                setEvents();
            }
        }

        /// <summary>
        /// Handles both PortAdded and PortRemoved: it flushes whichever list the matching
        /// PortAdding or PortRemoving handler filled.
        /// </summary>
        private void rssRss_PortRemoved(object sender)
        {
            if (ConnectorAddedList.Count > 0)
            {
                // Skipped when nothing was captured; ToArray hands over a copy, so the Clear below
                // does not empty what was passed.
                PortMfc.SubFunctionBlock.OnFreeConnectorRemoved(ConnectorAddedList.ToArray());
            }

            foreach (PortConnector peRemove in ConnectorAddingList)
            {
                PortMfc.SubFunctionBlock.OnFreeConnectorAdded(peRemove);
            }


            // Emptied so the next add or remove does not report the same connectors again.
            ConnectorAddedList.Clear();
            ConnectorAddingList.Clear();
        }

        private void RefreshModus(object sender)
        {
            FillModus();
        }

        private void FillRemoveList(object sender)
        {
            // A fresh list replaces the previous one, so only the port now being removed is
            // captured.
            ConnectorAddedList = new List<PortConnector>();

            PortBase pbSender = sender as PortBase;

            // Connectors are taken only when the sender is a PortBase whose connector list reports
            // free connectors; otherwise the list stays empty and nothing is reported after the
            // removal.
            if (pbSender != null && pbSender.PortMfc.ConnectorList.HasFreeConnectors)
            {
                foreach (PortConnectorEntry peTemp in pbSender.PortMfc.ConnectorList.Values)
                {
                    if (peTemp != null)
                    {
                        if (peTemp.IsFBOutput || peTemp.IsFBInput)
                        {
                            ConnectorAddedList.Add(peTemp.Connector);
                        }
                    }
                }
            }
        }

        private void FillAddedList(object sender)
        {
            // A fresh list per add; the same filter as FillRemoveList decides which connectors are
            // captured.
            ConnectorAddingList = new List<PortConnector>();

            PortBase pbSender = sender as PortBase;

            if (pbSender != null && pbSender.PortMfc.ConnectorList.HasFreeConnectors)
            {
                foreach (PortConnectorEntry peTemp in pbSender.PortMfc.ConnectorList.Values)
                {
                    if (peTemp != null)
                    {
                        if (peTemp.IsFBOutput || peTemp.IsFBInput)
                        {
                            ConnectorAddingList.Add(peTemp.Connector);
                        }
                    }
                }
            }
        }

        void _portMfc_SubFunctionBlockChanged(object sender)
        {
            // Wires the newly set block, then loads its modes into DesignerTypes and ConfigType.
            setEvents();

            FillModus();
        }

        private void setEvents()
        {
            FunctionBlockRss frs = PortMfc.SubFunctionBlock as FunctionBlockRss;

            if (frs != null)
            {
                // Created before subscribing, so the after-change handler finds non-null lists
                // even if no PortAdding or PortRemoving preceded it.
                ConnectorAddedList = new List<PortConnector>();
                ConnectorAddingList = new List<PortConnector>();

                frs.PortAdding += FillAddedList;
                frs.PortRemoving += FillRemoveList;
                frs.PortAdded += rssRss_PortRemoved;
                frs.PortRemoved += rssRss_PortRemoved;

                // Pushes later renames of this port to the block's Name.
                CustomNameChanged += UpdateSubInputNameChanged;

                frs.PropertyChanged += FrsProperties_Changed;
                // Any mode change, addition or removal rebuilds the mode list.
                frs.ModeChanged += frs_ModeChanged;
                frs.ModeAdded += frs_ModeChanged;
                frs.ModeRemoved += frs_ModeChanged;
            }
        }

        void UpdateSubInputNameChanged(object sender)
        {
            FunctionBlockRss frs = PortMfc.SubFunctionBlock as FunctionBlockRss;

            if (frs != null && canSetName)
            {
                // Blocks FrsProperties_Changed from copying the name straight back while frs.Name
                // is set.
                canSetName = false;

                frs.Name = CustomName;

                canSetName = true;
            }
        }

        void frs_ModeChanged(object sender)
        {
            // The sender is not used; the modes are always reread from the model's sub block.
            RefreshModus(sender);
        }

        void FrsProperties_Changed(object sender, PropertyChangedEventArgs e)
        {
            FunctionBlockRss frs = PortMfc.SubFunctionBlock as FunctionBlockRss;

            if (frs != null)
            {
                // Block renamed: copied to CustomName unless this port started the rename.
                if (e.PropertyName == "Name" && canSetName)
                {
                    canSetName = false;

                    CustomName = frs.Name;

                    canSetName = true;
                }

                if (e.PropertyName == "AssemblyDbComment")
                {
                    // A comment change on the block is reported to the sub block as a connector
                    // rename.
                    PortMfc.SubFunctionBlock.OnConnectorRenamed();
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            // Detaches from the block the model holds at this moment.
            unsetEvents();
        }

        private void unsetEvents()
        {
            FunctionBlockRss frs = PortMfc.SubFunctionBlock as FunctionBlockRss;

            if (frs != null)
            {
                frs.PortAdding -= FillAddedList;
                frs.PortRemoving -= FillRemoveList;
                frs.PortAdded -= rssRss_PortRemoved;
                frs.PortRemoved -= rssRss_PortRemoved;

                CustomNameChanged -= UpdateSubInputNameChanged;

                frs.PropertyChanged -= FrsProperties_Changed;
                frs.ModeChanged -= frs_ModeChanged;
                frs.ModeAdded -= frs_ModeChanged;
                frs.ModeRemoved -= frs_ModeChanged;
            }

            if (PortMfc != null)
            {
                // Stops reacting to the model getting a new sub block.
                PortMfc.SubFunctionBlockChanged -= _portMfc_SubFunctionBlockChanged;
            }


        }


        private void FillModus()
        {
            // Cleared first, so with no sub block the port offers no designer types.
            DesignerTypes.Clear();

            if (PortMfc.SubFunctionBlock != null)
            {
                // Unlike setEvents, this is a direct cast and assumes the sub block is a
                // FunctionBlockRss.
                List<string> listTemp = (((FunctionBlockRss)PortMfc.SubFunctionBlock).ModusNames).ToList();

                for (int i = 0; i < listTemp.Count; i++)
                {
                    // The key is the mode's position: names ["A","B"] give 0→"A" and 1→"B".
                    DesignerTypes.Add((byte)i, listTemp[i]);
                }

                // Selects the block's current mode as this port's config type.
                PortMfc.ConfigType = PortMfc.SubFunctionBlock.Modus;
            }

        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // In MFC-only mode nothing is written, not even the version byte.
            if (serializer.MFCONLY)
            {
                return;
            }

            stream.WriteByte(_serializeVersion);

            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at end of stream, and the cast turns it into 255, which the else
            // branch rejects.
            byte _deSerVersion = (byte)stream.ReadByte();

            if (_deSerVersion == 1)
            {
                base.DeSerialize(serializer, stream);

                // Modes are rebuilt after the base data has been restored.
                FillModus();
            }
            else
            {
                throw new NotSupportedException(string.Format("FB: SerializeVersion not supported: {0}", _deSerVersion));
            }

        }
    }
}
