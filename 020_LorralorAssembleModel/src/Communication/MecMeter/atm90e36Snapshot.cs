/*
 * Holds one set of readings as 116 public double fields followed by three ulong counters, with no
 * methods or logic of its own. Being a struct, it is copied whole on assignment and when passed by
 * value; at 119 fields of eight bytes each, one copy is 952 bytes. A default or newly constructed
 * snapshot holds 0 in every field, which looks the same as an actual zero reading. Most fields
 * come in sets suffixed A, B, C and T, so code that walks them by name must allow for the sets
 * that break this pattern.
 */
namespace Lorralor.Assemble.Model.Communication.MecMeter
{
    public struct atm90e36Snapshot
    {
        /* Power Mesurments */
        public double Freq;
        public double Temp;
        public double UrmsA;
        public double UrmsB;
        public double UrmsC;
        public double IrmsA;
        public double IrmsB;
        public double IrmsC;
        /// <summary>
        /// IrmsN and IrmsN0 stand alone, with no A, B, C or T siblings.
        /// </summary>
        public double IrmsN;
        public double IrmsN0;
        public double PangleA;
        public double PangleB;
        public double PangleC;
        public double UangleA;
        public double UangleB;
        public double UangleC;
        /// <summary>
        /// Pmean comes as three sets of A, B, C and T: unsuffixed, then suffixed F, then suffixed
        /// H.
        /// </summary>
        public double PmeanA;
        public double PmeanB;
        public double PmeanC;
        public double PmeanT;
        public double PmeanAF;
        public double PmeanBF;
        public double PmeanCF;
        public double PmeanTF;
        public double PmeanAH;
        public double PmeanBH;
        public double PmeanCH;
        public double PmeanTH;
        public double QmeanA;
        public double QmeanB;
        public double QmeanC;
        public double QmeanT;
        public double SAmeanA;
        public double SAmeanB;
        public double SAmeanC;
        public double SAmeanT;
        public double PFmeanA;
        public double PFmeanB;
        public double PFmeanC;
        public double PFmeanT;

        /* Energy Measurements */
        public double APenergyA;
        public double APenergyB;
        public double APenergyC;
        public double APenergyT;
        public double RPenergyA;
        public double RPenergyB;
        public double RPenergyC;
        public double RPenergyT;
        public double ANenergyA;
        public double ANenergyB;
        public double ANenergyC;
        public double ANenergyT;
        public double RNenergyA;
        public double RNenergyB;
        public double RNenergyC;
        public double RNenergyT;
        public double SenergyA;
        public double SenergyB;
        public double SenergyC;
        /// <summary>
        /// SAenergyT, SVenergyT and SVmeanT have only a T field, unlike SenergyA to SenergyC just
        /// above, which have no T.
        /// </summary>
        public double SAenergyT;
        public double SVenergyT;
        public double SVmeanT;
        /// <summary>
        /// The THDNU and THDNI sets have A, B and C but no T field.
        /// </summary>
        public double THDNUA;
        public double THDNUB;
        public double THDNUC;
        public double THDNIA;
        public double THDNIB;
        public double THDNIC;
        /// <summary>
        /// APenergy and ANenergy each get an H set and an F set, in opposite order to the Pmean
        /// sets, where F precedes H.
        /// </summary>
        public double APenergyAH;
        public double APenergyBH;
        public double APenergyCH;
        public double APenergyTH;
        public double APenergyAF;
        public double APenergyBF;
        public double APenergyCF;
        public double APenergyTF;
        public double ANenergyAH;
        public double ANenergyBH;
        public double ANenergyCH;
        public double ANenergyTH;
        public double ANenergyAF;
        public double ANenergyBF;
        public double ANenergyCF;
        public double ANenergyTF;
        public double SXenergyA;
        public double SXenergyB;
        public double SXenergyC;
        public double SXenergyT;
        public double SIenergyA;
        public double SIenergyB;
        public double SIenergyC;
        public double SIenergyT;
        /// <summary>
        /// Sixteen fields follow: for each of T, A, B and C in that order, four values suffixed Q1
        /// to Q4.
        /// </summary>
        public double RenergyTQ1;
        public double RenergyTQ2;
        public double RenergyTQ3;
        public double RenergyTQ4;
        public double RenergyAQ1;
        public double RenergyAQ2;
        public double RenergyAQ3;
        public double RenergyAQ4;
        public double RenergyBQ1;
        public double RenergyBQ2;
        public double RenergyBQ3;
        public double RenergyBQ4;
        public double RenergyCQ1;
        public double RenergyCQ2;
        public double RenergyCQ3;
        public double RenergyCQ4;
        public double UavgNP;
        public double UavgPP;
        /// <summary>
        /// These three are named by letter pairs AB, BC and CA rather than single letters.
        /// </summary>
        public double UrmsAB;
        public double UrmsBC;
        public double UrmsCA;
        public double IrmsAdc;
        public double IrmsBdc;
        public double IrmsCdc;
        public ulong TimeElapsed;	/*!< total time elapsed on the accumulated value in the energyt register in milliseconds. */
        public ulong SampleCounter;	/*!< count of sample on aach phase during a accumulation interval. */
        public ulong Status;
    };

}
