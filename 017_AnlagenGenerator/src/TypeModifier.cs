/// <summary>
/// One type wrapper: kind 0 is an array with its rank, 1 is by-ref, 2 is a pointer.
/// </summary>
internal struct TypeModifier
{
    public int kind;

    public int rank;
}
