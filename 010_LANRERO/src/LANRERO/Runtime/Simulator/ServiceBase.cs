/*
 * Provides a minimal service base: public Start and Stop forward directly to the abstract OnStart
 * and OnStop, and Dispose does nothing unless overridden.
 */
namespace LANRERO.Runtime.Simulator
{
    public abstract class ServiceBase
    {
        protected string ServiceName;

        protected ServiceBase()
        {
        }

        protected abstract void OnStart(string[] args);

        protected abstract void OnStop();

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Start(string[] args)
        {
            this.OnStart(args);
        }

        public void Stop()
        {
            this.OnStop();
        }
    }
}
