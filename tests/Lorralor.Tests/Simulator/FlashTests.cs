using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Torvonix;
using Xunit;

namespace Lorralor.Tests.Simulator
{
    [Collection("Simulator flash")]
    public class FlashTests
    {
        public FlashTests()
        {
            Setup.InitializeFlash();
        }

        /// <summary>
        /// A schema received from the designer is saved to the flash (with its backup) and read back at start.
        /// </summary>
        [Fact]
        public void SavedSchemaIsReadBackFromTheFlash()
        {
            byte[] schema = Setup.DesignerSchema();
            Assert.True(ModulIO.SaveSchema(schema).CanContinue);

            byte[] read = new byte[0];
            long saveTime = 0;
            bool isBuggy;
            ResultInfo result = ModulIO.LoadSchema(ref read, ref saveTime, out isBuggy);
            Assert.True(result.CanContinue);
            Assert.False(isBuggy);
            Assert.Equal(schema, read);
        }
    }
}
