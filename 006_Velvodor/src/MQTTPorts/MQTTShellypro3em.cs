/*
 * Holds the latest readings of a three-phase energy meter received over MQTT and exposes them as
 * read-only nullable properties. GetSubscribeTopic widens the configured topic to a wildcard, and
 * CreateNewClient supplies an MQTT_ShellyClient. Received is then given the meter's Em and EmData
 * objects. It copies energy totals from EmData, and power, voltage, current and power-factor
 * values from Em, into private fields. It also derives reactive power from active and apparent
 * power, records the first reported error in StatusInfo, and raises OnDataReceived.
 */
using Velvodor.MQTTBase;
using System;

namespace Velvodor.MQTTPorts
{
    /// <summary>
    /// Outside code can read the readings but cannot change them, because the only writes go
    /// through private setters called from Received.
    /// </summary>
    public class MQTTShellypro3em : MQTTInputBase
    {
        #region Running

        public MQTTShellypro3em()
            : base()
        { }

        #endregion Running

        #region Variables

        /// <summary>
        /// Each reading below follows one pattern: a nullable field that starts as null, a public
        /// getter and a private setter. Null means no message has set the value yet, or the last
        /// message supplied null, because the setters store whatever Received passes.
        /// </summary>
        private double? activePowerTotal = null;

        public double? ActivePowerTotal
        {
            get { return activePowerTotal; }
        }

        private void SetActivePowerTotal(double? value)
        {
            this.activePowerTotal = value;
        }

        private double? apparentPowerTotal = null;

        public double? ApparentPowerTotal
        {
            get { return apparentPowerTotal; }
        }

        private void SetApparentPowerTotal(double? value)
        {
            this.apparentPowerTotal = value;
        }

        private double? reactivePowerTotal = null;

        public double? ReactivePowerTotal
        {
            get { return reactivePowerTotal; }
        }

        private void SetReactivePowerTotal(double? value)
        {
            this.reactivePowerTotal = value;
        }

        /// <summary>
        /// Energy counters come only from EmData. The unnumbered properties are the totals, and the
        /// 1, 2 and 3 variants take the a_, b_ and c_ fields of that object.
        /// </summary>
        private double? activeEnergyInput = null;

        public double? ActiveEnergyInput
        {
            get { return activeEnergyInput; }
        }

        private void SetActiveEnergyInput(double? value)
        {
            this.activeEnergyInput = value;
        }

        private double? activeEnergyInput1 = null;

        public double? ActiveEnergyInput1
        {
            get { return activeEnergyInput1; }
        }

        private void SetActiveEnergyInput1(double? value)
        {
            this.activeEnergyInput1 = value;
        }

        private double? activeEnergyInput2 = null;

        public double? ActiveEnergyInput2
        {
            get { return activeEnergyInput2; }
        }

        private void SetActiveEnergyInput2(double? value)
        {
            this.activeEnergyInput2 = value;
        }

        private double? activeEnergyInput3 = null;

        public double? ActiveEnergyInput3
        {
            get { return activeEnergyInput3; }
        }

        private void SetActiveEnergyInput3(double? value)
        {
            this.activeEnergyInput3 = value;
        }

        private double? activeEnergyOutput = null;

        public double? ActiveEnergyOutput
        {
            get { return activeEnergyOutput; }
        }

        private void SetActiveEnergyOutput(double? value)
        {
            this.activeEnergyOutput = value;
        }

        private double? activeEnergyOutput1 = null;

        public double? ActiveEnergyOutput1
        {
            get { return activeEnergyOutput1; }
        }

        private void SetActiveEnergyOutput1(double? value)
        {
            this.activeEnergyOutput1 = value;
        }

        private double? activeEnergyOutput2 = null;

        public double? ActiveEnergyOutput2
        {
            get { return activeEnergyOutput2; }
        }

        private void SetActiveEnergyOutput2(double? value)
        {
            this.activeEnergyOutput2 = value;
        }

        private double? activeEnergyOutput3 = null;

        public double? ActiveEnergyOutput3
        {
            get { return activeEnergyOutput3; }
        }

        private void SetActiveEnergyOutput3(double? value)
        {
            this.activeEnergyOutput3 = value;
        }

        /// <summary>
        /// Current, voltage, power and power-factor values come from Em. The numbered ones follow
        /// the same a_ to 1, b_ to 2, c_ to 3 mapping as the energy counters.
        /// </summary>
        private double? currentTotal = null;

        public double? CurrentTotal
        {
            get { return currentTotal; }
        }

        private void SetCurrentTotal(double? value)
        {
            this.currentTotal = value;
        }

        private double? voltage1 = null;

