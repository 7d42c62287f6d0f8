using System;

namespace Lorralor.Assemble.Model.Ports.Database
{
    public interface IChargePoint : Logic.IChargeOptimizerBase
    {
        bool ChargeWithPriority
        {
            get;
        }

        double CurrentPower
        {
            get;
        }

        bool OptimizerRelease
        {
            get;
            set;
        }

        /// <summary>
        /// StartTicks, OnDelayTicks and OffDelayTicks are null when unset.
        /// </summary>
        System.Nullable<long> StartTicks
        {
            get;
            set;
        }

        System.Nullable<long> OnDelayTicks
        {
            get;
            set;
        }

        System.Nullable<long> OffDelayTicks
        {
            get;
            set;
        }
    }
}
