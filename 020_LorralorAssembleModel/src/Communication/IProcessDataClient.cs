/*
 * Contract for a process-data client: Start and Stop run it, ProcessType handles a typed message
 * with data and remote address, and ResponseOk or ResponseFailed report outcomes.
 */
namespace Lorralor.Assemble.Model.Communication;

public interface IProcessDataClient
{
    MessageType ResponseType { get; }

    byte[] ResponseValue { get; }

    uint UseVersion { get; }

    bool IsAvailable(MessageType type);

    bool IsRunning { get; }

    bool Aborted { get; set; }

    void ProcessType(MessageType type, byte[] data, string remoteAddress);

    void ResponseFailed();

    void ResponseOk();

    void Start();

    void Start(object parameter);

    void Stop();

    bool Trace { get; set; }
}