        public double? Voltage1
        {
            get { return voltage1; }
        }

        private void SetVoltage1(double? value)
        {
            this.voltage1 = value;
        }

        private double? voltage2 = null;

        public double? Voltage2
        {
            get { return voltage2; }
        }

        private void SetVoltage2(double? value)
        {
            this.voltage2 = value;
        }

        private double? voltage3 = null;

        public double? Voltage3
        {
            get { return voltage3; }
        }

        private void SetVoltage3(double? value)
        {
            this.voltage3 = value;
        }

        private double? current1 = null;

        public double? Current1
        {
            get { return current1; }
        }

        private void SetCurrent1(double? value)
        {
            this.current1 = value;
        }

        private double? current2 = null;

        public double? Current2
        {
            get { return current2; }
        }

        private void SetCurrent2(double? value)
        {
            this.current2 = value;
        }

        private double? current3 = null;

        public double? Current3
        {
            get { return current3; }
        }

        private void SetCurrent3(double? value)
        {
            this.current3 = value;
        }

        private double? activePower1 = null;

        public double? ActivePower1
        {
            get { return activePower1; }
        }

        private void SetActivePower1(double? value)
        {
            this.activePower1 = value;
        }

        private double? activePower2 = null;

        public double? ActivePower2
        {
            get { return activePower2; }
        }

        private void SetActivePower2(double? value)
        {
            this.activePower2 = value;
        }

        private double? activePower3 = null;

        public double? ActivePower3
        {
            get { return activePower3; }
        }

        private void SetActivePower3(double? value)
        {
            this.activePower3 = value;
        }

        private double? apparentPower1 = null;

        public double? ApparentPower1
        {
            get { return apparentPower1; }
        }

        private void SetApparentPower1(double? value)
        {
            this.apparentPower1 = value;
        }

        private double? apparentPower2 = null;

        public double? ApparentPower2
        {
            get { return apparentPower2; }
        }

        private void SetApparentPower2(double? value)
        {
            this.apparentPower2 = value;
        }

        private double? apparentPower3 = null;

        public double? ApparentPower3
        {
            get { return apparentPower3; }
        }

        private void SetApparentPower3(double? value)
        {
            this.apparentPower3 = value;
        }

        /// <summary>
        /// Reactive power is not read from the message. Received computes it with CalcReactivePower
        /// from the same phase's active and apparent power.
        /// </summary>
        private double? reactivePower1 = null;

        public double? ReactivePower1
        {
            get { return reactivePower1; }
        }

        private void SetReactivePower1(double? value)
        {
            this.reactivePower1 = value;
        }

        private double? reactivePower2 = null;

        public double? ReactivePower2
        {
            get { return reactivePower2; }
        }

        private void SetReactivePower2(double? value)
        {
            this.reactivePower2 = value;
        }

        private double? reactivePower3 = null;

        public double? ReactivePower3
        {
            get { return reactivePower3; }
        }

        private void SetReactivePower3(double? value)
        {
            this.reactivePower3 = value;
        }

        private double? powerFactor1 = null;

        public double? PowerFactor1
        {
            get { return powerFactor1; }
        }

        private void SetPowerFactor1(double? value)
        {
            this.powerFactor1 = value;
        }

        /// <summary>
        /// The second and third power-factor members are spelled Powerfaktor, so readers use that
        /// spelling for them and PowerFactor1 for the first.
        /// </summary>
        private double? powerfaktor2 = null;

        public double? Powerfaktor2
        {
            get { return powerfaktor2; }
        }

        private void SetPowerfaktor2(double? value)
        {
            this.powerfaktor2 = value;
        }

        private double? powerfaktor3 = null;

        public double? Powerfaktor3
        {
            get { return powerfaktor3; }
        }

        private void SetPowerfaktor3(double? value)
        {
            this.powerfaktor3 = value;
        }

        #endregion Variables

        #region Methods

        /// <summary>
        /// Forwards to the base implementation without adding anything.
        /// </summary>
        public void SchemaStarted()
        {
            base.SchemaStarted();
        }

        public void SchemaStopping()
        {
            base.SchemaStopping();
        }

        /// <summary>
        /// Appends the MQTT multi-level wildcard so that messages on every subtopic of Topic
        /// arrive. For example, "home/meter" gives "home/meter/#", while "home/meter/#" is returned
        /// unchanged. A null or empty Topic yields an empty string.
        /// </summary>
        public override string GetSubscribeTopic()
        {
            if (string.IsNullOrEmpty(this.Topic))
            {
                return string.Empty;
            }

            string at = this.Topic;

            if (!this.Topic.EndsWith("/#"))
            {
                at += "/#";
            }

            return at;
        }

