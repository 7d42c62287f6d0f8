using System;
using System.IO;
using Lorralor.Assemble.Model.Compatibility;
using Xunit;

namespace Lorralor.Tests.Simulator
{
    public class LicenceTests
    {
        /// <summary>
        /// The start-up writes FingerPrint.Value() to the file cid and asks LicenseKey.IsValid(); a key the
        /// designer stores that is not signed for this machine leaves the runtime not activated.
        /// </summary>
        [Fact]
        public void FingerPrintIsReadAndAStoredKeyThatIsNotSignedIsRefused()
        {
            Assert.Matches("^[0-9A-Fa-f]{32}$", FingerPrint.Value());

            var key = new byte[128];
            new Random().NextBytes(key);
            LicenseKey.SaveNewKey(key);
            try
            {
                Assert.False(LicenseKey.IsValid());
            }
            finally
            {
                File.Delete("LicenseKey");
            }
        }
    }
}
