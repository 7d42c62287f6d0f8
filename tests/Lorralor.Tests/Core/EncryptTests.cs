using Lorralor.Core.Encryption;
using Xunit;

namespace Lorralor.Tests.Core
{
    public class EncryptTests
    {
        [Fact]
        public void TripleDesRoundTripReturnsTheText()
        {
            string encrypted = Encrypt.EncryptTripleDes("Kennwort: Grüße 42");

            Assert.NotEqual("Kennwort: Grüße 42", encrypted);
            Assert.Equal("Kennwort: Grüße 42", Encrypt.DecryptTripleDes(encrypted));
        }
    }
}
