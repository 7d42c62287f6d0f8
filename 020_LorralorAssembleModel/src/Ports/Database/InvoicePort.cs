/*
 * Models one invoice line and the database port that collects it from connectors. InvoicePortData
 * stores description, unit name, quantity, price including tax and card number, and serializes
 * them behind a version byte. InvoicePortMfc copies each changed input into that record, keeps
 * Current equal to unit price times quantity, and passes each change on to the base handler. When
 * FreigabeEuI is set, Active is above zero and the changed connector is Trigger, it refreshes the
 * whole record and calls SendToServer. OnInitializePort resets Active to 0, which keeps sending
 * off until Active is raised again.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Database
{
    public class InvoicePortData : ISerializeMfc
    {
        string description;

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        string unitName;

        public string UnitName
        {
            get
            {
                return unitName;
            }
            set
            {
                unitName = value;
            }
        }

        int quantity;

        public int Quantity
        {
            get
            {
                return quantity;
            }
            set
            {
                quantity = value;
            }
        }

        double unitPriceInclTax;

        public double UnitPriceInclTax
        {
            get
            {
                return unitPriceInclTax;
            }
            set
            {
                unitPriceInclTax = value;
            }
        }

        string cardNumber;

        public string CardNumber
        {
            get
            {
                return cardNumber;
            }
            set
            {
                cardNumber = value;
            }
        }

        byte version = 1;

        /// <summary>
        /// Fields go into the stream in this order: version, Description, UnitName, Quantity,
        /// UnitPriceInclTax, CardNumber. DeSerialize reads the same order, so any change must be
        /// made on both sides.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(version);
            stream.Write(serializer.SerializeString(Description));
            stream.Write(serializer.SerializeString(UnitName));
            stream.Write(serializer.SerializeInt(Quantity));
            stream.Write(serializer.SerializeDouble(UnitPriceInclTax));
            stream.Write(serializer.SerializeString(CardNumber));
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // A missing byte reads as -1 and casts to 255, so an empty stream throws instead of
            // producing a blank record.
            byte ver = (byte)stream.ReadByte();
            if (ver == 1)
            {
                Description = serializer.DeSerializeString(stream);
                UnitName = serializer.DeSerializeString(stream);
                Quantity = serializer.DeSerializeInt(stream);
                UnitPriceInclTax = serializer.DeSerializeDouble(stream);
                CardNumber = serializer.DeSerializeString(stream);
            }
            else
                throw new NotSupportedException(ck.yj(-1314687848) + ver.ToString());
        }
    }

    public class InvoicePortMfc : DatabasePortBaseMfc, ISerializeMfc
    {
        byte version = 1;

        public InvoicePortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Invoice)
        {
            // Current carries the line total, so its range runs from 0 to int.MaxValue, like the
            // price input.
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, new PortConnectorValues(PortConnectorValueTypes.Long, 3, 0, int.MaxValue));
            activeConnector = new PortConnector(this, (byte)Connectors.Active, false, false, PortConnectorValueTypes.Output);
            activeConnector.Send2Flash = true;
            //--- String für Artikelbezeichnung
            descriptionConnector = new PortConnector(this, (byte)Connectors.Description, false, false, PortConnectorValueTypes.String);
            descriptionConnector.Send2Flash = true;
            //------ String für Einheitsbezeichnung
            unitNameConnector = new PortConnector(this, (byte)Connectors.UnitName, false, false, PortConnectorValueTypes.String);
            unitNameConnector.Send2Flash = true;
            //---- Preis
            unitPriceConnector = new PortConnector(this, (byte)Connectors.UnitPriceInclTax, false, false, new PortConnectorValues(PortConnectorValueTypes.Long, 3, 0, int.MaxValue));
            unitPriceConnector.Send2Flash = true;
            //---- Menge
            quantityConnector = new PortConnector(this, (byte)Connectors.Quantity, true, false, new PortConnectorValues(PortConnectorValueTypes.Long, 0, 0, int.MaxValue));
            quantityConnector.CanChangeLimits = false;
            //---- Funkkartennummer
            cardNumberConnector = new PortConnector(this, (byte)Connectors.CardNumber, false, false, PortConnectorValueTypes.String);
            ConnectorList.Add(descriptionConnector);
            ConnectorList.Add(unitNameConnector);
            ConnectorList.Add(unitPriceConnector);
            ConnectorList.Add(quantityConnector);
            ConnectorList.Add(activeConnector);
            ConnectorList.Add(cardNumberConnector);
        }

        InvoicePortData data = new InvoicePortData();
        protected override ISerializeMfc DataObject
        {
            get
            {
                return data;
            }
        }

        protected override Communication.ConfigProperties ConfigProperty
        {
            get
            {
                return Communication.ConfigProperties.InvoiceData;
            }
        }

        PortConnector descriptionConnector;
        PortConnector unitNameConnector;
        PortConnector quantityConnector;
        PortConnector unitPriceConnector;
        PortConnector activeConnector;
        PortConnector cardNumberConnector;

        public enum Connectors : byte
        {
            Current = 1,
            Description = 13,
            UnitName = 14,
            Quantity = 15,
            UnitPriceInclTax = 16,
            Active = 17,
            CardNumber = 18
        }

        public override void OnInitializePort()
        {
            base.OnInitializePort();

            // Active starts at 0 after each initialization. The send condition in
            // ConnectorValueChanged requires Active above zero, so it stays false until Active is
            // set again.
            activeConnector.Value = 0d;
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                // Only the field that belongs to the changed connector is refreshed here. A full
                // refresh happens just before sending.
                if (connector == descriptionConnector)
                {
                    UpdateDescription();
                }
                else if (connector == unitNameConnector)
                {
                    UpdateUnitName();
                }
                else if (connector == unitPriceConnector)
                {
                    UpdateUnitPrice();
                }
                else if (connector == quantityConnector)
                {
                    UpdateQuantity();
                }
                else if (connector == cardNumberConnector)
                {
                    UpdateCardNumber();
                }
                // When the change came from Current itself, the total is left alone. Otherwise a
                // price of 2.5 and a quantity of 4 make Current 10. If either input has no value,
                // Current is set to NullReasons.NoValue instead of a product.
                if (connector != Current)
                {
                    if (unitPriceConnector.Value.HasValue && quantityConnector.Value.HasValue)
                        Current.Value = unitPriceConnector.Value.Value * quantityConnector.Value.Value;
                    else Current.Value = NullReasons.NoValue;
                }
                // The base handler runs after Current has been recomputed, so it sees the new
                // total.
                DoPortBaseConnectorValueChanged(connector);
                // Sending needs all three conditions: FreigabeEuI, Active above zero, and a change
                // that comes from Trigger. A price or quantity change on its own never sends.
                if (FreigabeEuI && activeConnector.Value.HasValueGT0 && connector == Trigger)
                {
                    UpdateData();
                    SendToServer();
                }
            }
            catch (Exception ex)
            {
                // An exception from any step is reported against the connector that caused the
                // call and is not rethrown. The finally block releases the port monitor in every
                // case.
                MsgMfc.SendCVCException(connector, ex);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Copies every field of data from its connector in one pass, so the record used right
        /// after by SendToServer holds all input values as of the trigger.
        /// </summary>
        void UpdateData()
        {
            UpdateDescription();
            UpdateUnitName();
            UpdateUnitPrice();
            UpdateQuantity();
            UpdateCardNumber();
        }

        void UpdateCardNumber()
        {
            // A card number without a value is stored as an empty string, not null. Description
            // and unit name below follow the same rule.
            if (cardNumberConnector.Value.HasValue)
                data.CardNumber = cardNumberConnector.Value.ToString();
            else
                data.CardNumber = string.Empty;
        }

        void UpdateQuantity()
        {
            // The cast truncates toward zero, so a quantity of 3.9 is stored as 3. A missing
            // quantity becomes 0.
            if (quantityConnector.Value.HasValue)
                data.Quantity = (int)quantityConnector.Value.Value;
            else
                data.Quantity = 0;
        }

        void UpdateUnitPrice()
        {
            // A missing price is stored as 0, so the record can show a zero price while Current
            // holds NoValue.
            if (unitPriceConnector.Value.HasValue)
                data.UnitPriceInclTax = unitPriceConnector.Value.Value;
            else
                data.UnitPriceInclTax = 0;
        }

        void UpdateUnitName()
        {
            if (unitNameConnector.Value.HasValue)
                data.UnitName = unitNameConnector.Value.ToString();
            else
                data.UnitName = string.Empty;
        }

        void UpdateDescription()
        {
            if (descriptionConnector.Value.HasValue)
                data.Description = descriptionConnector.Value.ToString();
            else
                data.Description = string.Empty;
        }

        public override void Dispose()
        {
            // Releases the six connectors created in the constructor before the base class is
            // disposed.
            DisposeConnector(ref activeConnector);
            DisposeConnector(ref descriptionConnector);
            DisposeConnector(ref unitNameConnector);
            DisposeConnector(ref unitPriceConnector);
            DisposeConnector(ref quantityConnector);
            DisposeConnector(ref cardNumberConnector);
            base.Dispose();
        }

        /// <summary>
        /// The port's own version byte precedes the base class output, and DeSerialize reads it
        /// back before delegating.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(version);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte ver = (byte)stream.ReadByte();
            if (ver == 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
                throw new NotSupportedException(ck.yj(-1314687825) + ver.ToString());
        }
    }
}
