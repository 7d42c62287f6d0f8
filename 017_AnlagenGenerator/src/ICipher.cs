/// <summary>
/// Block cipher contract: block sizes, and processing one block into an output buffer.
/// </summary>
internal interface ICipher
{
    int InputBlockSize();

    int OutputBlockSize();

    int ProcessBlock(byte[] input, int inputOffset, int length, byte[] output, int outputOffset);
}
