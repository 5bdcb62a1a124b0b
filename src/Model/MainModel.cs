/*
 * Plain data classes with public fields and no logic. Several request shapes repeat corpId,
 * userId, requestTime and urn, and add the fields their operation needs. InputData flattens the
 * fields of every request kind into one object, along with bankId, apitype and UI values. Exchange
 * and response pair a payload with a hashValue string. The Params classes hold UI arguments,
 * several with defaults set by field initializers.
 */
namespace BankIntegrations.Model
{
    class MainModel
    {

    }

    class Exchange
    {
        public string jsonString;
        public string hashValue;
    }
    /// <summary>
    /// Registrationresponse below has exactly the same five fields.
    /// </summary>
    class Registration
    {
        public string corpId;
        public string userId;
        public string requestTime;
        public string urn;
        public string aliasId;
    }


    class Registrationresponse
    {
        public string corpId;
        public string userId;
        public string requestTime;
        public string urn;
        public string aliasId;
    }

    class DeRegistration
    {
        public string corpId;
        public string userId;
        public string requestTime;
        public string urn;
    }

    /// <summary>
    /// Counts and amounts are strings, for example noOfTrans "2", and nothing here checks that they
    /// are numeric.
    /// </summary>
    class GenOTP
    {
        public string corpId;
        public string userId;
        public string requestTime;
        public string urn;
        public string uniqueId;
        public string noOfTrans;
        public string totalTransAmount;
        public string bulkId;
        public string resendOTP;
    }

    class Transaction
    {
        public string corpId;
        public string userId;
        public string requestTime;
        public string urn;
        public string debitAcc;
        public string creditAcc;
        public string ifsc;
        public string amount;
        public string currency;
        public string txntype;
        public string payeeName;
        public string uniqueId;
        public string bulkId;
        public string remarks;
        public string customerInduced;
        /// <summary>
        /// otp is the only field in Transaction with an initializer, so it starts as "" instead of
        /// null.
        /// </summary>
        public string otp = "";
    }

    public class TransactionStatus
    {
        public string corpId;
        public string userId;
        public string requestTime;
        public string urn;
        public string uniqueId;
    }
    public class BalanceInquiry
    {
        public string corpId;
        public string userId;
        public string requestTime;
        public string urn;
        public string accountNo;
    }

    public class BankStatement
    {
        public string corpId;
        public string userId;
        public string requestTime;
        public string urn;
        public string accountNo;
        public string fromDate;
        public string toDate;
    }
    /// <summary>
    /// Mixes string statement fields with numeric ids; bankId is a short here but an int in
    /// InputData and the Params classes.
    /// </summary>
    public class StmtRecords
    {
        public string valueDate;
        public string amount;
        public string chequeNo;
        public string txnDate;
        public string remarks;
        public string transactionId;
        public string type;
        public string balance;
        public int bankLedgerCode;
        public int empId;
        public short bankId;
    }

    /// <summary>
    /// success is a string, not a bool; Errorhandler.ErrorJson fills it with "failure" by default.
    /// </summary>
    public class Outputstatus
    {
        public string code;
        public string message;
        public string success;
    }

    /// <summary>
    /// The jsonString field is typed Registration, not the jsonString class declared below.
    /// </summary>
    class response
    {
        public Registration jsonString;
        public string hashValue;
    }
    /// <summary>
    /// Combines the shared identity fields with an Outputstatus result.
    /// </summary>
    class jsonString
    {
        public string corpId;
        public string userId;
        public string requestTime;
        public string urn;
        public Outputstatus status;
    }

    public class InputData
    {
        public string BaseProduct;
        public int bankId;
        public int apitype;
        public string corpId;
        public string userId;
        public string requestTime;
        public string urn;
        public string aliasId;
        public string uniqueId;
        public string noOfTrans;
        public string totalTransAmount;
        public string bulkId;
        public string accountNo;
        public string fromDate;
        public string toDate;
        public string debitAcc;
        public string creditAcc;
        public string ifsc;
        public string amount;
        public string currency;
        public string txntype;
        public string payeeName;
        public string remarks;
        public string otp;
        public string customerInduced;
        public int bankLedgercode;
        public int empId;
        public string resendOTP;
        public string passcode;
        public string OTPDesc;
        public bool isdelete;
        public string lbldesc;
        public int regState;
        public string dbVersion;
        public string tracDBname;
    }

    /// <summary>
    /// Not used by Errorhandler.ErrorJson, which despite the same name returns an Outputstatus.
    /// </summary>
    class ErrorJson
    {
        public string code;
        public string status;
        public string message;
    }


    public class MessageBoxParams
    {
        public string Header;
        public string Content;
        public int imageType;
        public string videoLink;
    }

    /// <summary>
    /// Defaults: bankId 1, strings "", and bankledgername and privileges "0" as text.
    /// </summary>
    public class RegistrationParams
    {
        public int bankId = 1;
        public string corpId = "";
        public string userId = "";
        public string aliasId = "";
        public string empName = "";
        public string accountno = "";
        public string IFSC = "";
        public string bankledgername = "0";
        public string privileges = "0";
        public string baseProduct = "";
    }

    public class RegDashbrdParams
    {
        public int bankId = 1;
        public string baseProduct = "";
    }

    /// <summary>
    /// No initializers, so the ints start at 0 and baseProduct at null.
    /// </summary>
    public class BankStmtParams
    {
        public int bankId;
        public int empId;
        public string baseProduct;
        public int bankLedgercode;
    }
}
