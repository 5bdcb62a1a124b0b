using System.IO;
using BankIntegrations.Model;
using bankintegrations;
using Xunit;

namespace BankIntegrations.Tests
{
    public class RegistrationTests : BankTest
    {
        [Fact]
        public void RegistersWithTheBankOnceThen409()
        {
            // State 1 lets the first registration go through; the bank then answers 409 to the
            // second.
            Licensed(registrationState: 1);

            Assert.Equal("200", RegisterAtBank().code);
            Assert.Equal("409", RegisterAtBank().code);
        }

        [Fact]
        public void StatusAnswers200ForRegisteredAndRefreshMarksEachRow()
        {
            Licensed(registrationState: 1);
            // A second user that the bank never registered; the refresh sets it to 0 while USER
            // becomes 2.
            Sql("insert into accconbankuserdtl values (1, 'CORP', 'OTHER', 'ALIAS2', 'GC1OTHER', 5, 1, 3)");
            RegisterAtBank();

            Assert.Equal("200", new BankIntegrationsClass().PerformTransaction(Input(APITypes.APIRegistrationStatus)).code);
            Services.UpdateRegistrationStatus("RPOS7");

            Assert.Equal("2", Value("select registration_state from accconbankuserdtl where userid = 'USER'"));
            Assert.Equal("0", Value("select registration_state from accconbankuserdtl where userid = 'OTHER'"));
        }

        [Fact]
        public void DeregistrationEndsItAtTheBankAndInTheRowOrAnswersTheRefusal()
        {
            Licensed();

            // The row says 2 but the bank does not know the user, so the bank refuses with 400 and
            // the row stays 2.
            Assert.Equal("400", new BankIntegrationsClass().PerformTransaction(Input(APITypes.APIDeRegistration)).code);
            Assert.Equal("2", Value("select registration_state from accconbankuserdtl"));

            RegisterAtBank();
            Assert.Equal("200", new BankIntegrationsClass().PerformTransaction(Input(APITypes.APIDeRegistration)).code);

            // Once deregistered, the bank answers 401 to a status query and the row is back at 0.
            Assert.Equal("401", Services.APICall(Input(APITypes.APIRegistrationStatus)).code);
            Assert.Equal("0", Value("select registration_state from accconbankuserdtl"));
        }

        [Fact]
        public void DeleteRemovesOnlyAUserThatTheBankDoesNotKnow()
        {
            Licensed(registrationState: 0);
            InputData delete = Input(APITypes.APIDeRegistration);
            delete.isdelete = true;
            RegisterAtBank();

            // The bank still knows the user, so the delete keeps the row.
            BankIntegrationsClass.ProcessBankStatus(delete, new BankStmtParams());
            Assert.Equal("1", Value("select count(0) from accconbankuserdtl"));

            // Deregisters at the bank directly, so the next delete removes the user, its ledger
            // mapping and its beneficiary rows.
            Services.APICall(Input(APITypes.APIDeRegistration));
            delete.apitype = APITypes.APIDeRegistration;
            BankIntegrationsClass.ProcessBankStatus(delete, new BankStmtParams());
            Assert.Equal("0", Value("select count(0) from accconbankuserdtl"));
            Assert.Equal("0", Value("select count(0) from accconbankledgermapping"));
            Assert.Equal("0", Value("select count(0) from accledger_beneficiary"));
        }

        [Fact]
        public void BankDownTimesOutIntoTheLogAndNoAlertAccountCallsNoBank()
        {
            Licensed();
            // With the bank stopped, registration times out with 504, and the timeout is also
            // written to the trac log.
            Bank.Stop();

            Outputstatus down = RegisterAtBank();
            Assert.Equal("504", down.code);
            Assert.StartsWith("Time Out has occurred", down.message);
            Assert.Contains("Time Out has occurred", File.ReadAllText(BankIntegrationsClass.con.getTracLogPath()));

            // Without the alert account config, registration is refused before any request is
            // sent; the single logged RegistrationAPI call is the earlier timed-out one.
            Sql("delete from addon_saas_config");
            Assert.Contains("Alert Account Creation is not completed properly", RegisterAtBank().message);
            Assert.Equal(1, BankCalls("RegistrationAPI"));
        }

        [Fact]
        public void MapLicenseHandsTheShopsLicenceToTheAddonTool()
        {
            Licensed();

            BankIntegrationsClass.sm.CallAddonLicenseForUserMapping(1);

            string request = File.ReadAllText(BankIntegrationsClass.con.getTracLogPath());
            // The shop's RAD-0001 goes out without its hyphen, and 732 is the licensed product.
            Assert.Contains("\"orderno\": \"RAD0001\"", request);
            Assert.Contains("\"addonskucode\": \"732\"", request);
        }
    }
}
