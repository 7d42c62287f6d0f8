/*
 * Defines the fixed pin map of one board and the port class that uses it. A static constructor
 * builds two calibration tables and a dictionary from port address to FilePinHandle, once per
 * process. Every SRCComPort shares that same dictionary and its handles.
 * SRCComPort.InitializeModul first caps the raw maximum of three PWM handles from a cycle time,
 * then lets the base class allocate all pins through the driver. Because the handles are shared,
 * any change made to them, such as that cap, is seen by every instance.
 */
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Ports;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Modules;

namespace Lorralor.Assemble.Model.Communication.Linux
{
    public static class SRCComPins
    {
        /// <summary>
        /// Keys are the port addresses that LinuxComPort matches against MAddress; Add throws on a
        /// repeated key, which would fail the static constructor and leave the type unusable.
        /// </summary>
        public static Dictionary<ushort, FilePinHandle> IOPathList;
        /// <summary>
        /// Tables of pairs where X is the raw file reading and Y the scaled value: the handles
        /// below take PinMin and PinMax from X, and Min and Max from Y.
        /// </summary>
        private static ScaleValueList a0Scale;
        private static ScaleValueList a1Scale;
        /// <summary>
        /// Keys into IOPathList for the three PWM handles that SRCComPort.InitializeModul adjusts.
        /// </summary>
        public const ushort SRCComPinUO1 = 18;
        public const ushort SRCComPinUO2 = 17;
        public const ushort SRCComPinAO1 = 16;

