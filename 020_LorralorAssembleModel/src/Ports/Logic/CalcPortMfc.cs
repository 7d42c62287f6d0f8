using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Current is the value of the formula in Function, in which X1, X2, ... stand for the inputs 32
    /// and up (ConnectorCount of them), e.g. "(X1 + X2) / 2". An input without a number or a formula
    /// that cannot be computed makes Current invalid.
    /// </summary>
    public class CalcPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public const byte FirstInput = 32;

        public PortConnector[] Inputs = new PortConnector[0];

        private const byte SERIALIZE_VERSION = 1;
        private static readonly Regex variable = new Regex(@"\bX(\d+)\b", RegexOptions.IgnoreCase);
        private string function = string.Empty;

        public CalcPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Calc)
        {
            Current = new PortConnector(this, 1, false, true, PortConnectorValueTypes.Number);
            ConnectorList.Add(Current);
            ConnectorCountChanged += OnConnectorCountChanged;
            ConnectorCount = 2;
            OnConnectorCountChanged(this);
        }

        public string Function
        {
            get { return function; }
            set
            {
                function = value ?? string.Empty;
                ComputeResult();
            }
        }

        private PortConnector CreateInput(int index)
        {
            var input = new PortConnector(this, (byte)(FirstInput + index), true, false, PortConnectorValueTypes.Number);
            input.IsImportantForLogic = true;
            return input;
        }

        private void OnConnectorCountChanged(object sender)
        {
            ManageMultiPortConnector(ref Inputs, CreateInput);
        }

        public override void Dispose()
        {
            ConnectorCountChanged -= OnConnectorCountChanged;
            DisposeConnectors(Inputs);
            base.Dispose();
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (Array.IndexOf(Inputs, connector) >= 0)
                    ComputeResult();
            }
            catch (Exception exc)
            {
                MsgMfc.SendCVCException(connector, exc);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void ComputeResult()
        {
            PortMonitorEnter();
            try
            {
                if (!FreigabeEuI || FunctionBlock == null || !FunctionBlock.Schema.IsRunning)
                    return;
                bool valid = function.Length > 0;
                string expression = variable.Replace(function, m =>
                {
                    int index = int.Parse(m.Groups[1].Value) - 1;
                    if (index < 0 || index >= Inputs.Length || !Inputs[index].Value.HasValue || Inputs[index].Value.IsString)
                    {
                        valid = false;
                        return "0";
                    }
                    return "(" + Inputs[index].Value.Value.ToString("R", CultureInfo.InvariantCulture) + ")";
                });
                if (!valid)
                {
                    Current.Value = NullReasons.NullOutInvalid;
                    return;
                }
                using (var table = new DataTable())
                    Current.Value = Convert.ToDouble(table.Compute(expression, null), CultureInfo.InvariantCulture);
            }
            catch (Exception exc)
            {
                Current.Value = NullReasons.NullOutInvalid;
                MsgMfc.SendCRException(this, exc);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            stream.Write(serializer.SerializeString(function));
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("CalcPortMfc: Version not supported: " + version.ToString());
            function = serializer.DeSerializeString(stream) ?? string.Empty;
            base.DeSerialize(serializer, stream);
        }
    }
}
