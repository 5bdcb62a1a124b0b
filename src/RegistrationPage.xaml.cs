/*
 * Drives a bank-integration registration form: it fills a bank-ledger list on load, checks the
 * entered corporate, user, account and IFSC details, and registers them with the bank through an
 * API call. A successful or conflicting API reply records the user, ledger mapping and beneficiary
 * rows in the "trac" database. When the corporate id box is disabled and a matching row already
 * exists, the API call is skipped and only the stored ledger, account, IFSC and privileges are
 * updated. Both the register and cancel buttons close the host window and reopen the registration
 * dashboard from the parameters carried in their Tag.
 */
using bankintegrations;
using BankIntegrations.Model;
using BankIntegrations.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BankIntegrations
{
    public partial class RegistrationPage : System.Windows.Controls.UserControl
    {
        // Define and initialize lookups
        public RegistrationPage()
        {
            InitializeComponent();

            // Loads every ledger in the group with secondary base group code 12 so the user picks
            // a bank ledger by name; the name is later turned back into a code by
            // GetBankLedgercode.
            string qry = "select ledgername,ledgercode from accledgermaster acl join accgroupmaster acg on acl.groupcode = acg.groupcode where secondarylvl_basegroupcode in (12)";
            DataTable ds = BankIntegrationsClass.sm.fetchDataTable(qry, "trac");
            int Cnt = ds.Rows.Count;
            // The list keeps its designer items when the query returns no rows, because it is
            // cleared only when there is something to add.
            if (Cnt > 0)
            {
                listBankLedger.Items.Clear();
                for (int i = 0; i < Cnt; i++)
                {
                    listBankLedger.Items.Add(ds.Rows[i][0].ToString());
                }
            }

        }

        public List<object> Bankledger { get; set; }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            Outputstatus Incoming_Json = new Outputstatus();
            InputData Input_Json = new InputData();
            RegistrationParams item = new RegistrationParams();
            RegDashbrdParams RDP = new RegDashbrdParams();

            try
            {
                // The employee lookup runs before the mandatory-field check, so an empty form
                // still costs one query.
                string Empid = GetEmpId(ListEmpName.Text);
                if (!CheckMandatoryFields(txtBankCorpId.Text, txtBankUserId.Text, txtAccountNo.Text, txtIfscCode.Text))
                {
                    // Thrown rather than shown directly so the catch block below reports it with
                    // the same error message box as every other failure.
                    throw new ArgumentException("Mandatory fields are not entered.");
                }
                if (Empid == "" || Empid == null)
                {
                    BankIntegrationsClass.ProcessSmartMsgBox("Registration", "Employee license is not available", 0, "");
                    return;
                }
                string Bankledgercode = GetBankLedgercode(listBankLedger.Text);
                // Requires both check boxes to hold a definite state, since Value on a null bool?
                // throws; e.g. auto BRS on and payment off gives 2.
                int Privilegecode = GetPrivilegeCode(chkAutoBrs.IsChecked.Value, chkPayment.IsChecked.Value);
                // The sender must be a Button whose Tag holds the RegistrationParams for the bank
                // being registered; otherwise the cast or member access throws and lands in the
                // catch block.
                item = (RegistrationParams)(sender as Button).Tag;
                Input_Json.bankId = item.bankId;
                Input_Json.BaseProduct = item.baseProduct;
                // Computed before the existence check because that check matches rows by URN as
                // well as corporate and user id.
                string urn = GenerateUrn(Input_Json.bankId, txtBankCorpId.Text, txtBankUserId.Text, Empid);
                Input_Json.corpId = txtBankCorpId.Text;
                Input_Json.userId = txtBankUserId.Text;
                Input_Json.aliasId = txtBankAliasId.Text;
                Input_Json.urn = urn;
                Input_Json.apitype = APITypes.APIRegistration;
                // An enabled corporate id box sends the request straight to the bank API;
                // otherwise the API is called only when the existing-row lookup yields "0", and
                // any other result falls through to the local update branch.
                if (txtBankCorpId.IsEnabled || CheckDataAlreadyExist(txtBankCorpId.Text, txtBankUserId.Text, urn, txtAccountNo.Text, txtIfscCode.Text, listBankLedger.Text, Convert.ToInt32(Empid)) == "0")
                {
                    Incoming_Json = bankintegrations.Services.APICall(Input_Json);
                    // A 409 reply is re-checked locally, and new rows are inserted only when the
                    // lookup returns null, passing that null as the registration state.
                    if (Incoming_Json.code == "409")
                    {
                        var regstate = CheckDataAlreadyExist(txtBankCorpId.Text, txtBankUserId.Text, urn, txtAccountNo.Text, txtIfscCode.Text, listBankLedger.Text, Convert.ToInt32(Empid));
                        if (regstate == null)
                        {
                            var Registrationlog = InsertNewRegistrationDetails(Input_Json.bankId, txtBankCorpId.Text, txtBankUserId.Text, txtBankAliasId.Text, urn, Bankledgercode, txtAccountNo.Text, txtIfscCode.Text, Empid, Privilegecode, regstate);
                            if (Registrationlog != "success")
                            {
                                throw new ArgumentException(Registrationlog);
                            }
                        }
                    }
                    else if (Incoming_Json.code == "200")

                    {
                        // A 200 reply stores the rows with registration state 1.
                        string regstate = "1";
                        var Registrationlog = InsertNewRegistrationDetails(Input_Json.bankId, txtBankCorpId.Text, txtBankUserId.Text, txtBankAliasId.Text, urn, Bankledgercode, txtAccountNo.Text, txtIfscCode.Text, Empid, Privilegecode, regstate);
                        if (Registrationlog != "success")
                        {
                            throw new ArgumentException(Registrationlog);
                        }
                    }

                    // Runs for every API reply code, not only 200 and 409, before the reply
                    // message is shown with icon flag 1 for 200 and 0 otherwise.
                    bankintegrations.Services.UpdateRegistrationStatus(Input_Json.BaseProduct);
                    BankIntegrationsClass.ProcessSmartMsgBox("Registration", Incoming_Json.message.ToString(), Incoming_Json.code == "200" ? 1 : 0, "");

                    this.Dispatcher.Invoke(() =>
                    {
                        Window.GetWindow(Parent).Close();
                    }, DispatcherPriority.Send);
                }
                else
                {
                    // Local update path: no API call is made, and the ledger mapping row keyed by
                    // bank, corporate, user and alias id gets the newly chosen ledger, account
                    // number and IFSC.
                    string updateqry = "update accconbankledgermapping set bankledgercode='" + SqlText(Bankledgercode) + "',accountno='" + SqlText(txtAccountNo.Text) + "',ifsccode='" + SqlText(txtIfscCode.Text) + "' where Bankid=" + Input_Json.bankId + " and Corpid='" + SqlText(Input_Json.corpId) + "' and userid='" + SqlText(Input_Json.userId) + "' and aliasid='" + SqlText(Input_Json.aliasId) + "'";
                    BankIntegrationsClass.sm.ExecuteStmts(updateqry, "trac");
                    // Privileges are updated only on the detail row that also matches the employee
                    // id, so another employee's row for the same bank user keeps its value.
                    updateqry = "update accconbankuserdtl set privileges=" + Privilegecode + " where Bankid=" + Input_Json.bankId + " and Corpid='" + SqlText(Input_Json.corpId) + "' and userid='" + SqlText(Input_Json.userId) + "' and aliasid='" + SqlText(Input_Json.aliasId) + "' and emp_id=" + Empid + "";
                    BankIntegrationsClass.sm.ExecuteStmts(updateqry, "trac");
                    this.Dispatcher.Invoke(() =>
                    {
                        Window.GetWindow(Parent).Close();
                    }, DispatcherPriority.Send);

                    BankIntegrationsClass.ProcessSmartMsgBox("Registration", "User Details Updated Successfully", 1, "");
                }
                // Reads the Tag again after either branch so the dashboard reopens for the same
                // bank and base product.
                item = (RegistrationParams)(sender as Button).Tag;
                RDP.bankId = item.bankId;
                RDP.baseProduct = item.baseProduct;
                this.Dispatcher.Invoke(() =>
                {
                    Window.GetWindow(Parent).Close();
                }, DispatcherPriority.Send);
                BankIntegrationsClass.ProcessRegistrationDashboard(RDP);
            }
            catch (Exception ex)
            {
                // Forcing code 400 means the message box below always gets icon flag 0 for errors.
                Incoming_Json.code = "400";
                Incoming_Json.message = ex.Message;
                Incoming_Json.success = "false";
                BankIntegrationsClass.ProcessSmartMsgBox("Registration", Incoming_Json.message.ToString(), Incoming_Json.code == "200" ? 1 : 0, "");

            }
        }
        private bool CheckMandatoryFields(string BankCorpId, string BankUserid, string BankAccNo, string BankIFSCCode)
        {
            // Only empty strings count as missing; whitespace-only input passes.
            if (BankCorpId != "" && BankUserid != "" && BankAccNo != "" && BankIFSCCode != "")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Encodes the two flags as a two-bit number: the first flag is worth 2 and the second 1,
        /// so both set gives 3 and neither gives 0.
        /// </summary>
        private int GetPrivilegeCode(bool FirstValue, bool SecondValue)
        {
            int Privilegecode = 0;

            if (FirstValue == false && SecondValue == false)
                Privilegecode = 0;
            else if (FirstValue == false && SecondValue == true)
                Privilegecode = 1;
            else if (FirstValue == true && SecondValue == false)
                Privilegecode = 2;
            else if (FirstValue == true && SecondValue == true)
                Privilegecode = 3;

            return Privilegecode;
        }
        private string GetEmpId(string Empname)
        {
            // Maps the typed employee user id to an active employee id; the caller rejects an
            // empty or null result as no available license.
            string qry = "select top 1 rem_emp_id from rsm_employee_master where rem_active='A'  and REM_EMP_USERID='" + SqlText(Empname) + "'";
            return BankIntegrationsClass.sm.fetchData(qry, "trac");
        }

        private string GetBankLedgercode(string BankName)
        {
            // Takes the first ledger in the same bank group whose name matches exactly; the code
            // is parsed with Convert.ToInt32 by the insert and duplicate checks.
            string qry = "select top 1 ledgercode from accledgermaster acl join accgroupmaster acg on acl.groupcode = acg.groupcode and acl.ledgername='" + SqlText(BankName) + "' where secondarylvl_basegroupcode in (12)";
            return BankIntegrationsClass.sm.fetchData(qry, "trac");
        }

        /// <summary>
        /// Sets the registration state for rows matching bank, corporate id and URN, converting the
        /// state text to an integer first so a non-numeric state is reported as the exception
        /// message instead of "success".
        /// </summary>
        public string UpdateRegistrationDetails(int Bankid, string Corpid, string Userid, string urn, string Registration_state)
        {
            
            string result;
            try
            {
                string qry;

                qry = "update accconbankuserdtl set Registration_state=" + Convert.ToInt32(Registration_state) + " where Bankid=" + Bankid + " and Corpid='" + SqlText(Corpid) + "' and urn='" + SqlText(urn) + "'";
                BankIntegrationsClass.sm.ExecuteStmts(qry, "trac");
                result = "success";
            }
            catch (Exception ex)
            {
                
                result = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// Returns "success" or an error message instead of throwing, and the caller turns any
        /// non-success text into an exception.
        /// </summary>
        private string InsertNewRegistrationDetails(int Bankid, string Corpid, string Userid, string Aliasid, string urn, string Bankledgercode, string BankAccNo, string IFSC, string emp_id, int privileges, string Registration_state = "1")
        {
            string result;
            try
            {

                // Fetches all user-to-ledger mapping pairs and filters them in memory, so the
                // duplicate check reads the whole joined table on each insert.
                string ExistQry = "select acbu.bankid,acbu.corpid,acbu.userid,emp_id,urn,bankledgercode from accconbankuserdtl acbu join accconbankledgermapping acbl on acbu.bankid=acbl.bankid and acbu.corpid=acbl.corpid and acbu.userid=acbl.userid ";
                DataTable ExistDtTl = BankIntegrationsClass.sm.fetchDataTable(ExistQry, "trac");
                int Cnt = ExistDtTl.Rows.Count;
                if (Cnt > 0)
                {
                    for (int iCnt = 0; iCnt < Cnt; iCnt++)
                    {
                        // A registration is a duplicate when bank, corporate id, user id and
                        // employee match an existing row and either the URN or the bank ledger
                        // code also matches.
                        if ((Convert.ToInt32(ExistDtTl.Rows[iCnt][0]) == Bankid && ExistDtTl.Rows[iCnt][1].ToString() == Corpid && ExistDtTl.Rows[iCnt][2].ToString() == Userid && Convert.ToInt32(ExistDtTl.Rows[iCnt][3]) == Convert.ToInt32(emp_id) && ExistDtTl.Rows[iCnt][4].ToString() == urn) ||
                            (Convert.ToInt32(ExistDtTl.Rows[iCnt][0]) == Bankid && ExistDtTl.Rows[iCnt][1].ToString() == Corpid && ExistDtTl.Rows[iCnt][2].ToString() == Userid && Convert.ToInt32(ExistDtTl.Rows[iCnt][5]) == Convert.ToInt32(Bankledgercode) && Convert.ToInt32(ExistDtTl.Rows[iCnt][3]) == Convert.ToInt32(emp_id)))
                        {
                            throw new ArgumentException("The Registration Details already exist. Make sure that the details entered are correct.");
                        }
                    }
                }

                string query;
                // The bank name is read first because the beneficiary row below stores it as text.
                string bankname = BankIntegrationsClass.sm.fetchData("select bankname from accconnectedbanks where bankid=" + Bankid + "", "trac");
                // The three inserts run as separate statements in this order: user detail, ledger
                // mapping, then beneficiary.
                query = "insert into accconbankuserdtl(Bankid,corpid,userid,aliasid,urn,emp_id,registration_state,privileges) values(" + Bankid + ",'" + SqlText(Corpid) + "','" + SqlText(Userid) + "','" + SqlText(Aliasid) + "','" + SqlText(urn) + "'," + Convert.ToInt32(emp_id) + "," + Convert.ToUInt32(Registration_state) + "," + privileges + ")";
                BankIntegrationsClass.sm.ExecuteStmts(query, "trac");

                query = "insert into accconbankledgermapping (bankid,corpid,userid,aliasid,bankledgercode,Accountno,IFSCCode) " +
                    "values(" + Bankid + ",'" + SqlText(Corpid) + "','" + SqlText(Userid) + "','" + SqlText(Aliasid) + "'," + Convert.ToInt32(Bankledgercode) + ",'" + SqlText(BankAccNo) + "','" + SqlText(IFSC) + "')";
                BankIntegrationsClass.sm.ExecuteStmts(query, "trac");

                // Adds a beneficiary row for the ledger, with an empty branch name, a fixed
                // savings account type, beneficiary code 0 and the alias id as the holder name.
                query = "insert into ACCLEDGER_BENEFICIARY (ledgercode,accountno,BankName,branchname,IFSCCODE,accounttype,bencode,ACHolderName) " +
                    "values (" + Convert.ToInt32(Bankledgercode) + ",'" + SqlText(BankAccNo) + "','" + SqlText(bankname) + "','','" + SqlText(IFSC) + "','Savings Account',0,'" + SqlText(Aliasid) + "')";
                BankIntegrationsClass.sm.ExecuteStmts(query, "trac");
                result = "success";
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Returns the stored registration state as text: the first query matches on corporate id,
        /// user id, URN, account number, IFSC and employee, and isnull turns a null state into "0".
        /// </summary>
        private string CheckDataAlreadyExist(string Corpid, string userid, string urn, string AccNo, string IFSC,string BankLedgerName, int empid)
        {
            string reg_state;
            try
            {
                string qry = "select isnull(acbd.registration_state,0) from accconbankuserdtl acbd join accconbankledgermapping acbl on acbd.bankid=acbl.bankid and acbd.corpid=acbl.corpid and acbd.userid=ACBL.userid where acbd.Corpid='" + SqlText(Corpid) + "' and acbd.userid='" + SqlText(userid) + "' and acbd.urn='"+SqlText(urn)+ "' and acbl.accountno='" + SqlText(AccNo) + "' and acbl.IFSCcode ='" + SqlText(IFSC) + "' and acbd.emp_id=" + empid + " ";
                reg_state = BankIntegrationsClass.sm.fetchData(qry, "trac");
                // A "0" result triggers a second lookup by bank ledger name in place of account,
                // IFSC and employee, so a row whose only shared detail is the ledger can still
                // return its real state.
                if (reg_state == "0")
                {
                    qry = "select isnull(acbd.registration_state,0) from accconbankuserdtl acbd join accconbankledgermapping acbl on acbd.bankid=acbl.bankid and acbd.corpid=acbl.corpid and acbd.userid=ACBL.userid join accledgermaster acl on acl.ledgercode=acbl.bankledgercode where acbd.Corpid='" + SqlText(Corpid) + "' and acbd.userid='" + SqlText(userid) + "' and acbd.urn='" + SqlText(urn) + "' and acl.ledgername='" + SqlText(BankLedgerName) + "'";
                    reg_state = BankIntegrationsClass.sm.fetchData(qry, "trac");
                }

            }
            catch (Exception)
            {              
                // Any query failure is reported as state "0", which in the register handler leads
                // to the bank API being called.
                reg_state = "0";
            }
            return reg_state;
        }
        private string GenerateUrn(int bankid, string corpId, string userId, string empId)
        {
            string urn;
            try
            {
                // Reuses the URN already stored for this corporate and user id pair so repeat
                // registrations keep the same value.
                string qry = "select urn from accconbankuserdtl where corpid='" + SqlText(corpId) + "' and userid ='" + SqlText(userId) + "'";
                urn = BankIntegrationsClass.sm.fetchData(qry, "trac");
                if (urn == null)
                {
                    qry = "select top 1 msm_customerid from med_shop_mast ";
                    var customerid = BankIntegrationsClass.sm.fetchData(qry, "base");
                    // A new URN is "G", then the first customer id from the base database, then
                    // the user id, e.g. customer id "C1" and user "abc" give "GC1abc".
                    urn = ("G" + customerid + userId);
                }
            }
            catch (Exception ex)
            {
                // Failure yields an empty URN, which the callers still use in their queries and
                // API input.
                urn = "";
            }
            return urn;
        }
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, e.g.
            // O'Neil becomes O''Neil; null is returned unchanged.
            return value == null ? null : value.Replace("'", "''");
        }
        private void txtBankCorpId_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Services services = new Services();
            // Marks the key handled, which blocks it, unless Services classes it as a letter,
            // digit or action key.
            e.Handled = (!services.IsAlphaKey(e.Key) && !services.IsActionKey(e.Key) && !services.IsNumberKey(e.Key));
            // Enter moves focus along the form: corporate id, user id, alias id, account number,
            // IFSC, then the register button.
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                txtBankUserId.Focus();
            }
        }

        private void txtBankUserId_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Services services = new Services();
            e.Handled = (!services.IsAlphaKey(e.Key) && !services.IsActionKey(e.Key) && !services.IsNumberKey(e.Key));
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                txtBankAliasId.Focus();
            }
        }

        private void txtBankAliasId_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Services services = new Services();
            e.Handled = (!services.IsAlphaKey(e.Key) && !services.IsActionKey(e.Key) && !services.IsNumberKey(e.Key));
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                txtAccountNo.Focus();
            }
        }

        private void txtAccountNo_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Services services = new Services();
            e.Handled = (!services.IsAlphaKey(e.Key) && !services.IsActionKey(e.Key) && !services.IsNumberKey(e.Key));
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                txtIfscCode.Focus();
            }
        }

        private void txtIfscCode_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Services services = new Services();
            e.Handled = (!services.IsAlphaKey(e.Key) && !services.IsActionKey(e.Key) && !services.IsNumberKey(e.Key));
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                btnRegister.Focus();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RegDashbrdParams RDP = new RegDashbrdParams();
            RegistrationParams item = new RegistrationParams();
            Errorhandler Errorlog = new Errorhandler();
            try
            {
                // Uses the same Tag contract as the register button, so the dashboard reopens for
                // the bank and base product this page was opened for.
                item = (RegistrationParams)(sender as Button).Tag;
                RDP.bankId = item.bankId;
                RDP.baseProduct = item.baseProduct;
                this.Dispatcher.Invoke(() =>
                {
                    Window.GetWindow(Parent).Close();
                }, DispatcherPriority.Send);
                BankIntegrationsClass.ProcessRegistrationDashboard(RDP);
            }
            catch (Exception ex)
            {
                // Errors are only logged here, so a failed cancel leaves the window open without a
                // message to the user.
                Errorlog.WriteErrordata(ex.Message, "", "400", "");
            }
        }

      
     
    }
}
