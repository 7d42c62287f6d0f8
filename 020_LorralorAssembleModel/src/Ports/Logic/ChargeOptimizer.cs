/*
 * Decides which charge points get their OptimizerRelease, by balancing a reported total power
 * against the summed CurrentPower of the charge points. Charge points join through Start and leave
 * through Remove. SetTotalPower, SetDeltaPower and SetPowerprio turn each change into a power
 * delta, and SetDeltaPower2 then starts or cancels switch-on and switch-off for each point.
 * Delayed switches are finished by timerCallback, which UpdateTimer schedules for the nearest
 * pending deadline. When Freigabe is false, SwitchOff releases every charge point instead of
 * regulating them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorralor.Assemble.Model.Ports.Database;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    public class ChargeOptimizer : IChargeOptimizer, IChargeOptimizerBase
    {
	    #region Attribute 
	    private int optimizerId;

		/// <summary>
		/// When false, the optimizer stops regulating and releases charge points instead of
		/// withholding power.
		/// </summary>
		private bool freigabe;

		/// <summary>
		/// Delay in DateTime ticks (100 ns each) before a point is released; 50,000,000 means 5
		/// seconds, and zero or less releases at once.
		/// </summary>
		private long onDelayTicks;

		private long offDelayTicks;

		private double startPower;

		/// <summary>
		/// Dead band: a power delta whose magnitude is not above this value is ignored.
		/// </summary>
		private double hysterese;

		/// <summary>
		/// Sum of the points' CurrentPower, stored at the last SetDeltaPower2; it is the baseline
		/// that SetTotalPower compares against.
		/// </summary>
		private double currentPowerTotal;

		private TimerMfc ct;

		/// <summary>
		/// Port that gets DisplayOutputs after each change; only the most recently registered port
		/// is kept.
		/// </summary>
		private IChargeOptimizerPort chargeOptimizerPort;

		private List<IChargePoint> chargePoints = new List<IChargePoint>();
		#endregion

		#region Properties
		public int OptimizerId {
			get
			{
				return optimizerId;
			}
		}

		private void setOptimizerId(int optimizerId)
		{
			this.optimizerId = optimizerId;
		}

		public bool Freigabe
		{
			get
			{
				return freigabe;
			}
			set
			{
				freigabe = value;
			}
		}

		public long OnDelayTicks
		{
			get
			{
				return onDelayTicks;
			}
			set
			{
				onDelayTicks = value;
			}
		}

		public long OffDelayTicks
		{
			get
			{
				return offDelayTicks;
			}
			set
			{
				offDelayTicks = value;
			}
		}

		public double StartPower
		{
			get
			{
				return startPower;
			}
			set
			{
				startPower = value;
			}
		}

		public double Hysterese
		{
			get
			{
				return hysterese;
			}
			set
			{
				hysterese = value;
			}
		}

		public double CurrentPowerTotal
		{
			get
			{
				return currentPowerTotal;
			}
		}

		private void setCurrentPowerTotal(double currentPowerTotal)
		{
			this.currentPowerTotal = currentPowerTotal;
		}
		#endregion

		#region Constructor
		public ChargeOptimizer(int optimizerId)
		{
			setOptimizerId(optimizerId);
			ct = new TimerMfc(timerCallback, null);
			// The timer's only callback is timerCallback, which finishes delayed switches.
			ct.Name = "ChargeOptimizer" + optimizerId.ToString();
		}
		#endregion

		#region Interface IChargeOptimizer
		public int RegisteredPorts
		{
			get
			{
				return chargePoints.Count;
			}
		}

		public int CurrentOn
		{
			get
			{
				return (from p in chargePoints where p.Switch == true select p).Count();
			}
		}

		public int CurrentOff
		{
			get
			{
				return (from p in chargePoints where p.Switch == false select p).Count();
			}
		}

		public int SwitchingOn
		{
			get
			{
				return (from p in chargePoints where p.DelayOn == true select p).Count();
			}
		}

		public int SwitchingOff
		{
			get
			{
				return (from p in chargePoints where p.DelayOff == true select p).Count();
			}
		}

		/// <summary>
		/// Registering does not add the port to chargePoints (Start does that); with Freigabe
		/// false, a charge point is released at once.
		/// </summary>
		public void Register(IChargeOptimizerBase chargePort)
		{
			IChargeOptimizerPort ocPort = chargePort as IChargeOptimizerPort;
			if(ocPort != null)
			{
				chargeOptimizerPort = ocPort;
			}
			if(chargeOptimizerPort != null)
			{
				chargeOptimizerPort.DisplayOutputs();
			}
			if (Freigabe == false)
			{
				IChargePoint p = chargePort as IChargePoint;
				if (p != null)
				{
					p.OptimizerRelease = true;
				}
			}
		}

		public void Remove(IChargeOptimizerBase chargePort)
		{
			// The object casts force a reference comparison, so an overloaded == operator on the
			// port type is not used.
			if(chargeOptimizerPort != null && (object)chargeOptimizerPort == (object)chargePort)
			{
				chargeOptimizerPort = null;
			}
			IChargePoint p = chargePort as IChargePoint;
			if (p != null && chargePoints.Contains(p))
			{
				chargePoints.Remove(p);
				SetPowerprio();
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Duplicates are ignored. A new point is withheld while Freigabe is true, until
		/// SetDeltaPower2 grants it power through SetPowerprio.
		/// </summary>
		public void Start(IChargePoint chargePoint)
		{
			if(chargePoints.Contains(chargePoint) == false)
			{
				chargePoint.StartTicks = DateTime.Now.Ticks;
				chargePoint.OptimizerRelease = Freigabe == false;
				chargePoint.OnDelayTicks = null;
				chargePoint.OffDelayTicks = null;
				chargePoints.Add(chargePoint);
				SetPowerprio();
				if(chargeOptimizerPort != null)
				{
					chargeOptimizerPort.DisplayOutputs();
				}			
			}
		}

		/// <summary>
		/// A point leaving the optimizer is released and its pending delays are cleared, so it is
		/// not left blocked.
		/// </summary>
		public void Remove(IChargePoint chargePoint)
		{
			if(chargePoints.Contains(chargePoint))
			{
				chargePoints.Remove(chargePoint);
				chargePoint.OnDelayTicks = null;
				chargePoint.OffDelayTicks = null;
				chargePoint.OptimizerRelease = true;
				SetPowerprio();
				if (chargeOptimizerPort != null)
				{
					chargeOptimizerPort.DisplayOutputs();
				}
			}
		}

		/// <summary>
		/// Example: baseline 10 and remaining points now drawing 7 gives delta 3, which is passed
		/// on only if it exceeds Hysterese.
		/// </summary>
		private void SetPowerprio()
		{
			double current = CalculateCurrentPower();
			SetDeltaPower(CurrentPowerTotal - current);
		}

		public void SetTotalPower(double totalPower)
		{
			// Example: baseline 10 and Hysterese 2, so totalPower 11 (delta 1) is ignored and
			// totalPower 13 (delta 3) triggers a recalculation.
			double deltaPower = totalPower - CurrentPowerTotal;
			if(deltaPower > Hysterese || deltaPower < -Hysterese)
			{
				SetDeltaPower2(deltaPower);
				lastDeltaPover = deltaPower;
			}
		}

		public void PriorityChanged(IChargePoint chargePoint)
		{
			// Replays the last delta that passed the hysteresis check, so the new priority order
			// takes effect without a new power reading.
			SetDeltaPower2(lastDeltaPover);
		}

		/// <summary>
		/// Last delta that passed the hysteresis check, kept for PriorityChanged.
		/// </summary>
		double lastDeltaPover;
		public void SetDeltaPower(double deltaPower)
		{
			if(deltaPower > Hysterese || deltaPower < -Hysterese)
			{
				SetDeltaPower2(deltaPower);
				lastDeltaPover = deltaPower;
			}
		}

		private double CalculateCurrentPower()
		{
			return (from p in chargePoints
							select p.CurrentPower).Sum();
		}

		private void SetDeltaPower2(double deltaPower)
		{
			// The timer is stopped here and rescheduled by UpdateTimer at the end, once the delays
			// have been recalculated.
			ct.Stop();
			setCurrentPowerTotal(CalculateCurrentPower());
			if (Freigabe == false)
			{
				SwitchOff();
				if (chargeOptimizerPort != null)
				{
					chargeOptimizerPort.DisplayOutputs();
				}
				return;
			}
			// Computed once and not reduced inside the loop, so only deltaPower shrinks as points
			// are switched on.
			double powerOn = (from p in chargePoints where p.Switch == false && p.DelayOn == false select p.Power).Sum();
			foreach (IChargePoint chargePoint in (from p in chargePoints
												  where p.Switch == false && p.DelayOn == false
												  orderby p.OnDelayTicks ascending
												  select p))
			{
				// Example: delta 3, powerOn 5, StartPower 6 gives 8 ≥ 6, so the point is switched
				// on and delta becomes −3; the next point sees −3+5=2 < 6, and its delay is reset.
				if (deltaPower + powerOn < StartPower)
				{
					resetDelayOn(chargePoint);
				}
				else
				{
					switchOn(chargePoint);
					deltaPower = deltaPower - StartPower;
				}
			}
			// Points already waiting on a delay are checked against deltaPower alone, without the
			// powerOn allowance.
			foreach (IChargePoint chargePoint in (from p in chargePoints
												  where p.Switch == false && p.DelayOn == true
												  orderby p.OnDelayTicks ascending
												  select p))
			{
				if (deltaPower < StartPower)
				{
					resetDelayOn(chargePoint);
				}
				else
				{
					switchOn(chargePoint);
					deltaPower = deltaPower - StartPower;
				}
			}
			// Points are switched off, latest OffDelayTicks first, until the added-back
			// CurrentPower makes the delta non-negative; example: delta −4 with points drawing 3
			// and 2 gives −1, then 1, and the rest keep power.
			foreach (IChargePoint chargePoint in (from p in chargePoints
												  where p.Switch == true && p.DelayOff == false
												  orderby p.OffDelayTicks descending 
												  select p))
			{
				if (deltaPower >= 0)
				{
					resetDelayOff(chargePoint);
				}
				else
				{
					deltaPower += chargePoint.CurrentPower;
					switchOff(chargePoint);
				}
			}
			foreach (IChargePoint chargePoint in (from p in chargePoints
												  where p.Switch == true && p.DelayOff == true
												  orderby p.OffDelayTicks descending
												  select p))
			{
				if (deltaPower >= 0)
				{
					resetDelayOff(chargePoint);
				}
				else
				{
					deltaPower = deltaPower + chargePoint.CurrentPower;
					switchOff(chargePoint);
				}
			}
			if (chargeOptimizerPort != null)
			{
				chargeOptimizerPort.DisplayOutputs();
			}
			UpdateTimer();			
		}

		private void SwitchOff()
		{
			// When every point is on and none is pending, nothing needs releasing, so the loop is
			// skipped.
			if(CurrentOff > 0 || SwitchingOn > 0 || SwitchingOff > 0)
			{
				foreach (IChargePoint chargePoint in chargePoints)
				{
					resetDelayOn(chargePoint);
					resetDelayOff(chargePoint);
					chargePoint.OptimizerRelease = true;
				}
			}
		}

		/// <summary>
		/// The timer fires at the earliest pending on or off deadline if it lies strictly between
		/// one second and one minute from now; otherwise it fires one minute from now.
		/// </summary>
		private void UpdateTimer()
		{
			long minTicks = DateTime.Now.AddSeconds(1).Ticks;
			long maxTicks = DateTime.Now.AddMinutes(1).Ticks;
			long? ticks = (from p in chargePoints
						   where p.OnDelayTicks.HasValue
						   select p.OnDelayTicks).Min();
			if (ticks.HasValue && ticks.Value > minTicks && ticks.Value < maxTicks)
			{
				maxTicks = ticks.Value;
			}
			// The off-delay minimum must beat the deadline already chosen from the on-delays.
			ticks = (from p in chargePoints
						   where p.OffDelayTicks.HasValue
						   select p.OffDelayTicks).Min();
			if (ticks.HasValue && ticks.Value > minTicks && ticks.Value < maxTicks)
			{
				maxTicks = ticks.Value;
			}
			ct.Startticks(maxTicks);
		}

		private void timerCallback(Object stateInfo)
		{
			long timeoutTicks;
			ct.Stop();
			if (Freigabe == false)
			{
				SwitchOff();
				return;
			}
			// Deadlines within the next 500 ms count as due, so near-simultaneous deadlines are
			// handled in one pass.
			timeoutTicks = DateTime.Now.AddMilliseconds(500).Ticks;
			foreach (IChargePoint chargePoint in (from p in chargePoints
												  where p.OffDelayTicks.HasValue && p.OffDelayTicks.Value < timeoutTicks
												  select p))
			{
				switchOff(chargePoint);
			}
			foreach (IChargePoint chargePoint in (from p in chargePoints
												  where p.OnDelayTicks.HasValue && p.OnDelayTicks.Value < timeoutTicks
												  select p))
			{
				switchOn(chargePoint);
			}
			if (chargeOptimizerPort != null)
			{
				chargeOptimizerPort.DisplayOutputs();
			}
			UpdateTimer();
		}

		#region Timer
		private void resetDelayOn(IChargePoint chargePoint)
		{
			if (chargePoint.OnDelayTicks.HasValue)
			{
				chargePoint.OnDelayTicks = null;
			}
		}

		private void resetDelayOff(IChargePoint chargePoint)
		{
			if (chargePoint.OffDelayTicks.HasValue)
			{
				chargePoint.OffDelayTicks = null;
			}
		}

		/// <summary>
		/// If no delay is pending, a new one is started from OnDelayTicks, or the point is released
		/// at once when OnDelayTicks is zero or less. A pending delay releases the point only after
		/// its deadline has passed.
		/// </summary>
		private void switchOn(IChargePoint chargePoint)
		{
			if (chargePoint.OnDelayTicks.HasValue)
			{
				if(chargePoint.OnDelayTicks.Value < DateTime.Now.Ticks) {
					chargePoint.OnDelayTicks = null;
					chargePoint.OptimizerRelease = true;
				}
			}
			else
			{
				if (OnDelayTicks > 0)
				{
					chargePoint.OnDelayTicks = DateTime.Now.Ticks + OnDelayTicks;
				}
				else
				{
					chargePoint.OptimizerRelease = true;
				}
			}
		}

		/// <summary>
		/// Mirror of switchOn: when OffDelayTicks is zero or less, or once the off delay expires,
		/// the release is withdrawn.
		/// </summary>
		private void switchOff(IChargePoint chargePoint)
		{
			if (chargePoint.OffDelayTicks.HasValue)
			{
				if (chargePoint.OffDelayTicks.Value < DateTime.Now.Ticks)
				{
					chargePoint.OffDelayTicks = null;
					chargePoint.OptimizerRelease = false;
				}
			}
			else
			{
				if (OffDelayTicks > 0)
				{
					chargePoint.OffDelayTicks = DateTime.Now.Ticks + OffDelayTicks;
				}
				else
				{
					chargePoint.OptimizerRelease = false;
				}
			}
		}
		#endregion
		#endregion
	}
}
