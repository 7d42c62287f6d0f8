/*
 * Defines what every DALI link must provide: connect, disconnect, an open check, and per-line read
 * and write of a DaliCommand. Subclasses share the stored communication interface and one lock
 * object that guards each exchange.
 */
namespace Lorralor.Assemble.Model.Communication.Dali
{
    public abstract class ConnectDaliBase
    {
        protected Interfaces.CommunicationInterface _comInterface;
        protected Compatibility.TraceLockObject _lockObject = new Compatibility.TraceLockObject( "Mutex Dali");
        public abstract void Connect();
        public abstract void Disconnect();
        public abstract bool IsOpen();
        public abstract Common.DoubleN Read( byte daliLine, DaliCommand command, bool trace );
        public abstract bool Write( byte daliLine, DaliCommand command, bool trace );
        public ConnectDaliBase( Interfaces.CommunicationInterface ci )
        {
            _comInterface = ci;
        }
    }
}
