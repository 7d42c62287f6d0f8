using System;
using System.Threading;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// A PID loop that runs ComputeHz times a second while enabled. Process value and setpoint are
    /// scaled to 0..1 over PVMin..PVMax, the output over OutMin..OutMax. The integral part is
    /// kept within the output range (no wind-up) and starts from the current output, or from the
    /// lower end with StartAtDownPosition, so switching the loop on does not jump the output. A
    /// process value or setpoint of NaN skips the step.
    /// </summary>
    public class PID2
    {
        private readonly GetDouble readPV;
        private readonly GetDouble readSP;
        private readonly GetDouble readOutput;
        private readonly SetDouble writeOutput;
        private Timer timer;
        private double integral;
        private double lastError = double.NaN;
        private long lastTicks;
        private double computeHz = 1;

        public double PGain;
        public double IGain;
        public double DGain;
        public double PVMax;
        public double PVMin;
        public double OutMax;
        public double OutMin;
        public bool Trace;
        public bool StartAtDownPosition;

        public PID2(double pG, double iG, double dG, double pMax, double pMin, double oMax, double oMin,
            GetDouble pvFunc, GetDouble spFunc, GetDouble outFunc, SetDouble outSetFunc)
        {
            PGain = pG;
            IGain = iG;
            DGain = dG;
            PVMax = pMax;
            PVMin = pMin;
            OutMax = oMax;
            OutMin = oMin;
            readPV = pvFunc;
            readSP = spFunc;
            readOutput = outFunc;
            writeOutput = outSetFunc;
        }

        /// <summary>
        /// True while the loop runs.
        /// </summary>
        public bool PIDOK
        {
            get { return timer != null; }
        }

        public double ComputeHz
        {
            get { return computeHz; }
            set
            {
                computeHz = value > 0 ? value : 1;
                lock (this)
                {
                    if (timer != null)
                        timer.Change(PeriodMs, PeriodMs);
                }
            }
        }

        private int PeriodMs
        {
            get { return (int)Math.Max(1d, 1000d / computeHz); }
        }

        public void Enable()
        {
            lock (this)
            {
                if (timer != null)
                    return;
                double output = StartAtDownPosition ? double.NaN : readOutput();
                integral = double.IsNaN(output) ? 0d : Clamp(Scale(output, OutMin, OutMax));
                lastError = double.NaN;
                lastTicks = DateTime.Now.Ticks;
                timer = new Timer(Compute, null, PeriodMs, PeriodMs);
            }
        }

        public void Disable()
        {
            lock (this)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        public void Reset()
        {
            lock (this)
            {
                integral = 0d;
                lastError = double.NaN;
                lastTicks = DateTime.Now.Ticks;
            }
        }

        private void Compute(object state)
        {
            try
            {
                double pv = readPV();
                double sp = readSP();
                if (double.IsNaN(pv) || double.IsNaN(sp))
                    return;
                double output;
                lock (this)
                {
                    if (timer == null)
                        return;
                    long now = DateTime.Now.Ticks;
                    double dt = Math.Max((now - lastTicks) / (double)TimeSpan.TicksPerSecond, 0.001d);
                    lastTicks = now;
                    double error = Clamp(Scale(sp, PVMin, PVMax)) - Clamp(Scale(pv, PVMin, PVMax));
                    integral = Clamp(integral + IGain * error * dt);
                    double derivative = double.IsNaN(lastError) ? 0d : (error - lastError) / dt;
                    lastError = error;
                    double outN = Clamp(PGain * error + integral + DGain * derivative);
                    output = OutMin + outN * (OutMax - OutMin);
                }
                writeOutput(output);
                if (Trace)
                    LogMfc.Debug("PID2 PV=" + pv.ToString() + " SP=" + sp.ToString() + " Out=" + output.ToString());
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("PID2.Compute", ex);
            }
        }

        private static double Scale(double value, double min, double max)
        {
            return max > min ? (value - min) / (max - min) : 0d;
        }

        private static double Clamp(double value)
        {
            return value < 0d ? 0d : value > 1d ? 1d : value;
        }
    }
}
