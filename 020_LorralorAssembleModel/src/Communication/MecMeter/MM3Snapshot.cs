/*
 * Reads three-phase power measurements from a native library through a shared snapshot struct and
 * copies them into the connectors of a ThreePowerMeasurePortMfc. Initialize runs once under the
 * lock: it performs a first native exchange of a snapshot and counter and stores pointers to them,
 * so it must run before GetThreePowerMeasureValues, which reads through those pointers. Each
 * measurement read repeats the exchange under the same lock and decodes the status mask into three
 * groups of three flags (bits 1/16/256, 2/32/512, 4/64/1024). It then writes the values that match
 * the port's MAddress. NaN values are never written, and the port's Current connector is set to
 * Max or Min to flag whether the energy data was valid.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Wago;

namespace Lorralor.Assemble.Model.Communication.MecMeter
{
   public static class MM3Snapshot
   {
      /// <summary>
      /// Enables the debug log lines; GetThreePowerMeasureValues overwrites it with the port's own
      /// Trace setting whenever a port is passed.
      /// </summary>
      public static bool Trace = true;
      /// <summary>
      /// Set only at the end of a successful Initialize, so a run that throws leaves it false and
      /// can be retried.
      /// </summary>
      public static bool Initialized = false;
      /// <summary>
      /// Brackets Initialize and every measurement read, since both touch the shared pointers and
      /// the native exchange.
      /// </summary>
      private static TraceLockObject lockObject = new TraceLockObject( "MM3SnapShot" );

      /// <summary>
      /// Written by the parameterless exchange overload with the next third-second boundary in
      /// ticks.
      /// </summary>
      static long sampleTimeTicks = 0;
      /// <summary>
      /// Native call that receives pointers to a snapshot and a counter; the snapshot's fields are
      /// read after it returns.
      /// </summary>
      [DllImport("csharpexchange.so")]
      static unsafe extern void exchange(atm90e36Snapshot* snapshot, int* c);
      static unsafe atm90e36Snapshot* ptr_snapshot;
      static unsafe int* counter_ptr;
      public static unsafe void Initialize()
      {
         // Double-checked: the unlocked test skips the lock once initialized, and the test inside
         // the lock stops a thread that waited on it from running the setup a second time.
         if (Initialized)
            return;

         MonitorExt.Enter(lockObject);
         try
         {
            if( Initialized )
               return;

            int localcounter = -1;

            var snapshot = new atm90e36Snapshot();
            // This overload only computes sampleTimeTicks; it does not call the native library.
            exchange();
            counter_ptr = &localcounter;

            if (Trace)
               exchange(snapshot, "New Snapshot");

            // First native exchange of the snapshot and counter.
            exchange(&snapshot, &localcounter);
            ptr_snapshot = &snapshot;
            counter_ptr = &localcounter;

            if( Trace )
               exchange(snapshot, "Initialized Snapshot" );

            Initialized = true;
         }
         finally
         {
            MonitorExt.Exit(lockObject);
         }
      }

      static string BinaryString(ulong snapshotStatus)
      {
         return System.Convert.ToString((long)snapshotStatus, 2);
      }

      public static unsafe void GetThreePowerMeasureValues( ThreePowerMeasurePortMfc port )
      {
         MonitorExt.Enter(lockObject);
         try
         {
            // A non-null port decides whether this read is traced; a null port keeps the current
            // setting.
            if (port != null)
               Trace = port.Trace;

            // Copies the last snapshot and counter into locals, exchanges them with the native
            // library and stores the refreshed pair for the next call.
            var snapshot = *ptr_snapshot;
            var count = *counter_ptr;

            exchange(&snapshot, &count);
            ptr_snapshot = &snapshot;
            counter_ptr = &count;

            if (Trace)
               exchange(snapshot, "GetThreePowerMeasureValues( port ) Counter:" +  count);

            // With a null port the call still refreshes and optionally logs the snapshot, then
            // returns; the finally block still releases the lock.
            if (port == null)
               return;

            bool hasNullKeys;
            bool iLphase, uLphase;
            // Each helper reads one three-bit status group; the combined flag of each group gates
            // its energy values below.
            GetLineDataValides(snapshot.Status, out hasNullKeys, out iLphase, out uLphase);
            var p123phase = iLphase & uLphase;

            bool iNphase, uNphase;
            GetNeutralDataValides(snapshot.Status, out hasNullKeys, out iNphase, out uNphase );
            var p1nphase = iNphase & uNphase;

            bool iTphase, uTphase;
            GetTotalDataValides(snapshot.Status, out hasNullKeys, out iTphase, out uTphase );
            var p1n23phase = iTphase & uTphase;

            // Frequency and neutral current are written for every address whenever any of the
            // three groups reports the matching flag.
            if (uLphase || uNphase || uTphase )
               SetValue(port.Frequenz, snapshot.Freq);

            if (iLphase || iNphase || iTphase)
               SetValue(port.StromNullleiter, snapshot.IrmsN);

            // MAddress selects the source: 1, 2 and 3 read the A, B and C fields and 4 the totals;
            // any other address writes nothing beyond frequency and neutral current.
            switch( port.MAddress )
            {
               case 1:
                  try
                  {
                     if (iLphase)
                        SetValue(port.Strom, snapshot.IrmsA);

                     if (uLphase)
                        SetValue(port.Spannung, snapshot.UrmsA);

                     if( iLphase & uLphase )
                     {
                        SetValue(port.Wirkleistung, snapshot.PmeanA);
                        SetValue(port.Blindleistung, snapshot.QmeanA);
                        SetValue(port.Scheinleistung, snapshot.SAmeanA);
                        SetValue(port.Leistungsfaktor, snapshot.PFmeanA);
                        // PangleA is passed through Math.Cos, so an angle of 0 gives a cos phi of
                        // 1.
                        SetCosValue(port.cosphi, snapshot.PangleA);
                     }

                     if (p123phase)
                     {
                        // Net energy is the positive minus the negative register, e.g. 120.5 -
                        // 20.5 = 100. A NaN negative register leaves just the positive value, and
                        // a NaN positive register makes the sum NaN, so nothing is written.
                        SetValue(port.Wirkenergie, add( snapshot.APenergyA, -snapshot.ANenergyA) );
                        SetValue(port.WirkenergieBezug, snapshot.APenergyA);
                        SetValue(port.WirkenergieLieferung, snapshot.ANenergyA);
                     }

                     // Current acts as a validity flag: Max when the group's energy data was
                     // valid, Min otherwise; each per-phase catch also forces Min.
                     port.Current.Value = p123phase ? port.Current.Max : port.Current.Min; 
                  }
                  catch (System.Exception e)
                  {
                     LogMfc.DebugExc("Error reading Phase A", e);
                     port.Current.Value = port.Current.Min;
                  }
                  break;
               case 2:
                  try
                  {
                     if (iNphase)
                        SetValue(port.Strom, snapshot.IrmsB);

                     if( uNphase )
                        SetValue(port.Spannung, snapshot.UrmsB);

                     if (iNphase & uNphase)
                     {
                        SetValue(port.Wirkleistung, snapshot.PmeanB);
                        SetValue(port.Blindleistung, snapshot.QmeanB);
                        SetValue(port.Scheinleistung, snapshot.SAmeanB);
                        SetValue(port.Leistungsfaktor, snapshot.PFmeanB);
                        SetCosValue(port.cosphi, snapshot.PangleB);
                     }

                     if ( p1nphase )
                     {
                        SetValue(port.Wirkenergie, add(snapshot.APenergyB, -snapshot.ANenergyB));
                        SetValue(port.WirkenergieBezug, snapshot.APenergyB);
                        SetValue(port.WirkenergieLieferung, snapshot.ANenergyB);
                     }

                     port.Current.Value = p1nphase ? port.Current.Max : port.Current.Min;
                  }
                  catch (System.Exception e)
                  {
                     LogMfc.DebugExc("Error reading Phase B", e);
                     port.Current.Value = port.Current.Min;
                  }
                  break;
               case 3:
                  try
                  {
                     if (iTphase)
                        SetValue(port.Strom, snapshot.IrmsC);

                     if (uTphase)
                        SetValue(port.Spannung, snapshot.UrmsC);

                     if (iTphase & uTphase)
                     {
                        SetValue(port.Wirkleistung, snapshot.PmeanC);
                        SetValue(port.Blindleistung, snapshot.QmeanC);
                        SetValue(port.Scheinleistung, snapshot.SAmeanC);
                        SetValue(port.Leistungsfaktor, snapshot.PFmeanC);
                        SetCosValue(port.cosphi, snapshot.PangleC);
                     }

                     if (p1n23phase)
                     {
                        SetValue(port.Wirkenergie, add(snapshot.APenergyC, -snapshot.ANenergyC));
                        SetValue(port.WirkenergieBezug, snapshot.APenergyC);
                        SetValue(port.WirkenergieLieferung, snapshot.ANenergyC);
                     }

                     port.Current.Value = p1n23phase ? port.Current.Max : port.Current.Min;
                  }
                  catch (System.Exception e)
                  {
                     LogMfc.DebugExc("Error reading Phase C", e);
                     port.Current.Value = port.Current.Min;
                  }
                  break;
               case 4:
                  try
                  {
                     if (iLphase || iNphase || iTphase)
                     {
                        // Total current is the sum of the phase currents whose flag is set, e.g.
                        // only A and C valid with 3.0 and 2.5 gives 5.5; a NaN phase current is
                        // skipped by add.
                        var Current = 0.0;
 
                        if (iLphase)
                           Current = add(Current, snapshot.IrmsA);

                        if (iNphase)
                           Current = add(Current, snapshot.IrmsB);

                        if (iTphase)
                           Current = add(Current, snapshot.IrmsC);

                        SetValue(port.Strom, Current );
                     }

                     if (uLphase || uNphase || uTphase)
                     {
                        // Voltage comes from the snapshot's UavgNP field rather than a sum,
                        // written when any group has its u flag.
                        SetValue(port.Spannung, snapshot.UavgNP);
                     }

                     // Power totals need at least one i flag and one u flag, which may come from
                     // different groups.
                     if ( (iLphase | iNphase | iTphase) & (uLphase | uNphase | uTphase))
                     {
                        SetValue(port.Wirkleistung, snapshot.PmeanT);
                        SetValue(port.Blindleistung, snapshot.QmeanT);
                        SetValue(port.Scheinleistung, snapshot.SAmeanT);
                        SetValue(port.Leistungsfaktor, snapshot.PFmeanT);
                     }

                     if( p123phase | p1nphase | p1n23phase )
                     {
                        SetValue(port.Wirkenergie, add( snapshot.APenergyT, -snapshot.ANenergyT));
                        SetValue(port.WirkenergieBezug, snapshot.APenergyT );
                        SetValue(port.WirkenergieLieferung, snapshot.ANenergyT);
                     }

                     // Valid when the energy data of any group was valid.
                     port.Current.Value = (p123phase | p1nphase | p1n23phase) ? port.Current.Max : port.Current.Min;
                  }
                  catch (System.Exception e)
                  {
                     LogMfc.DebugExc("Error generating Phase T", e);
                     port.Current.Value = port.Current.Min;
                  }
                  break;
            }
         }
         catch (System.Exception e)
         {
            // An error outside the per-phase blocks, such as one from the exchange, is logged and
            // marks a non-null port invalid through Current.Min.
            LogMfc.DebugExc("Error reading snapshot", e);
            if (port != null)
               port.Current.Value = port.Current.Min;
         }
         finally
         {
            MonitorExt.Exit(lockObject);
         }
         return;
      }

      static void SetValue( PortConnector portConnector, double value)
      {
         // NaN means no value, so the connector keeps its previous value instead of being
         // overwritten.
         if( portConnector != null && !double.IsNaN( value ))
            portConnector.Value = value;
      }

      static double add(double basis, double value)
      {
         if (!double.IsNaN(value))
            return basis + value;

         return basis;
      }

      static unsafe void exchange( atm90e36Snapshot snapshot, string strMeldung )
      {
         // Logging overload of exchange: writes frequency, temperature, sample counter, elapsed
         // time and the decoded status together with the given message.
         LogMfc.Debug(string.Format("snapshot( Freq: {0}, Temp: {1}, Count: {2}, Millis: {3}, Counter: {4}, Status: {5} [{6}]", snapshot.Freq, snapshot.Temp, snapshot.SampleCounter, snapshot.TimeElapsed, (long)counter_ptr, Binary(snapshot.Status), strMeldung));
      }

      static string Binary(ulong value)
      {
         // A status with all nine group bits set prints as the AllData marker; otherwise only the
         // incomplete groups are listed.
         if (AllDataValides(value))
            return "+++++++++++++++ AllData ";

         var sb = new StringBuilder("[");

         if (!LineDataValides(value))
         {
            sb.Append("ALineData");

            // Because + binds tighter than &, this masks with 273 (1+16+256). Example: status 17
            // (bits 1 and 16) makes this group incomplete but non-zero, so only " Q" is appended,
            // and the whole result reads "[ALineData Q NNeutralData --- TTotalData ---".
            if ((value & 1 + 16 + 256) == 0)
               sb.Append(" ---");
            else
            {
               if ((value & 1) != 1)
                  sb.Append(" I");

               if ((value & 16) != 16)
                  sb.Append(" U");

               if ((value & 256) != 256)
                  sb.Append(" Q");
            }
         }

         if (!NeutralDataValides(value))
         {
            sb.Append(" NNeutralData");

            if ((value & 2 + 32 + 512) == 0)
               sb.Append(" ---");
            else
            {
               if ((value & 2) != 2)
                  sb.Append(" I");

               if ((value & 32) != 32)
                  sb.Append(" U");

               if ((value & 512) != 512)
                  sb.Append(" Q");
            }
         }

         if (!TotalDataValides(value))
         {
            sb.Append(" TTotalData");

            if ((value & 4 + 64 + 1024) == 0)
               sb.Append(" ---");
            else
            {
               if ((value & 4) != 4)
                  sb.Append(" I");

               if ((value & 64) != 64)
                  sb.Append(" U");

               if ((value & 1024) != 1024)
                  sb.Append(" Q");
            }
         }

         return sb.ToString();
      }

      private static bool AllDataValides(ulong status)
      {
         // Mask of the nine bits 1, 2, 4, 16, 32, 64, 256, 512 and 1024, i.e. 1911; all of them
         // must be set.
         return (status & (1 + 2 + 4 + 16 + 32 + 64 + 256 + 512 + 1024)) == (1 + 2 + 4 + 16 + 32 + 64 + 256 + 512 + 1024);
      }

      private static void GetLineDataValides(ulong status, out bool i, out bool u, out bool q)
      {
         // Bits 1, 16 and 256 form this group; the neutral and total groups shift each bit by one,
         // to 2/32/512 and 4/64/1024.
         i = (status & 1) == 1;
         u = (status & 16) == 16;
         q = (status & 256) == 256;
      }

      private static void GetNeutralDataValides(ulong status, out bool i, out bool u, out bool q)
      {
         i = (status & 2) == 2;
         u = (status & 32) == 32;
         q = (status & 512) == 512;
      }
      private static void GetTotalDataValides(ulong status, out bool i, out bool u, out bool q)
      {
         i = (status & 4) == 4;
         u = (status & 64) == 64;
         q = (status & 1024) == 1024;
      }

      private static bool NeutralDataValides(ulong status)
      {
         return (status & (2 + 32 + 512)) == (2 + 32 + 512);
      }

      static bool LineDataValides(ulong status)
      {
         return (status & (1 + 16 + 256)) == (1 + 16 + 256);
      }

      static bool TotalDataValides(ulong status)
      {
         return (status & (4 + 64 + 1024)) == (4 + 64 + 1024);
      }

      static unsafe void exchange()
      {
         // With 100 ns ticks, 3,333,333 ticks is about a third of a second. Adding it and then
         // subtracting the remainder gives the next multiple strictly after now, e.g. now
         // 10,000,000 gives 13,333,333 minus 1, i.e. 13,333,332.
         sampleTimeTicks = DateTime.UtcNow.Ticks + 3333333;
         sampleTimeTicks -= sampleTimeTicks % 3333333;
      }

      static double subtract(double value1, double value2)
      { 
         if (!double.IsNaN(value2))
            return value1 - value2;

         return value1;
      }

     static void SetCosValue(PortConnector portConnector, double value)
      {
         // Math.Cos treats the angle as radians; a NaN angle or a null connector leaves nothing
         // written.
         if( portConnector != null && !double.IsNaN( value))
            portConnector.Value = System.Math.Cos(value);
      }
   }
}
