/*
 * Picks the KNX modules out of a schema, then initializes and connects each one's own
 * communication port; later it disconnects them or switches their tracing as a group. Initialize
 * must run first, because Disconnect and the Trace setter both walk the Modules list it builds.
 */
namespace Lorralor.Assemble.Model.Communication.KNX
{
    using System;
    using Lorralor.Assemble.Model.Common;
    using Lorralor.Assemble.Model.Compatibility;
    using Lorralor.Assemble.Model.Modules;
    using Lorralor.Assemble.Model.Ports;
    using Lorralor.Assemble.Model.Connect;

    public class KNXConnector
    {
        public AnyModulMfcList Modules;

        public IComPortMfc ComPort;

        public KNXConnector()
        {
        }
        public KNXConnector(IComPortMfc comPort)
        {
            ComPort = comPort;
        }
        public ResultInfo Initialize(SchemaMfc schema)
        {
            LogMfc.Debug(ck.yj(-1314778323));

            Modules = new AnyModulMfcList(schema);

            // Walks the schema's modules by index and keeps each one that IsKNXModul accepts. The
            // kept module's port is initialized with the schema before it connects through the
            // module's connection object.
            for (int i = schema.ModulesMfc.Count, j = 0; j < i; j++)
            {
                AnyModulMfc anyModulMfc = schema.ModulesMfc.Values[j];
                if (KNXConnector.IsKNXModul(anyModulMfc))
                {
                    Modules.Add(anyModulMfc);
                    anyModulMfc.ComPort.Initialize(schema);
                    anyModulMfc.ComPort.Connect(anyModulMfc.ConnectionObject);
                }
            }
            LogMfc.Debug(ck.yj(-1314779960));
            return ResultInfo.OK;
        }
        public ResultInfo Disconnect()
        {
            foreach (AnyModulMfc anyModulMfc in Modules.Values)
            {
                anyModulMfc.ComPort.Disconnect();
            }
            return ResultInfo.OK;
        }
        private bool trace;
        public bool Trace
        {
            get
            {
                return trace;
            }
            set
            {
                trace = value;
                // Stores the flag and then pushes it to the port of every KNX module already
                // collected.
                for (int num = Modules.Count, i = 0; i < num; i++)
                {
                    if (IsKNXModul(Modules.Values[i]))
                    {
                        Modules.Values[i].ComPort.Trace = value;
                    }

                }
            }
        }
        public static bool IsKNXModul(AnyModulMfc modul)
        {
            // Only module types 92, 93 and 94 count, so type 91 returns false.
            if (modul.ModulType == 92 || modul.ModulType == 93 || modul.ModulType == 94)
            {
                return true;
            }

            return false;
        }
    }
}
