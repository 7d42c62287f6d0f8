/*
 * Holds two small state objects: a status LED whose type is fixed at construction and whose on/off
 * state raises a Changed flag when the value actually flips, and a named lock record with trace
 * and blocking details.
 */
using System;

namespace Lorralor.Assemble.Model.Compatibility
{
    public class StatusLed
    {
        private LEDType _type;
        private Boolean _state;
        /// <summary>
        /// Only the State setter sets this, and nothing here clears it.
        /// </summary>
        public Boolean Changed = false;
        public StatusLed(LEDType type, Boolean initialState)
        {
            _type = type;
            // This goes through the setter, and _state starts false, so an initialState of true
            // already marks Changed while false leaves it unset.
            State = initialState;
        }

        public LEDType LedType
        {
            get { return _type; }
        }

        public bool State
        {
            get { return _state; }
            set { 
                if (_state != value) { _state = value; Changed = true; }
            }

        }
    }

    public class TraceLockObject
    {

        private string _name;

        private bool _StackTraceAtExit;
        private int _IsBlockingId;
        private string _BlockingDetails;

        public TraceLockObject(string name)
        {
            Name = name;
            // This starts as an empty string rather than null.
            BlockingDetails = String.Empty;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }


        public bool StackTraceAtExit
        {
            get { return _StackTraceAtExit; }
            set { _StackTraceAtExit = value; }
        }
        public int IsBlockingId
        {
            get { return _IsBlockingId; }
            set { _IsBlockingId = value; }
        }
        public string BlockingDetails
        {
            get { return _BlockingDetails; }
            set { _BlockingDetails = value; }
        }
    }

}
