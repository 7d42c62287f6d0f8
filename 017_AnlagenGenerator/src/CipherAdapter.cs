/*
 * Wraps a CipherEngine behind ICipher. The constructor initialises the engine for one direction
 * with a key and caches its input and output block sizes. ProcessBlock runs each call as read,
 * transform and write on that engine.
 */
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Permissions;

internal sealed class CipherAdapter : ICipher
{
    private CipherEngine engine;

    private readonly int inputBlockSize;

    private readonly int outputBlockSize;

    public CipherAdapter(bool forEncryption, CipherKey key)
    {
        this.engine = new CipherEngine();
        this.engine.Init(forEncryption, key);
        this.inputBlockSize = this.engine.GetInputBlockSize();
        this.outputBlockSize = this.engine.GetOutputBlockSize();
    }

    [System.Runtime.CompilerServices.SpecialName]
    public int InputBlockSize()
    {
        return this.inputBlockSize;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public int OutputBlockSize()
    {
        return this.outputBlockSize;
    }

    public int ProcessBlock(byte[] input, int inputOffset, int length, byte[] output, int outputOffset)
    {
        CipherBlock block = this.engine.ReadBlock(input, inputOffset, length);
        CipherBlock result = this.engine.Transform(block);
        // WriteBlock's result is passed back unchanged as ProcessBlock's return value.
        return this.engine.WriteBlock(result, output, outputOffset);
    }

}
