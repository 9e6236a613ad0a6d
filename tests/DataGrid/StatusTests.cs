/*
 * Checks that ThrowException returns on OK and otherwise throws with the given code, that
 * DMEmptyStringInput is 22, and that a message-only exception carries Failed.
 */
using Autodesk.ProcessPower.PnPDataManager;
using Xunit;

namespace Tests.DataGrid
{
    public class StatusTests
    {
        [Fact]
        public void ThrowExceptionPassesOkAndThrowsOtherCodes()
        {
            PnPDMException.ThrowException(PnPDMStatus.OK);
            PnPDMException ex = Assert.Throws<PnPDMException>(() => PnPDMException.ThrowException(PnPDMStatus.DMModeNotExisted));
            Assert.Equal(PnPDMStatus.DMModeNotExisted, ex.ErrorCode);
            Assert.Equal(22, (int)PnPDMStatus.DMEmptyStringInput);
            Assert.Equal(PnPDMStatus.Failed, new PnPDMException("bad").ErrorCode);
        }
    }
}
