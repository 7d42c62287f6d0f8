/// <summary>
/// Contracts only: a provider returns a state source with a flag, a value and a reset, and
/// IRunnable is unrelated to both.
/// </summary>
internal interface IStateProvider {
    IStateSource GetState();
}
internal interface IStateSource {
    bool IsActive();
    object GetValue();
    void Reset();
}
internal interface IRunnable {
    void Run();
}
