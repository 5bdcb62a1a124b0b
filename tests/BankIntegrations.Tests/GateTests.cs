/*
 * Checks that PerformTransaction's checks stop a request before the bank is called: when the
 * employee's licence is gone, and when the database version differs from the one Input sends.
 */
using BankIntegrations.Model;
using Xunit;

namespace BankIntegrations.Tests
{
    public class GateTests : BankTest
    {
        [Fact]
        public void UserWhoseEmployeeLostTheLicenceIsDeregisteredAndRefused()
        {
            Licensed();
            RegisterAtBank();
            // The licence is removed only after registering, so the licence check is the only
            // thing that fails.
            Sql("delete from med_addon_lic_user_dtl");

            Outputstatus status = new BankIntegrationsClass().PerformTransaction(Input(APITypes.APIBalanceStatus));

            Assert.Equal("400", status.code);
            Assert.Contains("is either deregistered", status.message);
            // The refusal also sets the stored state to 0.
            Assert.Equal("0", Value("select registration_state from accconbankuserdtl"));
            Assert.Equal(0, BankCalls("BalanceCheckAPI"));
        }

        [Fact]
        public void OtherDatabaseVersionCallsNoBank()
        {
            Licensed();
            InputData input = Input(APITypes.APIRegistrationStatus);
            // Differs from the 62.2 that Input sets.
            input.dbVersion = "62.1";

            new BankIntegrationsClass().PerformTransaction(input);

            Assert.Equal("0", Value("select count(0) from tracdlllog"));
        }
    }
}
