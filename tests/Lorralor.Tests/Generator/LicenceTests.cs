using Lorralor.Assemble.Licensing.AnlagenGenerator;
using Xunit;

namespace Lorralor.Tests.Generator
{
    public class LicenceTests
    {
        [Fact]
        public void LicenceStaysLockedAfterKeyEntry()
        {
            Lorralor.Core.Logging.Log.Initialize("Generator");
            Validator validator = Validator.GetInstance();
            Assert.Same(validator, Validator.GetInstance());
            Assert.False(validator.SharedLicense.IsUnlocked);

            validator.EnterNewKey();

            Assert.False(validator.SharedLicense.IsUnlocked);
            Assert.Null(validator.SharedLicense.SerialNumber);
        }
    }
}
