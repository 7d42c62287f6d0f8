/// <summary>
/// Something that runs its work through one parameterless Execute call.
/// </summary>
internal interface IExecutable
{
    void Execute();
}