        /// <summary>
        /// The client type is chosen here, and the two parameter types of Received are nested in
        /// that client class.
        /// </summary>
        public override MQTT_ClientBase CreateNewClient(MQTT_ConnectInfos connectInfos, MQTT_ClientInfos clientInfos)
        {
            MQTT_ClientBase client = new MQTT_ShellyClient(connectInfos, clientInfos);
            return client;
        }

        /// <summary>
        /// The EmData block and the Em block are handled independently. Either one may be null and
        /// is then skipped, which keeps the previous values, and an exception in one does not stop
        /// the other. OnDataReceived is raised in every case, even when both arguments are null.
        /// </summary>
        public void Received(MQTT_ShellyClient.Em em, MQTT_ShellyClient.EmData emdata)
        {
            if (emdata != null)
            {
                // If a setter throws partway, the fields set before it keep the new values and the
                // rest keep the old ones, while StatusInfo carries the exception text.
                try
                {
                    this.SetActiveEnergyInput(emdata.total_act);
                    this.SetActiveEnergyOutput(emdata.total_act_ret);
                    this.SetActiveEnergyInput1(emdata.a_total_act_energy);
                    this.SetActiveEnergyOutput1(emdata.a_total_act_ret_energy);
                    this.SetActiveEnergyInput2(emdata.b_total_act_energy);
                    this.SetActiveEnergyOutput2(emdata.b_total_act_ret_energy);
                    this.SetActiveEnergyInput3(emdata.c_total_act_energy);
                    this.SetActiveEnergyOutput3(emdata.c_total_act_ret_energy);

                    // Only the first error string is reported. When both blocks carry errors, the
                    // Em block runs later, so its error is the one left in StatusInfo.
                    if (emdata != null && emdata.errors != null && emdata.errors.Length > 0)
                    {
                        this.StatusInfo = emdata.errors[0];
                    }
                }
                catch (Exception e)
                {
                    this.StatusInfo = "Internal Error: " + e.Message + " at " + e.StackTrace;
                }
            }

            if (em != null)
            {
                try
                {
                    this.SetActivePowerTotal(em.total_act_power);
                    this.SetApparentPowerTotal(em.total_aprt_power);
                    // This must run after the two setters above, because CalcReactivePower reads
                    // the properties they just stored. Run earlier, it would pair the new values
                    // with the previous message's.
                    this.SetReactivePowerTotal(this.CalcReactivePower(this.ActivePowerTotal, this.ApparentPowerTotal));
                    this.SetCurrentTotal(em.total_current);

                    this.SetVoltage1(em.a_voltage);
                    this.SetCurrent1(em.a_current);
                    this.SetActivePower1(em.a_act_power);
                    this.SetApparentPower1(em.a_aprt_power);
                    this.SetReactivePower1(this.CalcReactivePower(this.ActivePower1, this.ApparentPower1));
                    this.SetPowerFactor1(em.a_pf);

                    this.SetVoltage2(em.b_voltage);
                    this.SetCurrent2(em.b_current);
                    this.SetActivePower2(em.b_act_power);
                    this.SetApparentPower2(em.b_aprt_power);
                    this.SetReactivePower2(this.CalcReactivePower(this.ActivePower2, this.ApparentPower2));
                    this.SetPowerfaktor2(em.b_pf);

                    this.SetVoltage3(em.c_voltage);
                    this.SetCurrent3(em.c_current);
                    this.SetActivePower3(em.c_act_power);
                    this.SetApparentPower3(em.c_aprt_power);
                    this.SetReactivePower3(this.CalcReactivePower(this.ActivePower3, this.ApparentPower3));
                    this.SetPowerfaktor3(em.c_pf);

                    if (em != null && em.errors != null && em.errors.Length > 0)
                    {
                        this.StatusInfo = em.errors[0];
                    }
                }
                catch (Exception e)
                {
                    this.StatusInfo = "Internal Error: " + e.Message + " at " + e.StackTrace;
                }
            }

            OnDataReceived();
        }

        /// <summary>
        /// Derives reactive power Q from active power P and apparent power S as Q = sqrt(S² − P²),
        /// and returns null if either input is null. For example, P = 3 and S = 5 give sqrt(25 − 9)
        /// = 4. The square root is non-negative, so the result carries magnitude only and no sign.
        /// </summary>
        private double? CalcReactivePower(double? P, double? S)
        {
            if (P != null && S != null)
            {
                return Math.Sqrt((S.Value * S.Value) - (P.Value * P.Value));
            }

            return null;
        }

        #endregion Methods
    }
}
