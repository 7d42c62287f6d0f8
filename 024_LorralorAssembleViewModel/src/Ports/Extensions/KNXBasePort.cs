/*
 * Base view model for KNX ports that shows no port control and only keeps the version bookkeeping:
 * the upgrade from 2 to 3 stamps the new version on the model, and the downgrade to 3 first turns
 * off value fetching by setting GetValueInterval to zero. Both paths set _featuresChanged before
 * calling the base method.
 */
using System;
using System.Linq;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Core.Logging;
using System.Xml.Linq;
using Lorralor.Assemble.Model.Serializer;
using System.Windows.Controls;

namespace Lorralor.Assemble.ViewModel.Ports.Extensions
{
    /// <summary>
    /// KNX Base Port ViewModel
    /// </summary>
    public class KNXBasePort:BasicPortBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="KNXBasePort"/> class.
        /// </summary>
        /// <param name="mfcPort">The MFC port.</param>
        public KNXBasePort(KNXBasePortMfc mfcPort) : base(mfcPort)
        { }

        #region UserControl
        /// <summary>Gets the port control.</summary>
        /// <returns></returns>
        public override object GetPortControl()
        {
            // Returns null instead of a control object, whereas the EnOcean and file ports return
            // a new control.
            return null;
        }
        #endregion UserControl

        #region Serializer Version
        #region Serializer Update from Version 2 to Version 3 (29.05.2014)
        internal override void UpdateSerializeFrom2To3(SerializeVersion oldVersion, SerializeVersion newVersion)
        {
            ((PortBaseMfc)PortMfc).SetSerializeCompatiblity(newVersion);
            _featuresChanged = true;
            base.UpdateSerializeFrom2To3(oldVersion, newVersion);
        }
        #endregion Serializer Update from Version 2 to Version 3 (29.05.2014)
        #endregion Serializer Version

        #region Downgrade Serializer Version
        /// <summary>
        /// The interval is zeroed before the base downgrade runs, so the base class already sees
        /// fetching switched off.
        /// </summary>
        internal override void DowngradeSerializeTo3(SerializeVersion oldTargetVersion)
        {
            // == Set new Features to Port Default Value ==
            GetValueInterval = 0; // No FetchValue
            ((PortBaseMfc)PortMfc).SetSerializeCompatiblity((SerializeVersion)(0x03));
            _featuresChanged = true;

            base.DowngradeSerializeTo3(oldTargetVersion);
        }
        #endregion Downgrade Serializer Version
    }
}