        static SRCComPins()
        {
            IOPathList = new Dictionary<ushort, FilePinHandle>();
            a0Scale = new ScaleValueList();
            a1Scale = new ScaleValueList();

            // The first and last entries supply the ranges of the handles that use this table.
            a0Scale.InsertNew(new ScaleValue(0.0, 0.0));
            a0Scale.InsertNew(new ScaleValue(283.0, 1.0));
            a0Scale.InsertNew(new ScaleValue(555.0, 2.0));
            a0Scale.InsertNew(new ScaleValue(856.0, 3.0));
            a0Scale.InsertNew(new ScaleValue(1142.0, 4.0));
            a0Scale.InsertNew(new ScaleValue(1419.0, 5.0));
            a0Scale.InsertNew(new ScaleValue(1696.0, 6.0));
            a0Scale.InsertNew(new ScaleValue(1983.0, 7.0));
            a0Scale.InsertNew(new ScaleValue(2254.0, 8.0));
            a0Scale.InsertNew(new ScaleValue(2562.0, 9.0));
            a0Scale.InsertNew(new ScaleValue(2819.0, 10.0));
            a0Scale.InsertNew(new ScaleValue(3113.0, 11.0));
            a0Scale.InsertNew(new ScaleValue(3363.0, 12.0));
            a0Scale.InsertNew(new ScaleValue(3452.0, 13.0));
            a0Scale.InsertNew(new ScaleValue(3489.0, 14.0));
            a0Scale.InsertNew(new ScaleValue(3509.0, 15.0));
            a0Scale.InsertNew(new ScaleValue(3524.0, 16.0));
            a0Scale.InsertNew(new ScaleValue(3537.0, 17.0));
            a0Scale.InsertNew(new ScaleValue(3545.0, 18.0));
            a0Scale.InsertNew(new ScaleValue(3553.0, 19.0));
            a0Scale.InsertNew(new ScaleValue(3561.0, 20.0));
            a0Scale.InsertNew(new ScaleValue(3567.0, 21.0));
            a0Scale.InsertNew(new ScaleValue(3571.0, 22.0));
            a0Scale.InsertNew(new ScaleValue(3576.0, 23.0));
            a0Scale.InsertNew(new ScaleValue(3581.0, 24.0));

            a1Scale.InsertNew(new ScaleValue(0.0, 0.0));
            a1Scale.InsertNew(new ScaleValue(281.0, 1.0));
            a1Scale.InsertNew(new ScaleValue(591.0, 2.0));
            a1Scale.InsertNew(new ScaleValue(875.0, 3.0));
            a1Scale.InsertNew(new ScaleValue(1150.0, 4.0));
            a1Scale.InsertNew(new ScaleValue(1438.0, 5.0));
            a1Scale.InsertNew(new ScaleValue(1719.0, 6.0));
            a1Scale.InsertNew(new ScaleValue(2009.0, 7.0));
            a1Scale.InsertNew(new ScaleValue(2292.0, 8.0));
            a1Scale.InsertNew(new ScaleValue(2575.0, 9.0));
            a1Scale.InsertNew(new ScaleValue(2869.0, 10.0));
            a1Scale.InsertNew(new ScaleValue(3161.0, 11.0));

            // Ranges come from the table ends: a1Scale runs from (0, 0) to (3161, 11), so PinMin
            // is 0, PinMax 3161, Min 0 and Max 11; indexing Count - 1 needs at least one entry.
            IOPathList.Add(1, new FilePinHandle { Name = "SRC: Analog 1 (Slide)", Direction = PinDirection.Input, PinPath1 = "/sys/devices/platform/omap/tsc/ain1", PinMin = (long)a1Scale.Values[0].X, Min = a1Scale.Values[0].Y, Limit = 3000.0, PinMax = (long)a1Scale.Values[(int)a1Scale.Count - 1].X, Max = a1Scale.Values[(int)a1Scale.Count - 1].Y, ScaleList = a1Scale });
            // PT1000 entries carry two files, the second in PinPath2, and a fixed raw range of 0
            // to 32767.
            IOPathList.Add(2, new FilePinHandle { Name = "SRC: Analog 1 (PT25)", Direction = PinDirection.Input, PinPath1 = "/sys/bus/iio/devices/iio:device0/in_voltage2_raw", PinPath2 = "/sys/bus/iio/devices/iio:device0/in_voltage3_raw", MultiConfig = MultiPinConfig.PT1000, Min = -50.0, Max = 200.0, PinMin = 0L, PinMax = 32767L });
            // Setting Gpio gives this handle PinMin 0, PinMax 1 and the GPIO config without
            // stating them.
            IOPathList.Add(3, new FilePinHandle { Name = "SRC: Analog 2 (PT26)", Direction = PinDirection.Output, Gpio = 105 });
            IOPathList.Add(4, new FilePinHandle { Name = "SRC: Analog 2 (PT25)", Direction = PinDirection.Input, PinPath1 = "/sys/bus/iio/devices/iio:device0/in_voltage0_raw", PinPath2 = "/sys/bus/iio/devices/iio:device0/in_voltage1_raw", MultiConfig = MultiPinConfig.PT1000, Min = -50.0, Max = 200.0, PinMin = 0L, PinMax = 32767L });
            // Keys 5 and 6 share one a0Scale instance, so a change to that list affects both;
            // their ranges come out as 0..3581 raw and 0..24 scaled.
            IOPathList.Add(5, new FilePinHandle { Name = "SRC: Analog 1 (Boiler_1)", Direction = PinDirection.Input, PinPath1 = "/sys/devices/platform/omap/tsc/ain3", Min = a0Scale.Values[0].Y, Max = a0Scale.Values[(int)a0Scale.Count - 1].Y, PinMin = (long)a0Scale.Values[0].X, PinMax = (long)a0Scale.Values[(int)a0Scale.Count - 1].X, Limit = 3000.0, ScaleList = a0Scale });
            IOPathList.Add(6, new FilePinHandle { Name = "SRC: Analog 2 (Boiler_2)", Direction = PinDirection.Input, PinPath1 = "/sys/devices/platform/omap/tsc/ain4", Min = a0Scale.Values[0].Y, Max = a0Scale.Values[(int)a0Scale.Count - 1].Y, PinMin = (long)a0Scale.Values[0].X, PinMax = (long)a0Scale.Values[(int)a0Scale.Count - 1].X, Limit = 3000.0, ScaleList = a0Scale });
            // Without a ScaleList these entries take only the raw maximum of a0Scale, 3581, and
            // leave Min and Max at their default of 0.
            IOPathList.Add(7, new FilePinHandle { Name = "SRC: Analog 1 (Gas)", Direction = PinDirection.Input, PinPath1 = "/sys/devices/platform/omap/tsc/ain5", PinMin = 0L, Limit = 3000.0, PinMax = (long)a0Scale.Values[(int)a0Scale.Count - 1].X });
            IOPathList.Add(8, new FilePinHandle { Name = "SRC: Analog 1 (All_Boilers)", Direction = PinDirection.Input, PinPath1 = "/sys/devices/platform/omap/tsc/ain0", PinMin = 0L, Limit = 3000.0, PinMax = (long)a0Scale.Values[(int)a0Scale.Count - 1].X });
            IOPathList.Add(9, new FilePinHandle { Name = "SRC: Analog 1 (Energy)", Direction = PinDirection.Input, PinPath1 = "/sys/devices/platform/omap/tsc/ain2", PinMin = 0L, Limit = 3000.0, PinMax = (long)a0Scale.Values[(int)a0Scale.Count - 1].X });
            IOPathList.Add(10, new FilePinHandle { Name = "SRC: Analog 1 (uo1)", Direction = PinDirection.Input, PinPath1 = "/sys/devices/platform/omap/tsc/ain1", PinMin = 0L, Limit = 3000.0, PinMax = (long)a0Scale.Values[(int)a0Scale.Count - 1].X });
            IOPathList.Add(11, new FilePinHandle { Name = "SRC: Digital Output: Valve_Boiler_1", Direction = PinDirection.Output, Gpio = 26 });
            // Starts with a raw maximum of 300000, which InitializeModul leaves unchanged.
            IOPathList.Add(16, new FilePinHandle { Name = "SRC: Analog: uo2-pwm", Direction = PinDirection.Output, PinPath1 = "/sys/class/pwm/pwm_test2/period_ns", PinMin = 0L, PinMax = 300000L, MultiConfig = MultiPinConfig.PWM });
            IOPathList.Add(12, new FilePinHandle { Name = "SRC: Digital Output: SSR_External", Direction = PinDirection.Output, Gpio = 117 });
            IOPathList.Add(13, new FilePinHandle { Name = "SRC: Analog 1 (Flow)", Direction = PinDirection.Input, PinPath1 = "/sys/bus/iio/devices/iio:device0/in_voltage6_raw", PinMin = 0L, PinMax = 4294967296L });
            IOPathList.Add(17, new FilePinHandle { Name = "SRC: Analog: uo2-pwm_coarse", PinPath1 = "/sys/class/pwm/pwm_test0/period_ns", PinMin = 0L, PinMax = 1000000L, MultiConfig = MultiPinConfig.PWM });
            IOPathList.Add(19, new FilePinHandle { Name = "SRC: Digital Output: Valve_Boiler_2", Direction = PinDirection.Output, Gpio = 83 });
            IOPathList.Add(14, new FilePinHandle { Name = "SRC: Digital Output: SSR_Ext2", Direction = PinDirection.Output, Gpio = 13 });
            IOPathList.Add(18, new FilePinHandle { Name = "SRC: Analog: uo1-pwm", Direction = PinDirection.Output, PinPath1 = "/sys/class/pwm/pwm_test1/period_ns", PinMin = 0L, PinMax = 1000000L, MultiConfig = MultiPinConfig.PWM });
            IOPathList.Add(20, new FilePinHandle { Name = "SRC: Digital Output: Grove_1", Direction = PinDirection.Output, Gpio = 82 });
            IOPathList.Add(15, new FilePinHandle { Name = "SRC: Digital Output: Grove_2", Direction = PinDirection.Output, Gpio = 12 });
        }
    }

