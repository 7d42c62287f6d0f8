using System;

namespace Lorralor.Assemble.Model.Connect
{
    /// <summary>
    /// Die möglichen Abonnements
    /// </summary>
    [Serializable]
    public enum LANREROSubscriptionTypes : byte
    {
        /// <summary>
        /// EMobility is zero, so it is the default subscription.
        /// </summary>
        EMobility = 0,
        EnergyManagement = 1
    }
}
