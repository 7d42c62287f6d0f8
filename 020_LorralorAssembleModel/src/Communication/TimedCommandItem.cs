using System;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication
{
   /// <summary>
   /// One scheduled command. Times are DateTime ticks of 100 ns, so 1 ms is 10000 ticks.
   /// </summary>
   public class TimedCommandItem
   {
      //================================================================================================================
      /// <summary>
      /// Watchdog - Task start time in "ticks" for checking in-work status
      /// </summary>
      long startTicks = 0L;
      //----------------------------------------------------------------------------------------------------------------
      public long StartTicks { get { return startTicks; } }
      //================================================================================================================
      /// <summary>
      /// Schedule TEST delay relative to NOW in "ticks"
      /// </summary>
      long delayTicks = 0L;
      //----------------------------------------------------------------------------------------------------------------
      public long DelayTicks { get { return delayTicks; } }
      //================================================================================================================
      /// <summary>
      /// Schedule TEST delay relative to NOW in milliseconds
      /// </summary>
      long delayMS = 0L;
      //----------------------------------------------------------------------------------------------------------------
      public long DelayMS { get { return delayMS; } set { delayMS = value; delayTicks = delayMS * 10000L; } }
      //================================================================================================================
      /// <summary>
      /// Schedule TEST repeat after delay elapsed (time in milliseconds)
      /// </summary>
      public int RepeatMS;
      //================================================================================================================
      /// <summary>
      /// When resetting task, task will receive the object
      /// </summary>
      public object Argument;
      //================================================================================================================
      /// <summary>
      /// Delegate executing command with one parameter
      /// </summary>
      public DelegateTimedCommand Command;
      //================================================================================================================
      /// <summary>
      /// Watchdog - true when in the queue held
      /// </summary>
      public bool InQueue;
      //================================================================================================================
      public bool Trace;
      //================================================================================================================
      /// <summary>
      /// Item constructor
      /// </summary>
      /// <param name="iDelayMS"></param>
      /// <param name="command"></param>
      /// <param name="argument"></param>
      public TimedCommandItem(long iDelayMS, DelegateTimedCommand command, object argument)
         : this(iDelayMS, -1, command, argument)
      {
      }
      /// <summary>
      /// Used only by ToString.
      /// </summary>
      public String Name = string.Empty;
 
      //================================================================================================================
      /// <summary>
      /// Item constructor
      /// </summary>
      /// <param name="iDelayMS"></param>
      /// <param name="iRepeatMS"></param>
      /// <param name="command"></param>
      /// <param name="argument"></param>
      public TimedCommandItem(long iDelayMS, int iRepeatMS, DelegateTimedCommand command, object argument)
      {
         this.delayMS = iDelayMS;
         // Example: 1500 ms gives 15,000,000 ticks, so StartTicks is now plus 1.5 s.
         this.delayTicks = this.delayMS * 10000L;
         this.startTicks = DateTime.Now.Ticks + this.delayTicks;
         // The overloads without a repeat pass -1.
         this.RepeatMS = iRepeatMS;
         this.Argument = argument;
         this.Command = command;
      }
      //================================================================================================================
      /// <summary>
      /// Item constructor
      /// </summary>
      /// <param name="dStart">timed start</param>
      /// <param name="command"></param>
      /// <param name="argument"></param>
      public TimedCommandItem(DateTime dStart, DelegateTimedCommand command, object argument)
         : this(dStart, -1, command, argument)
      {
      }
      //================================================================================================================
      /// <summary>
      /// Item constructor
      /// </summary>
      /// <param name="dStart">timed start</param>
      /// <param name="iRepeatMS"></param>
      /// <param name="command"></param>
      /// <param name="argument"></param>
      private TimedCommandItem(DateTime dStart, int iRepeatMS, DelegateTimedCommand command, object argument)
      {
         // dStart.Ticks is used as is, whatever its Kind. It is compared with local DateTime.Now.
         this.startTicks = dStart.Ticks;
         // A start time in the past gives a negative delay.
         this.delayTicks = dStart.Ticks - DateTime.Now.Ticks;
         // Integer division truncates toward zero. Example: 15,009,999 ticks gives 1500 ms.
         this.delayMS = this.delayTicks / 10000L;
         this.RepeatMS = iRepeatMS;
         this.Argument = argument;
         this.Command = command;
      }
      //================================================================================================================
      /// <summary>
      /// Watchdog - TimedCommandQueue locking object, true while executing command
      /// </summary>
      bool isExecuting = false;
      /// <summary>
      /// Set and cleared by the queue, not by this class.
      /// </summary>
      public bool IsExecuting { get { return isExecuting; } set { isExecuting = value; } }
      //----------------------------------------------------------------------------------------------------------------
      public override string ToString()
      {
         return this.Name + " : " + ConvertExt.Ticks2String(StartTicks);
      }
      //================================================================================================================
      public void SetStartTicksIntern(long ticks)
      {
         // Changes only the start time. DelayTicks and DelayMS keep their old values.
         this.startTicks = ticks;
      }
      //================================================================================================================
   }
}
