/*
 * Sends requests to a bank's API and keeps local database tables in step with the replies. APICall
 * is the central path. It looks up the function name and URL for a bank and API type in
 * accconbanktechdetails, builds a request object with GenerateInputdata, and hashes its JSON with
 * the passcode, URN and request time. It then logs the body to TracDLLLog, posts it with Post, and
 * maps the reply's code, message and success into an Outputstatus. The transaction, registration
 * and statement routines call APICall (or ProcessBankStatus) and write states back into account
 * tables. ProcessBalance, UpdateTransactionStatus(InputData) and ProcessBankData read the newest
 * logged reply rather than a returned value, so the matching call and its log update must run
 * first.
 */
using BankIntegrations;
using BankIntegrations.Model;
using BankIntegrations.Utils;
using ConnectedBankingDataLayer;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Principal;
using System.Linq;
using System.Windows.Input;

namespace bankintegrations
{
    public class Services
    {
        /// <summary>
        /// The trailing Z is a literal, so the text is right only because the value is converted to
        /// UTC first. The same string goes into both the payload and the hash.
        /// </summary>
        public const String UTCDateformat = "yyyy-MM-ddTHH:mm:ssZ";
        /// <summary>
        /// Needs Id.bankId and Id.apitype set; the other fields needed depend on the API type.
        /// Exceptions do not reach the caller: any failure is logged and returned as an
        /// Outputstatus with code "400" and status "failure".
        /// </summary>
        public static Outputstatus APICall(InputData Id)
        {
            string postdata = "";
            string url;
            long funcLogid;
            Services sv = new Services();
            Exchange ExchangeInput = new Exchange();
            Outputstatus outputstatus = new Outputstatus();
            Errorhandler errorhandler = new Errorhandler();
            try
            {
                // The numeric API type, as text, is the property key. For example, type 5 reads
                // the value stored under property "5" for this bank, and that value is the
                // function name. The name is logged and later matched by prefix in the log queries
                // below.
                string functionname = sv.GetFunctionname(Id.bankId, Id.apitype);
                // Set once and reused, so the payload and the hash carry the identical timestamp.
                Id.requestTime = DateTime.Now.ToUniversalTime().ToString(UTCDateformat);
                // Checked before any URL lookup, logging or network traffic, so a missing config
                // row stops the call early.
                if (!(sv.CheckAlertAccntCreatedStatus()))
                { throw new ArgumentException("Error: Alert Account Creation is not completed properly.Check Webreporter running status and Sync Again."); }
                // The function name is itself a property key whose value is the endpoint URL.
                // GetPropertyValue gives "" if the lookup fails.
                url = sv.GetPropertyValue(Id.bankId, functionname);
                WebRequest.Create(url);
                // The passcode from the "base" database is never sent inside the payload. It only
                // enters the hash below, and Post sends it again as a header.
                Id.passcode= BankIntegrationsClass.sm.fetchData("select top 1 addon_passcode from addon_saas_config  where addon_prod_code=732", "base");
                // GenerateInputdata returns either a request object or an ErrorJson.
                // Round-tripping it through JSON lets one dynamic check look for a code property.
                dynamic jsonInput = sv.GenerateInputdata(Id);
                dynamic jsonres = JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(jsonInput));
                // A non-null code marks the ErrorJson returned for an unknown API type or a
                // failure while building the request.
                if (jsonres.code != null)
                {
                    throw new ArgumentException("Input data not set properly.Error: " + jsonres.message);
                }
                ExchangeInput.jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(jsonInput);
                // The hash input is the payload JSON followed directly by the passcode, then "_",
                // the URN, "_" and the request time. With payload J, passcode P, URN U and time T,
                // SHA-256 runs over "JP_U_T". Any change to order or separators changes the hash.
                ExchangeInput.hashValue = HashUtil.ComputeSha256Hash(ExchangeInput.jsonString + Id.passcode + "_" + Id.urn + "_" + Id.requestTime);
                // The body is the Exchange object, so the payload travels as a JSON string nested
                // inside the outer JSON, next to its hash.
                postdata = Newtonsoft.Json.JsonConvert.SerializeObject(ExchangeInput);
                // The request is logged before posting, so it is recorded even if the post fails.
                // The returned id is used to attach the response to the same row.
                funcLogid = InsertTRACDlllog(functionname, DateTime.Now, postdata);
                // Post returns either the parsed reply or an ErrorJson. Serializing it again
                // yields one JSON text for both logging and parsing.
                string responsedata = Newtonsoft.Json.JsonConvert.SerializeObject( Services.Post(url, postdata, "application/json", "POST"));
                dynamic jsonresp = JObject.Parse(responsedata);
                // A top-level code means the reply is already a flat status, such as an ErrorJson
                // from Post. Otherwise the reply is an envelope: jsonString holds inner JSON whose
                // status object carries code, message and success. The two parses unwrap
                // {"jsonString":"{\"status\":{\"code\":\"200\",...}}"} down to that status object.
                if (jsonresp.code == null)
                {
                    jsonresp = JObject.Parse(jsonresp.jsonString.ToString());
                    jsonresp = JObject.Parse(jsonresp.status.ToString());
                }
                // The raw, still-wrapped response text is logged. The routines that read the log
                // unwrap it again themselves.
                UpdTracDlllog(funcLogid, DateTime.Now, responsedata);
                // If the unwrapped status still has no code, the reply is treated as malformed and
                // ends in the 400 path.
                if (jsonresp.code != null)
                {
                    outputstatus.code = Convert.ToString(jsonresp.code);
                    outputstatus.message = Convert.ToString(jsonresp.message);
                    outputstatus.success = Convert.ToString(jsonresp.success);
                }
                else
                {
                    throw new ArgumentException("Error: Output data is not proper ");
                }
                return (outputstatus);
            }
            catch (Exception ex)
            {
                errorhandler.WriteErrordata(ex.Message, "APICall", "400", "");
                return (errorhandler.ErrorJson(ex.Message, "400", "failure"));
            }
        }
        /// <summary>
        /// Copies from InputData only the fields each API type needs into its request DTO. Every
        /// DTO carries corpId, userId, requestTime and urn. Errors come back as an ErrorJson value
        /// instead of being thrown, which APICall detects by its code property.
        /// </summary>
        private object GenerateInputdata(InputData Id)
        {
            ErrorJson errorout = new ErrorJson();
            try
            {
                switch (Id.apitype)
                {
                    case APITypes.APIRegistration:
                        return new Registration
                        {
                            corpId = Id.corpId,
                            userId = Id.userId,
                            requestTime = Id.requestTime,
                            urn = Id.urn,
                            aliasId = Id.aliasId
                        };
                    case APITypes.APIDeRegistration:
                        return new DeRegistration
                        {
                            corpId = Id.corpId,
                            userId = Id.userId,
                            requestTime = Id.requestTime,
                            urn = Id.urn
                        };
                    case APITypes.APIRegistrationStatus:
                        return new Registrationresponse
                        {
                            corpId = Id.corpId,
                            userId = Id.userId,
                            requestTime = Id.requestTime,
                            urn = Id.urn,
                            aliasId = Id.aliasId
                        };
                    case APITypes.APIOtpGeneration:
                        return new GenOTP
                        {
                            corpId = Id.corpId,
                            userId = Id.userId,
                            requestTime = Id.requestTime,
                            urn = Id.urn,
                            uniqueId = Id.uniqueId,
                            noOfTrans = Id.noOfTrans,
                            totalTransAmount = Id.totalTransAmount,
                            bulkId = Id.bulkId,
                            resendOTP = Id.resendOTP
                        };
                    // otp and customerInduced are set per row by ProcessTransaction before this
                    // type is requested.
                    case APITypes.APITransactionInitiation:
                        return new Transaction
                        {
                            corpId = Id.corpId,
                            userId = Id.userId,
                            urn = Id.urn,
                            requestTime = Id.requestTime,
                            debitAcc = Id.debitAcc,
                            creditAcc = Id.creditAcc,
                            ifsc = Id.ifsc,
                            amount = Id.amount,
                            currency = Id.currency,
                            txntype = Id.txntype,
                            payeeName = Id.payeeName,
                            uniqueId = Id.uniqueId,
                            bulkId = Id.bulkId,
                            remarks = Id.remarks,
                            otp = Id.otp,
                            customerInduced = Id.customerInduced
                        };
                    case APITypes.APITransactionStatus:
                        return new TransactionStatus
                        {
                            corpId = Id.corpId,
                            userId = Id.userId,
                            urn = Id.urn,
                            requestTime = Id.requestTime,
                            uniqueId = Id.uniqueId
                        };
                    case APITypes.APIBalanceStatus:
                        return new BalanceInquiry
                        {
                            corpId = Id.corpId,
                            userId = Id.userId,
                            requestTime = Id.requestTime,
                            urn = Id.urn,
                            accountNo = Id.accountNo
                        };
                    case APITypes.APIBankStatement:
                        return new BankStatement
                        {
                            corpId = Id.corpId,
                            userId = Id.userId,
                            requestTime = Id.requestTime,
                            urn = Id.urn,
                            accountNo = Id.accountNo,
                            fromDate = Id.fromDate,
                            toDate = Id.toDate
                        };
                    // An API type not listed above becomes an error object with code "400" rather
                    // than an exception.
                    default:
                        errorout.code = "400";
                        errorout.message = "Invalid type argument is passed";
                        errorout.status = "failure";
                        return (errorout);
                }
            }
            catch (Exception ex)
            {
                errorout.code = "400";
                errorout.message = ex.Message;
                errorout.status = "failure";
                return (errorout);
            }
        }
        /// <summary>
        /// GetPropertyValue catches its own errors and returns "", so a failed lookup normally
        /// yields an empty name, not the exception text.
        /// </summary>
        private String GetFunctionname(int bankId, int type)
        {
            Errorhandler errorhandler = new Errorhandler();
            try
            {
                return GetPropertyValue(bankId, type.ToString());
            }
            catch (Exception ex)
            {
                errorhandler.WriteErrordata(ex.Message, "GetFunctionname", "400", "");
                return ex.Message;
            }
        }
        /// <summary>
        /// Sends one request and returns either the reply parsed into a Newtonsoft token or an
        /// ErrorJson. Only WebException is handled here. Other exceptions, such as a failing config
        /// query, reach the caller; in APICall they become a 400.
        /// </summary>
        private static object Post(string url, string data, string contentType = "application/json", string method = "POST")
        {
            Errorhandler errorhandler = new Errorhandler();
            dynamic resp = "";
            try
            {
                byte[] dataBytes = Encoding.UTF8.GetBytes(data);
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                // Timeout covers getting the response and ReadWriteTimeout covers stream reads and
                // writes, both in milliseconds: 10 seconds and 32 seconds.
                httpWebRequest.Timeout = 10000;
                httpWebRequest.ReadWriteTimeout = 32000;
                httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                // The length is the UTF-8 byte count, not the character count. For example, "é"
                // adds 2 bytes but 1 character.
                httpWebRequest.ContentLength = dataBytes.Length;
                httpWebRequest.ContentType = contentType;
                httpWebRequest.Method = method;
                string s = "select top 1 addon_prod_code,addon_service_user_id,addon_passcode,replace(MSM_RAD_LIC_NO,'-','')MSM_RAD_LIC_NO from addon_saas_config left join med_shop_mast on 1=1 where addon_prod_code=732  ";
                DataTable dt = BankIntegrationsClass.sm.fetchDataTable(s, "base");
                // Column order follows the select: 1 is the service user id, 2 the passcode, 3 the
                // license number with dashes removed, and 0 the product code. With no config row
                // the request goes out without these headers.
                if (dt.Rows.Count > 0)
                {
                    httpWebRequest.Headers.Add("serviceuserid", dt.Rows[0][1].ToString());
                    httpWebRequest.Headers.Add("passcode", dt.Rows[0][2].ToString());
                    httpWebRequest.Headers.Add("rootorderno", dt.Rows[0][3].ToString());
                    httpWebRequest.Headers.Add("skewcode", dt.Rows[0][0].ToString());
                }
                // The body must be fully written and the stream closed before GetResponse is
                // called.
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(dataBytes, 0, dataBytes.Length);
                }
                using (HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (Stream stream = httpResponse.GetResponseStream())
                    {
                        using (StreamReader streamReader = new StreamReader(stream))
                        {

                            resp = Newtonsoft.Json.JsonConvert.DeserializeObject<Object>(streamReader.ReadToEnd());
                        }
                    }
                }
            }
            catch (WebException e)
            {
                string err_Message = "";
                string err_Code = "400";
                // Any WebException without a response, not only a timeout, gets code "504" and the
                // timeout text. UpdateRegistrationStatus relies on "504" to keep the stored state.
                if (e.Response == null)
                {
                    err_Message =  "Time Out has occurred while connecting Bank Server. Please Try again.";
                    err_Code = "504";
                }
                else
                {
                    // When the server answered with an error status, its body text becomes the
                    // message and the code stays "400".
                    using (Stream stream = e.Response.GetResponseStream())
                    {
                        err_Message = new StreamReader(stream).ReadToEnd();
                    }
                }
                errorhandler.WriteErrordata(err_Message, "POST", err_Code, "");
                return (errorhandler.ErrorJson(err_Message, err_Code, "failure"));
            }
            return resp;

        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal. For example,
        /// O'Brien becomes O''Brien. Null stays null, which adds nothing when concatenated.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Returns the stored value for a property and bank from accconbanktechdetails. On any
        /// exception it logs and returns "".
        /// </summary>
        public string GetPropertyValue(int bankid, string property)
        {
            Errorhandler errorhandler = new Errorhandler();
            string op = "";
            try
            {
                string s = "Select value from accconbanktechdetails where property='" + SqlText(property) + "' and bankid=" + bankid + "";
                op = BankIntegrationsClass.sm.fetchData(s, "trac");
            }
            catch (Exception ex)
            {
                op = "";
                errorhandler.WriteErrordata(ex.Message, "GetPropertyValue", "400", "");
            }
            return (op);
        }
        /// <summary>
        /// Records the function name, local input time, request text, a timestamp and the current
        /// Windows account in TracDLLLog. It then takes max(logid) as this row's id. Returns 0 if
        /// either step fails.
        /// </summary>
        public static long InsertTRACDlllog(string Functionname, DateTime InputDateandTime, String InputParameters)
        {
            Errorhandler errorhandler = new Errorhandler();
            long LogId = 0;
            try
            {
                string s = "insert into TracDLLLog (FunctionName,InputDateAndTime,InputParameters,TS,SystemName) values ('"
                            + SqlText(Functionname) + "','" + InputDateandTime.ToString("yyyy-MM-dd HH:mm:ss") + "','" + SqlText(InputParameters)
                            + "','" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','" + SqlText(WindowsIdentity.GetCurrent().Name) + "')";
                BankIntegrationsClass.sm.ExecuteStmts(s, "trac");
                s = "select max(logid) from TracDllLog";
                LogId = Convert.ToInt64(BankIntegrationsClass.sm.fetchData(s, "trac"));
            }
            catch (Exception ex)
            {
                errorhandler.WriteErrordata(ex.Message, "InsertTRACDlllog", "400", "");
            }
            return LogId;
        }
        /// <summary>
        /// Fills in the output time and response text for the row with the given Logid. Failures
        /// are only logged.
        /// </summary>
        public static void UpdTracDlllog(long FuncLogid, DateTime OutputDateandTime, String GeneratedOutput)
        {
            Errorhandler errorhandler = new Errorhandler();
            try
            {
                string s = "Update TracDLLLog set OutputDateandTime='" + OutputDateandTime.ToString("yyyy-MM-dd HH:mm:ss") + "',GeneratedOutput='" + SqlText(GeneratedOutput) +
                    "' where Logid=" + FuncLogid + "";
                BankIntegrationsClass.sm.ExecuteStmts(s, "trac");
            }
            catch (Exception ex)
            {
                errorhandler.WriteErrordata(ex.Message, "UpdTracDlllog", "400", "");
            }
        }
        /// <summary>
        /// Sends every row of view_cb_transprocess to the bank, newest voucher first. Only the
        /// first row carries the OTP and is marked customer-induced. Each success triggers a
        /// balance inquiry, marks the row PENDING and runs a transaction-status check. Returns the
        /// status of the last call made. If the view lookup gives null, nothing is sent and an
        /// empty Outputstatus is returned.
        /// </summary>
        public static Outputstatus ProcessTransaction(string OtpValue)
        {
            Errorhandler errorhandler = new Errorhandler();
            InputData inputData = new InputData();
            Outputstatus outputstatus = new Outputstatus();
            Services sv=new Services();
            BankStmtParams BSM = new BankStmtParams();
            try
            {
                string s = "select bankid,corpid,userid,urn,debitAcc,creditAcc,ifsc,amount,currency,txntype,PayeeName,uniqueid,bulkId,remarks,voucherno " +
                            "from view_cb_transprocess " +
                            "order by voucherno desc";
                if (BankIntegrationsClass.sm.fetchData("select name from sys.views where name='view_cb_transprocess'", "trac") != null)
                {
                    DataTable dt = new DataTable();
                    Int32 count;
                    dt = BankIntegrationsClass.sm.fetchDataTable(s, "trac");
                    count = dt.Rows.Count;
                    if (count > 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            inputData.bankId = Convert.ToInt32(dt.Rows[i][0]);
                            inputData.corpId = dt.Rows[i][1].ToString();
                            inputData.userId = dt.Rows[i][2].ToString();
                            inputData.urn = dt.Rows[i][3].ToString();
                            inputData.debitAcc = dt.Rows[i][4].ToString();
                            inputData.creditAcc = dt.Rows[i][5].ToString();
                            inputData.ifsc = dt.Rows[i][6].ToString();
                            inputData.amount = dt.Rows[i][7].ToString();
                            inputData.currency = dt.Rows[i][8].ToString();
                            inputData.txntype = dt.Rows[i][9].ToString();
                            inputData.payeeName = dt.Rows[i][10].ToString();
                            inputData.uniqueId = dt.Rows[i][11].ToString();
                            inputData.bulkId = dt.Rows[i][12].ToString();
                            inputData.remarks = dt.Rows[i][13].ToString();
                            // With three rows, the first is sent with OtpValue and "Y", and the
                            // second and third with an empty OTP and "N".
                            if (i == 0)
                            {
                                inputData.otp = OtpValue;
                                inputData.customerInduced = "Y";
                            }
                            else
                            {
                                inputData.otp = "";
                                inputData.customerInduced = "N";
                            }
                            inputData.apitype = APITypes.APITransactionInitiation;
                            outputstatus = APICall(inputData);
                            // Only "200" counts as a successful initiation.
                            if (outputstatus.code == "200")
                            {
                                inputData.accountNo = inputData.debitAcc;
                                inputData.apitype = APITypes.APIBalanceStatus;/*Balance Inquiry Transaction*/
                                // Overwrites outputstatus with the balance inquiry's result. From
                                // here on, the "200" check reflects the balance call, not the
                                // initiation.
                                outputstatus = APICall(inputData);
                                // bulkId is left empty, so only the row with this unique id
                                // becomes PENDING.
                                UpdateTransactionStatus(inputData.uniqueId,"PENDING","");
                                // The type is switched before ProcessBankStatus so that routine
                                // sees the status API. Its result is discarded.
                                inputData.apitype = APITypes.APITransactionStatus;/*Transaction Inquiry Transaction*/
                                BankIntegrationsClass.ProcessBankStatus(inputData, BSM);/*Transaction Inquiry Transaction*/
                                if (outputstatus.code == "200")
                                {
                                    // ProcessBalance reads the reply the balance call just logged,
                                    // so it must come after that call.
                                    string balance = sv.ProcessBalance();
                                    BankIntegrationsClass.ProcessSmartMsgBox("Transaction Initiation", "Transaction to payee:" + inputData.payeeName + " for the amount: " + inputData.currency + inputData.amount + "  with uniqueid=" + inputData.uniqueId + "  is Initiated Successfully. Available Balance is : " + balance + " ", 1);
                                }
                                else
                                {
                                    BankIntegrationsClass.ProcessSmartMsgBox("Transaction Initiation", "Transaction to payee:" + inputData.payeeName + " for the amount: " + inputData.currency + inputData.amount + " with uniqueid=" + inputData.uniqueId + "  is Initiated Successfully ", 1);
                                }
                            }
                            else
                            {
                                BankIntegrationsClass.ProcessSmartMsgBox("Transaction Initiation", outputstatus.message, 0);
                                // A failure marks only this unique id. When the first row fails,
                                // the whole bulk id is also marked FAILURE and the loop stops. For
                                // example, if row 0 fails, every row of that bulk becomes FAILURE
                                // and nothing more is sent. If row 2 fails, only row 2 is marked
                                // and row 3 is still sent.
                                UpdateTransactionStatus(inputData.uniqueId, "FAILURE");
                                if(i==0)
                                { 
                                    UpdateTransactionStatus(inputData.uniqueId, "FAILURE", inputData.bulkId);
                                    break;
                                }
                            }
                        }
                    }
                }
                return outputstatus;
            }
            catch (Exception ex)
            {
                BankIntegrationsClass.ProcessSmartMsgBox("Transaction Initiation", ex.Message, 0);
                errorhandler.WriteErrordata(ex.Message, "ProcessTransaction", "400", "");                
                return (errorhandler.ErrorJson(ex.Message, "400", "failure"));
            }
        }
        /// <summary>
        /// Sets trans_state by unique id, by bulk id, or both; an empty string skips that update.
        /// With all defaults it does nothing. With both ids given it runs two updates, the second
        /// covering every row of the bulk.
        /// </summary>
        public static void UpdateTransactionStatus(string uniqueId = "", string tran_state = "NOT PROCESSED", string bulkId = "")
        {
            Errorhandler errorhandler = new Errorhandler();
            try
            {
                string s;
                if (uniqueId != "")
                {
                    s = "update accvoucherbeneficiarydtl set trans_state='" + SqlText(tran_state) + "' where uniqueid='" + SqlText(uniqueId) + "'";
                    BankIntegrationsClass.sm.ExecuteStmts(s, "trac");
                }
                if(bulkId != "")
                {
                    s = "update accvoucherbeneficiarydtl set trans_state='" + SqlText(tran_state) + "' where bulkId='" + SqlText(bulkId) + "'";
                    BankIntegrationsClass.sm.ExecuteStmts(s, "trac");
                }
            }
            catch (Exception ex)
            {
                BankIntegrationsClass.ProcessSmartMsgBox("UpdateTransactionStatus", ex.Message, 0);
                errorhandler.WriteErrordata(ex.Message, "UpdateTransactionStatus", "400", "");
            }
        }

        /// <summary>
        /// Checks the bank status of every stored user not already Registered and writes the mapped
        /// state back. With no user rows it returns code "200", success "false". If every user is
        /// already registered, an empty Outputstatus is returned; otherwise the last row's status
        /// is returned.
        /// </summary>
        public static Outputstatus UpdateRegistrationStatus(string BaseProduct)
        {
            InputData inputData = new InputData();
            Errorhandler errorhandler = new Errorhandler();
            Outputstatus outputstatus = new Outputstatus();
            BankStmtParams BSM = new BankStmtParams();
            try
            {
                string s = "select bankid,corpid,userid,urn,aliasid,registration_state from accconbankuserdtl";
                DataTable dt = BankIntegrationsClass.sm.fetchDataTable(s, "trac");
                int count;
                count = dt.Rows.Count;
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        inputData.bankId = Convert.ToInt32(dt.Rows[i][0]);
                        inputData.corpId = dt.Rows[i][1].ToString();
                        inputData.userId = dt.Rows[i][2].ToString();
                        inputData.urn = dt.Rows[i][3].ToString();
                        inputData.aliasId = dt.Rows[i][4].ToString();
                        inputData.regState = Convert.ToInt32(dt.Rows[i][5]);
                        inputData.apitype = APITypes.APIRegistrationStatus;
                        inputData.BaseProduct = BaseProduct;
                        // Registered rows are skipped, so they are never queried again.
                        if (inputData.regState != (int)StatusCodes.Registered)
                        {
                            outputstatus = BankIntegrationsClass.ProcessBankStatus(inputData, BSM);
                            // Maps reply codes to states: "200" to Registered, "202" to Pending,
                            // "504" to the stored state, and any other code to Unregistered.
                            switch (outputstatus.code)
                            {
                                case "200":
                                    inputData.regState = (int)StatusCodes.Registered;
                                    break;
                                case "202":
                                    inputData.regState = (int)StatusCodes.Pending;
                                    break;
                                // A null stored state reads as 0 through isnull, so the update
                                // below writes the value back unchanged or as 0.
                                case "504":
                                    // Time out,so fetch the value from database and assign it to reg status
                                    inputData.regState = Convert.ToInt32(BankIntegrationsClass.sm.fetchData("select top 1 isnull(registration_state,0) regstate " +
                                                                                                "from accconbankuserdtl where bankid=" + inputData.bankId + " " +
                                                                                                "and corpid='" + SqlText(inputData.corpId) + "' and userid='" + SqlText(inputData.userId) + "' and urn='" + SqlText(inputData.urn) + "'", "trac"));
                                    break;
                                default:
                                    inputData.regState = (int)StatusCodes.Unregistered;
                                    break;

                            }
                            s = "update accconbankuserdtl set registration_state=" + inputData.regState + " where bankid=" + inputData.bankId + " and " +
                                "corpid='" + SqlText(inputData.corpId) + "' and userid='" + SqlText(inputData.userId) + "' and urn='" + SqlText(inputData.urn) + "'";
                            BankIntegrationsClass.sm.ExecuteStmts(s, "trac");
                        }
                    }
                }
                else
                {
                    outputstatus.code = "200";
                    outputstatus.message = "No users registered so far";
                    outputstatus.success = "false";
                }
                
            }
            catch (Exception ex)
            {
                outputstatus.code = "400";
                outputstatus.message = ex.Message;
                outputstatus.success = "false";
                BankIntegrationsClass.ProcessSmartMsgBox("Registration", ex.Message, 0);
                errorhandler.WriteErrordata(ex.Message, "UpdateRegistrationStatus", "400", "");
            }
            return outputstatus;
        }
        /// <summary>
        /// Builds the available balance text from the newest logged reply whose function name
        /// starts with BalanceCheckAPI. It uses the reply's currency and effectiveBal. If
        /// effectiveBal is missing, including when the logged reply is a flat error, or if parsing
        /// fails, it returns "Error".
        /// </summary>
        public string ProcessBalance()
        {
            try
            {
                string s = "select top 1 GeneratedOutput from tracdlllog where functionname like 'BalanceCheckAPI%' order by timestamp desc ";
                string jsonData = BankIntegrationsClass.sm.fetchData(s, "trac");
                dynamic jsonres = JObject.Parse(jsonData);
                if (jsonres.code == null)
                {
                    // Unwraps the envelope once. effectiveBal sits in the inner JSON, not in its
                    // status object.
                    jsonres = JObject.Parse(jsonres.jsonString.ToString());
                }
                if (jsonres.effectiveBal != null)
                {
                    return (jsonres.currency + jsonres.effectiveBal);
                }
                else
                    return ("Error");
            }
            catch (Exception)
            {
                return ("Error");
            }
        }
        /// <summary>
        /// Runs the API call given in Id, meant for a transaction status query, and returns its
        /// Outputstatus whatever the database updates do. It then reads the newest
        /// TransactionCheckAPI reply from the log. A present UTR number is stored, and tranStatus
        /// becomes trans_state only when the inner status code is "200".
        /// </summary>
        public static Outputstatus UpdateTransactionStatus(InputData Id)
        {
            string s;
            Outputstatus outputstatus = new Outputstatus();
            Errorhandler errorhandler = new Errorhandler();
            try
            {
                outputstatus = APICall(Id);
                s = "select top 1 GeneratedOutput from tracdlllog where functionname like 'TransactionCheckAPI%' order by timestamp desc ";
                string jsonData = BankIntegrationsClass.sm.fetchData(s, "trac");
                dynamic jsonres = JObject.Parse(jsonData);
                if (jsonres.code == null)
                {
                    jsonres = JObject.Parse(jsonres.jsonString.ToString());
                }
                // Read from the unwrapped inner JSON before it is replaced by its status object
                // below.
                string Uniqueid = jsonres.uniqueId;
                string trans_state = jsonres.tranStatus;
                if (jsonres.utrNumber != null)
                {
                    string utrn = jsonres.utrNumber;
                    s = "update accvoucherbeneficiarydtl set UTRNo='" + SqlText(utrn) + "' where uniqueid='" + SqlText(Uniqueid) + "'";
                    BankIntegrationsClass.sm.ExecuteStmts(s, "trac");
                }
                // Still null after unwrapping means the inner JSON is the envelope body, whose
                // status object holds the code tested next.
                if (jsonres.code == null)
                {
                    jsonres = JObject.Parse(jsonres.status.ToString());
                    if (jsonres.code == "200" && trans_state != null)
                    {
                        s = "update accvoucherbeneficiarydtl set trans_state='" + SqlText(trans_state) + "' where uniqueid='" + SqlText(Uniqueid) + "'";
                        BankIntegrationsClass.sm.ExecuteStmts(s, "trac");
                    }
                }
                return outputstatus;
            }
            catch (Exception ex)
            {
                errorhandler.WriteErrordata(ex.Message, "UpdateTransactionStatus", "400", "");
                return (errorhandler.ErrorJson(ex.Message, "400", "failure"));
            }
        }
        /// <summary>
        /// Compares the caller's version string with the fixed "62.2" by exact text, so "62.20"
        /// counts as a mismatch. A mismatch shows a message and returns false.
        /// </summary>
        public bool CheckDLLmismatch(string dbVersion)
        {
            Errorhandler errorhandler = new Errorhandler();
            string dllversion = "";
            try
            {
                dllversion = "62.2";
                if (dbVersion != dllversion)
                {
                    BankIntegrationsClass.ProcessSmartMsgBox("DB and DLL version mismatch", "Exe and DLL version mismatch between TRAC and Connected Banking DLL. Exe Version is:" + dbVersion + " and Connected Banking DLL version is :" + dllversion + "" + "", 1);
                    return false;
                }
                else
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                BankIntegrationsClass.ProcessSmartMsgBox("DB and DLL version mismatch", "Exe and DLL version mismatch between TRAC and Connected Banking DLL", 1);
                errorhandler.WriteErrordata(ex.Message, "", "400", "");
                return false;
            }
        }
        /// <summary>
        /// Asks the bank for the registration status first. Only codes "208" or "401" let the local
        /// deletion go ahead. Any other reply shows a message and throws, which the catch logs, so
        /// the caller gets no signal.
        /// </summary>
        public void DeleteRegistrationDetails(InputData Id)
        {
            string s;
            Errorhandler errorhandler = new Errorhandler();
            try
            {
                Id.apitype = APITypes.APIRegistrationStatus;
                dynamic jsonres = APICall(Id);
                if (jsonres.code == "208" || jsonres.code == "401")
                {
                    // Removes only this employee's row. Other employees with the same bank, corp,
                    // user and URN keep theirs.
                    s = "delete from accconbankuserdtl where bankid=" + Id.bankId + " and corpId='" + SqlText(Id.corpId) + "' and userId = '" + SqlText(Id.userId) + "' and URN='" + SqlText(Id.urn) + "' and emp_id="+Id.empId+"";
                    BankIntegrationsClass.sm.ExecuteStmts(s, "trac");
                    // Ledger data is removed only when no row for this bank, corp, user and URN
                    // remains.
                    if (Convert.ToInt32(BankIntegrationsClass.sm.fetchData("select count(0) from accconbankuserdtl where bankid=" + Id.bankId + " and corpId='" + SqlText(Id.corpId) + "' and userId = '" + SqlText(Id.userId) + "' and URN='" + SqlText(Id.urn) + "'", "trac")) == 0)
                    {
                        // Beneficiaries are deleted before the mappings because the subquery reads
                        // the mapping table. Reversing the two would leave beneficiaries behind.
                        s = "delete from ACCLEDGER_BENEFICIARY where ledgercode in (select bankledgercode from accconbankledgermapping where bankid=" + Id.bankId + " and corpId='" + SqlText(Id.corpId) + "' and userId = '" + SqlText(Id.userId) + "')";
                        BankIntegrationsClass.sm.ExecuteStmts(s, "trac");
                        s = "delete from accconbankledgermapping where bankid=" + Id.bankId + " and corpId='" + SqlText(Id.corpId) + "' and userId = '" + SqlText(Id.userId) + "' ";
                        BankIntegrationsClass.sm.ExecuteStmts(s, "trac");
                    }
                }
                else
                {
                    BankIntegrationsClass.ProcessSmartMsgBox("Delete", "User details are not deleted as there may be problem while connecting Bank Server or still the user details are not deregistered and is still used.",0);
                    throw new ArgumentException("Corp details:" + Id.corpId + "-User:" + Id.userId + "-urn:" + Id.urn + " are not deleted as there may be problem while connecting Bank Server or still the user details are not deregistered and is still used.");
                }
            }
            catch (Exception ex)
            {
                errorhandler.WriteErrordata(ex.Message, "DeleteRegistrationDetails", "400", "");
            }
        }
        /// <summary>
        /// On "200" from the bank, sets registration_state to 0 for every row of this bank, corp
        /// and user, whatever the URN, and returns the reply. Any other code shows the bank's
        /// message and throws; the catch turns that into a 400 failure.
        /// </summary>
        public Outputstatus DeRegistration(InputData Id)
        {
            string s;
            Errorhandler errorhandler = new Errorhandler();
            try
            {
                Id.apitype = APITypes.APIDeRegistration;
                dynamic jsonres = APICall(Id);
                if (jsonres.code == "200")
                {
                    s = "update accconbankuserdtl set registration_state=0 where bankid=" + Id.bankId + " and corpId='" + SqlText(Id.corpId) + "' and userId = '" + SqlText(Id.userId) + "' ";
                    BankIntegrationsClass.sm.ExecuteStmts(s, "trac");
                    return jsonres;
                }
                else
                {
                    BankIntegrationsClass.ProcessSmartMsgBox("DeRegistration", jsonres.message, 0, "");
                    throw new ArgumentException("Corp details:" + Id.corpId + "-User:" + Id.userId + "-urn:" + Id.urn + " are not dergistered as theer may be problem while connecting Bank Server or still the user details are not deregistered and is still used.");
                }
                
            }
            catch (Exception ex)
            {
                errorhandler.WriteErrordata(ex.Message, "DeleteRegistrationDetails", "400", "");
                return (errorhandler.ErrorJson(ex.Message, "400", "failure"));
            }
        }

        /// <summary>
        /// Loads the newest AccountStatementAPI reply from the log and passes each record to
        /// InsertBankEstmt. The first record without transactionId stops the loop with an error;
        /// records before it are already inserted. Returns the last insert's status, or an empty
        /// Outputstatus when there are no records.
        /// </summary>
        public Outputstatus ProcessBankData(BankStmtParams BSM)
        {
            string s;
            // One StmtRecords object is reused, and every field is reassigned for each record.
            StmtRecords StmtRecords = new StmtRecords();
            Errorhandler errorhandler = new Errorhandler();
            Outputstatus outputstatus = new Outputstatus();
            try
            {
                s = "select top 1 GeneratedOutput from tracdlllog where functionname like 'AccountStatementAPI%' order by timestamp desc ";
                string jsonData = BankIntegrationsClass.sm.fetchData(s, "trac");
                dynamic jsonres = JObject.Parse(jsonData);
                if (jsonres.code == null)
                {
                    jsonres = JObject.Parse(jsonres.jsonString.ToString());
                    // The records array sits in the inner JSON, so the loop walks that array, not
                    // the envelope.
                    jsonres = JArray.Parse(jsonres.records.ToString());
                }

                for (int i = 0; i < jsonres.Count; i++)
                {
                    if (jsonres[i].transactionId != null)
                    {
                        StmtRecords.valueDate = jsonres[i].valueDate;
                        StmtRecords.amount = jsonres[i].amount;
                        StmtRecords.chequeNo = jsonres[i].chequeNo;
                        StmtRecords.txnDate = jsonres[i].txnDate;
                        StmtRecords.remarks = jsonres[i].remarks;
                        StmtRecords.transactionId = jsonres[i].transactionId;
                        StmtRecords.type = jsonres[i].type;
                        StmtRecords.balance = jsonres[i].balance;
                        StmtRecords.bankLedgerCode = BSM.bankLedgercode;
                        // A bank id outside the Int16 range throws here and ends in the 400 path.
                        StmtRecords.bankId = Convert.ToInt16(BSM.bankId);
                        StmtRecords.empId = BSM.empId;
                    }
                    else
                    {
                        throw new ArgumentException("Bank Statement Details are not downloaded properly");
                    }
                    outputstatus = InsertBankEstmt(StmtRecords);
                }
            }
            catch (Exception ex)
            {
                errorhandler.WriteErrordata(ex.Message, "ProcessBankData", "400", "");
                return (errorhandler.ErrorJson(ex.Message, "400", "failure"));
            }
            return (outputstatus);
        }

        /// <summary>
        /// Stages one record in accconbankestmt_temp, then copies into accconbankestmt every staged
        /// row whose tranid is not there yet. It derives uniqueid and utrno from the remarks. Dates
        /// arrive as dd/mm/yyyy text (SQL style 103) and are stored as style 121 text.
        /// </summary>
        public Outputstatus InsertBankEstmt(StmtRecords Str)
        {
            ErrorJson errout = new ErrorJson();
            string s;
            Errorhandler errorhandler = new Errorhandler();
            try
            {
                // Deleting the same bank, value date and transaction id first makes a re-run
                // replace the staged row instead of adding a duplicate.
                BankIntegrationsClass.sm.ExecuteStmts("delete from accconbankestmt_temp where bankid=" + Str.bankId + " and valuedate=CONVERT(VARCHAR(24), CONVERT(DATETIME,'" + SqlText(Str.valueDate) + "', 103), 121) and tranid='" + SqlText(Str.transactionId) + "'","trac");

                s = "insert into accconbankestmt_temp(bankid,bankledgercode,empid,valuedate,amount,crdr,chequeno,txndate,remarks,tranid,runningbalance)";
                s = s + "values(" + Str.bankId + "," + Str.bankLedgerCode + "," + Str.empId + ", CONVERT(VARCHAR(24), CONVERT(DATETIME,'" + SqlText(Str.valueDate) +
                    "', 103), 121) ,'" + SqlText(Str.amount) + "','" + SqlText(Str.type) + "','" + SqlText(Str.chequeNo) +
                    "', CONVERT(VARCHAR(24), CONVERT(DATETIME,'" + SqlText(Str.txnDate) + "', 103), 121) ,'" + SqlText(Str.remarks) + "','" + SqlText(Str.transactionId) + "','" + SqlText(Str.balance) + "')";
                BankIntegrationsClass.sm.ExecuteStmts(s,"trac");

                s = @" insert into accconbankestmt(bankid,bankledgercode,empid,valuedate,amount,crdr,chequeno,txndate,tranid,remarks,runningbalance,uniqueid,utrno) ";
                
                s += @" select a.bankid,a.bankledgercode,a.empid,a.valuedate,a.amount,a.crdr,a.chequeno,a.txndate,a.tranid,a.remarks,a.runningbalance,";
                // For IMPS remarks, utrno is the third '/'-separated segment and uniqueId the
                // fourth. For example, "IMPS/P2A/123/ABC/x" gives utrno "123" and uniqueId "ABC".
                // Otherwise uniqueId is the text after the second '/' up to " by". utrno is then
                // the text between the first ':' and the next '/' for RTGS remarks, and null for
                // anything else. A missing separator yields an empty segment.
                s += @" case when a.remarks like '%IMPS%' then replace(left(right(right(right(a.remarks, len(a.remarks) - charindex('/', a.remarks)), len(right(a.remarks, len(a.remarks) - charindex('/', a.remarks))) - charindex('/', right(a.remarks, len(a.remarks) - charindex('/', a.remarks)))), len(right(right(a.remarks, len(a.remarks) - charindex('/', a.remarks)), len(right(a.remarks, len(a.remarks) - charindex('/', a.remarks))) - charindex('/', right(a.remarks, len(a.remarks) - charindex('/', a.remarks))))) - charindex('/', right(right(a.remarks, len(a.remarks) - charindex('/', a.remarks)), len(right(a.remarks, len(a.remarks) - charindex('/', a.remarks))) - charindex('/', right(a.remarks, len(a.remarks) - charindex('/', a.remarks)))))), charindex('/', right(right(right(a.remarks, len(a.remarks) - charindex('/', a.remarks)), len(right(a.remarks, len(a.remarks) - charindex('/', a.remarks))) - charindex('/', right(a.remarks, len(a.remarks) - charindex('/', a.remarks)))), len(right(right(a.remarks, len(a.remarks) - charindex('/', a.remarks)), len(right(a.remarks, len(a.remarks) - charindex('/', a.remarks))) - charindex('/', right(a.remarks, len(a.remarks) - charindex('/', a.remarks))))) - charindex('/', right(right(a.remarks, len(a.remarks) - charindex('/', a.remarks)), len(right(a.remarks, len(a.remarks) - charindex('/', a.remarks))) - charindex('/', right(a.remarks, len(a.remarks) - charindex('/', a.remarks)))))))), '/', '') else left(right(right(a.remarks, len(a.remarks) - CHARINDEX('/', a.remarks)), len(right(a.remarks, len(a.remarks) - CHARINDEX('/', a.remarks))) - charindex('/', right(a.remarks, len(a.remarks) - CHARINDEX('/', a.remarks)))), charindex(' by', right(right(a.remarks, len(a.remarks) - CHARINDEX('/', a.remarks)), len(right(a.remarks, len(a.remarks) - CHARINDEX('/', a.remarks))) - charindex('/', right(a.remarks, len(a.remarks) - CHARINDEX('/', a.remarks)))))) end uniqueId, case when a.remarks like '%IMPS%' then replace(left(right(right(a.remarks, len(a.remarks) - charindex('/', a.remarks)), len(right(a.remarks, len(a.remarks) - charindex('/', a.remarks))) - charindex('/', right(a.remarks, len(a.remarks) - charindex('/', a.remarks)))), charindex('/', right(right(a.remarks, len(a.remarks) - charindex('/', a.remarks)), len(right(a.remarks, len(a.remarks) - charindex('/', a.remarks))) - charindex('/', right(a.remarks, len(a.remarks) - charindex('/', a.remarks)))))), '/', '') else case when a.remarks like '%RTGS%' then replace(left(right(a.remarks, len(a.remarks) - CHARINDEX(':', a.remarks)), CHARINDEX('/', right(a.remarks, len(a.remarks) - CHARINDEX(':', a.remarks)))), '/', '') end end  utrno "; 
                // The anti-join copies only transaction ids not yet in accconbankestmt, so
                // re-running a statement adds nothing twice.
                s += "from accconbankestmt_temp a left join accconbankestmt b on a.tranid = b.tranid where b.tranid is null";
                BankIntegrationsClass.sm.ExecuteStmts(s,"trac");

                return (errorhandler.ErrorJson("Bank Statement is downloaded successfully.", "200", "success"));
            }
            catch (Exception ex)
            {
                errorhandler.WriteErrordata(ex.Message, "InsertBankEstmt", "400", "");
                return (errorhandler.ErrorJson(ex.Message, "400", "failure"));
            }
        }
        /// <summary>
        /// True only when the config row exists and all four selected columns are non-empty. A
        /// DBNull column reads as "". No row makes Rows[0] throw, which shows a message and returns
        /// false.
        /// </summary>
        public bool CheckAlertAccntCreatedStatus()
        {
            Errorhandler errorhandler = new Errorhandler();
            try 
            {
                string s = "select top 1 addon_prod_code,addon_service_user_id,addon_passcode,replace(MSM_RAD_LIC_NO,'-','')MSM_RAD_LIC_NO from addon_saas_config left join med_shop_mast on 1=1 where addon_prod_code=732  ";
                DataTable dt = BankIntegrationsClass.sm.fetchDataTable(s, "base");
                if (dt.Rows[0][0].ToString() != "" && dt.Rows[0][0].ToString() != null
                    && dt.Rows[0][1].ToString() != "" && dt.Rows[0][1].ToString() != null
                    && dt.Rows[0][2].ToString() != "" && dt.Rows[0][2].ToString() != null
                    && dt.Rows[0][3].ToString() != "" && dt.Rows[0][3].ToString() != null)
                {
                    return true;
                }
                else { return false; }
            }
            catch (Exception ex)
            {
                errorhandler.WriteErrordata(ex.Message, "", "400","");
                BankIntegrationsClass.ProcessSmartMsgBox("License Validation", "Alert Account is not created Properly. Check WebReporter Running Status and try syncing again. ", 0);
                return false;
            }
        }
        /// <summary>
        /// Accepts the letter keys A to Z and the period key. Modifier state is not checked.
        /// </summary>
        public bool IsAlphaKey(Key inKey)
        {
            if ((inKey >= Key.A && inKey <= Key.Z) || inKey == Key.OemPeriod)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts the top-row digit keys and the numpad digits. Shift is not checked, so a shifted
        /// top-row digit still passes.
        /// </summary>
        public bool IsNumberKey(Key key)
        {
            if ((key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9))
            { return true; }
            return false;
        }

        public bool IsActionKey(Key inKey)
        {

            // Accepts any key while Alt is held, besides the listed editing keys.
            return inKey == Key.Delete || inKey == Key.Back || inKey == Key.Tab || inKey == Key.Return
                   || Keyboard.Modifiers.HasFlag(ModifierKeys.Alt);
        }
        /// <summary>
        /// For each stored user of the bank, counts license rows for that employee under the same
        /// product code used in the config queries. Users with none get registration_state 0
        /// locally; the bank is not called. Any error, such as a null emp_id, stops the loop and is
        /// only logged.
        /// </summary>
        public void DeRegisterUnmappedUsers(InputData Id)
        {
            Errorhandler errorhandler = new Errorhandler();
            BankStmtParams BSM = new BankStmtParams();
            Outputstatus outputstatus = new Outputstatus();
            int AddonServerCode= 732;
            try
            {
                string s = "select bankid,corpid,userid,emp_id from accconbankuserdtl where bankId=" + Id.bankId+"";
                DataTable dt = BankIntegrationsClass.sm.fetchDataTable(s, "trac");
                for (int i=0;i<dt.Rows.Count;i++)
                {
                    s = "select count(0) from med_addon_lic_user_dtl alud join RSM_EMPLOYEE_MASTER rsm on rsm.REM_EMP_ID=alud.user_code where prod_code=" + AddonServerCode + " and user_code=" + Convert.ToInt32(dt.Rows[i][3]) + "";
                    if (Convert.ToInt32(BankIntegrationsClass.sm.fetchData(s, "base"))==0)
                    {
                        s= "update accconbankuserdtl set registration_state=0 where emp_id = " + Convert.ToInt32(dt.Rows[i][3]) + " and bankId=" + Id.bankId+" ";
                        BankIntegrationsClass.sm.ExecuteStmts(s, "trac");
                    }
                }

            }
            catch (Exception ex)
            {
                errorhandler.WriteErrordata(ex.Message, "", "400", "");
            }
        }
    }
}