    public class SRCComPort : LinuxComPort, IComPortMfc
    {
        public SRCComPort()
        {
            // Assigns the shared static map, which the base class needs before any pin call.
            IOPathList = SRCComPins.IOPathList;
            Trace = false;
        }

        public override ResultInfo InitializeModul(AnyModulMfc modul)
        {
            // The three caps run before base.InitializeModul, so the handles already hold their
            // capped PinMax when the base class allocates them.
            SetPortOutput(SRCComPins.IOPathList[SRCComPins.SRCComPinAO1], modul, "/sys/class/pwm/pwm_test2/export", 0, 3333L);
            SetPortOutput(SRCComPins.IOPathList[SRCComPins.SRCComPinUO1], modul, "/sys/class/pwm/pwm_test1/export", 1, 5000L);
            SetPortOutput(SRCComPins.IOPathList[SRCComPins.SRCComPinUO2], modul, "/sys/class/pwm/pwm_test0/export", 1, 5000L);
            return base.InitializeModul(modul);
        }

        private static long SetPortOutput(FilePinHandle file, AnyModulMfc modul, string exportPath, byte pinIndex, long pinFrequentCycleTime)
        {
            // Integer division of 1,000,000,000 by the cycle time; a cycle time of 0 throws
            // DivideByZeroException.
            long nano = 1000000000L / pinFrequentCycleTime;
            // PinMax is only ever lowered, so repeated calls change nothing further. With 3333 the
            // quotient is 300030, which is not below key 16's 300000, so that handle stays as it
            // is. With 5000 the quotient is 200000, below 1000000, so keys 17 and 18 drop to
            // 200000.
            if (nano < file.PinMax)
                file.PinMax = nano;
            return nano;
        }
    }
}
