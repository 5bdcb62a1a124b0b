using System;
using BankIntegrations.Model;
using bankintegrations;
using Xunit;

namespace BankIntegrations.Tests
{
    public class PaymentTests : BankTest
    {
        /// <summary>
        /// Runs after the base constructor has built the database and started the bank.
        /// </summary>
        public PaymentTests()
        {
            Licensed();
            RegisterAtBank();
        }

        private static void Voucher(int voucherno, string amount, string uniqueId, string state = null)
        {
            // A null state marks the voucher as pending, so it is picked up for payment. All
            // vouchers go from ledger 100 to ACC2.
            Sql("insert into accvoucherbeneficiarydtl (voucherno, bankledgercode, creditacc, ifsc, amount, txntype, payeename, remarks, uniqueid, bulkid, trans_state) values ("
                + voucherno + ", 100, 'ACC2', 'BANK0000002', " + amount + ", 'IMPS', 'Payee', 'rent', '" + uniqueId + "', 'B1', " + (state == null ? "null" : "'" + state + "'") + ")");
        }

        private string InitiateOtp()
        {
            InputData otp = Input(APITypes.APIOtpGeneration);
            otp.bulkId = "B1";
            otp.noOfTrans = "2";
            otp.totalTransAmount = "350";
            new BankIntegrationsClass().PerformTransaction(otp);
            return Bank.Otp("CORP", "USER", "B1");
        }

        [Fact]
        public void OtpThenThePendingVouchersArePaid()
        {
            Voucher(1, "100", "U1");
            Voucher(2, "250", "U2");

            string otp = InitiateOtp();
            Assert.NotNull(otp);
            // The OTPINIT sequence row counts one initiation.
            Assert.Equal("1", Value("select msqm_tran_slno from med_seq_mast where msqm_tran_type = 'OTPINIT'"));

            BankIntegrationsClass.ProcessBankStatus(new InputData { otp = otp, apitype = 5 }, new BankStmtParams());

            // 10000 minus 100 and 250 gives 9650.
            Assert.Equal(9650m, Bank.Balance("ACC1"));
            Assert.Equal("2", Value("select count(0) from accvoucherbeneficiarydtl where trans_state = 'SUCCESS' and utrno <> ''"));
        }

        [Fact]
        public void WrongOtpFailsTheBulkAndSecondOtpWhileHeldReachesNoBank()
        {
            Voucher(1, "100", "U1");
            Voucher(2, "250", "U2");
            string otp = InitiateOtp();

            // Sends an OTP that is sure to differ from the real one: if the real one is 123456 it
            // sends 654321.
            BankIntegrationsClass.ProcessBankStatus(new InputData { otp = otp == "123456" ? "654321" : "123456", apitype = 5 }, new BankStmtParams());
            Assert.Equal("2", Value("select count(0) from accvoucherbeneficiarydtl where trans_state = 'FAILURE'"));
            // A failed OTP debits nothing.
            Assert.Equal(10000m, Bank.Balance("ACC1"));

            InitiateOtp();
            // Only the first initiation is logged, so the second request never reached the bank.
            Assert.Equal(1, BankCalls("OTPGenerationAPI"));
        }

        [Fact]
        public void TransactionInitiationDebitsTheAccount()
        {
            InputData pay = Input(APITypes.APITransactionInitiation);
            pay.bulkId = "B1";
            // Initiating the OTP alone debits nothing, so only this payment moves the balance:
            // 10000 − 1200.50 = 8799.50.
            pay.otp = InitiateOtp();
            pay.customerInduced = "Y";
            pay.debitAcc = "ACC1";
            pay.creditAcc = "ACC9";
            pay.amount = "1200.50";
            pay.uniqueId = "U9";

            Assert.Equal("200", new BankIntegrationsClass().PerformTransaction(pay).code);
            Assert.Equal(8799.50m, Bank.Balance("ACC1"));
        }

        [Fact]
        public void TransactionStatusEndsAPendingVoucherWithTheUtr()
        {
            Voucher(1, "100", "U1");
            BankIntegrationsClass.ProcessBankStatus(new InputData { otp = InitiateOtp(), apitype = 5 }, new BankStmtParams());
            // Puts the paid voucher back to pending with no UTR, so the status call must fill both
            // in from the bank.
            Sql("update accvoucherbeneficiarydtl set trans_state = 'PENDING', utrno = null");

            Assert.Equal("200", new BankIntegrationsClass().PerformTransaction(Input(APITypes.APITransactionStatus)).code);

            Assert.Equal("SUCCESS", Value("select trans_state from accvoucherbeneficiarydtl"));
            Assert.Matches("^[0-9]{12}$", Value("select utrno from accvoucherbeneficiarydtl"));
        }

        [Fact]
        public void BalanceIsReadFromTheBank()
        {
            InputData balance = Input(APITypes.APIBalanceStatus);
            balance.accountNo = "ACC2";

            Assert.Equal("200", new BankIntegrationsClass().PerformTransaction(balance).code);
            Assert.Equal("INR500.00", new Services().ProcessBalance());
        }

        [Fact]
        public void StatementDayIsStoredOnceWithItsUniqueIdAndUtr()
        {
            Voucher(1, "100", "U1");
            BankIntegrationsClass.ProcessBankStatus(new InputData { otp = InitiateOtp(), apitype = 5 }, new BankStmtParams());
            string utr = Value("select utrno from accvoucherbeneficiarydtl");
            var stmt = new BankStmtParams { bankId = 1, empId = 5, baseProduct = "RPOS7", bankLedgercode = 100 };
            InputData day = Input(APITypes.APIBankStatement);
            day.accountNo = "ACC1";
            // Same-day statement, in the dd-MM-yyyy form the request uses.
            day.fromDate = day.toDate = DateTime.Today.ToString("dd-MM-yyyy");

            Assert.Equal("200", BankIntegrationsClass.ProcessBankStatus(day, stmt).code);
            // Asking for the same day again must not add a duplicate row; the count stays 1.
            BankIntegrationsClass.ProcessBankStatus(day, stmt);
            Assert.Equal("1", Value("select count(0) from accconbankestmt where uniqueid = 'U1' and utrno = '" + utr + "' and crdr = 'DR' and amount = 100"));
            Assert.Equal("1", Value("select count(0) from accconbankestmt"));

            // Yesterday has no statement, and the reply says so.
            day.fromDate = day.toDate = DateTime.Today.AddDays(-1).ToString("dd-MM-yyyy");
            Assert.Contains("not exist for the account", BankIntegrationsClass.ProcessBankStatus(day, stmt).message);
        }
    }
}
