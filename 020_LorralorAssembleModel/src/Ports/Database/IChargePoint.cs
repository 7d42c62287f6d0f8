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

        /// <summary>
        /// Released by the optimizer (Switch), waiting to be released (DelayOn) or blocked
        /// (DelayOff), and the power it draws in kW.
        /// </summary>
        bool Switch { get; }

        bool DelayOn { get; }

        bool DelayOff { get; }

        double Power { get; }
    }
}
