/*
 * Holds a configurable list of FilePinHandle items, exposed as a plain Array through
 * ISerializableList, and a KNX port base class whose two constructors pass through to
 * BasicPortBaseMfc and then zero GetValueInterval.
 */
using System;
using Lorralor.Assemble.Model.Communication.Linux;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Modules;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    public class FilePortConfig : ISerializableList
    {
        /// <summary>
        /// Starts empty rather than null, so Array returns a zero-length array before Create runs.
        /// </summary>
        public FilePinHandle[] Items = new FilePinHandle[] { };

        public FilePortConfig()
        {
        }

        public void Create(int iCount)
        {
            // Replaces any earlier items; a negative iCount throws OverflowException.
            Items = new FilePinHandle[iCount];
            for (int i = 0; i < Items.Length; ++i)
            {
                // A new array holds only nulls, so each slot gets its own instance.
                Items[i] = new FilePinHandle();
            }
        }

        public Array Array
        {
            get
            {
                return Items;
            }
        }
    }

    /// <summary>
    /// Basisklasse für Ports, die zyklisch abfragen können
    /// </summary>
    public class KNXBasePortMfc : BasicPortBaseMfc, ITimedGetValue
    {
        public KNXBasePortMfc(AnyModulMfc parent, UInt16 iMAddress, PortTypes porttype)
            : base(parent, iMAddress, porttype)
        {
            // Set after the base constructor runs, so zero overrides any interval the base
            // assigned.
            GetValueInterval = 0;
        }

        public KNXBasePortMfc(Connect.FunctionBlockMfc fb, UInt16 iFBAddress, PortTypes porttype)
            : base(fb, iFBAddress, porttype)
        {
            GetValueInterval = 0;
        }
    }
}
