/*
 * Shows, for the bank chosen in a combo box, which employees hold the add-on licence and each
 * one's bank registrations, and lets the user add, edit, delete or de-register those
 * registrations. A RegDashbrdParams object is kept in cmdOk.Tag and read back by cmdOk_Click and
 * btnAddUserDtl_Click. Loading runs from cmdOk_Click (a null sender means a call from code) to
 * ProcessRegistrationLoad, which refreshes registration status and then fills the licence label,
 * the licence store link and the user grid. The edit and delete handlers parse a JSON object from
 * the clicked button's Tag, whose keys match the object built in GetMappedBankingDtl. Handlers
 * that hand off to another screen first close the hosting window.
 */
using System;
using System.Linq;
using BankIntegrations.Model;
using System.Collections.ObjectModel;
using BankIntegrations.Utils;
using Newtonsoft.Json.Linq;
using bankintegrations;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Diagnostics;
using ConnectedBankingDataLayer;

namespace BankIntegrations
{
    /// <summary>
    /// Interaction logic for RegistrationDashBoard.xaml
    /// </summary>
    public partial class RegistrationDashBoard : UserControl
    {
        /// <summary>
        /// Shared Services instance used for property lookups such as the account-creation URL.
        /// </summary>
        Services services = new Services();
        /// <summary>
        /// Replaced with a new collection on each SetUserGridData call and then bound to listUsers
        /// as its items source.
        /// </summary>
        ObservableCollection<UserDetails> users;
        ObservableCollection<MappingDetails> map;
        JObject jo;
        /// <summary>
        /// Account-creation URL last read from Services for property id 1 and assigned to
        /// linkCreationURL.
        /// </summary>
        String url;
        /// <summary>
        /// Parameterless constructor: hides the user grid and fills the licence text and store link
        /// for the fixed code "732" before any bank is loaded.
        /// </summary>
        public RegistrationDashBoard()
        {
            InitializeComponent();
            // The add-on link handler is attached here; the other constructor does not attach it.
            linkAddonPage.RequestNavigate += linkAddonPage_RequestNavigate;
            this.grdUserList.Visibility = System.Windows.Visibility.Collapsed;
            SetLicenseCountData("732");
            SetLicensePageURL("732");
            url = services.GetPropertyValue(1, "AccountCreation");
            // The Uri constructor throws if the property value is not an absolute URI, and nothing
            // in this constructor catches it.
            this.linkCreationURL.NavigateUri = new Uri(url);
        }
        /// <summary>
        /// Keeps the caller's parameters on cmdOk.Tag so later handlers can read the bank id and
        /// base product back.
        /// </summary>
        public RegistrationDashBoard(RegDashbrdParams RDP)
        {
            InitializeComponent();
            this.grdUserList.Visibility = System.Windows.Visibility.Collapsed;
            this.cmdOk.Tag=RDP;
            if (RDP.bankId>0)
            {
                // The combo index is bankId minus one, so bank ids map to combo positions starting
                // at 1; for example, bankId 2 selects the second item.
                comboBankName.SelectedIndex = RDP.bankId-1;
                // A null sender makes cmdOk_Click read the parameters from cmdOk.Tag, so the grid
                // loads as soon as the control is built.
                cmdOk_Click(null,null);
            }
            else
            {
                // With no bank id, falls back to the same fixed-code licence setup as the
                // parameterless constructor.
                SetLicenseCountData("732");
                SetLicensePageURL("732");
                url = services.GetPropertyValue(1, "AccountCreation");
                this.linkCreationURL.NavigateUri = new Uri(url);
            }
        }
        /// <summary>
        /// Starts registration for the employee whose id is in the button's Tag, but only once at
        /// least one bank ledger exists.
        /// </summary>
        private void btnAddUserDtl_Click(object sender, RoutedEventArgs e)
        {
            Errorhandler eh = new Errorhandler();
            try
            {
                // fetchData returns the count as a string, so anything other than "0" counts as
                // having a bank ledger; only groups with SecondaryLvl_BaseGroupCode 12 are
                // counted.
                string BankLedgerCnt = BankIntegrationsClass.sm.fetchData("select count(0) from accledgermaster acl join accgroupmaster acg on acl.groupcode=acg.groupcode where acg.SecondaryLvl_BaseGroupCode=12", "trac");
                if (BankLedgerCnt != "0")
                {
                    RegistrationParams RP = new RegistrationParams();
                    RegDashbrdParams RDP = new RegDashbrdParams();
                    // With an empty Tag, RP keeps its defaults and the window stays open, but
                    // ProcessRegistration is still called.
                    String StrempID = Convert.ToString((sender as Button).Tag);
                    RDP = (RegDashbrdParams)cmdOk.Tag;
                    if (StrempID != "")
                    {
                        String StrEmpName = BankIntegrationsClass.sm.fetchData("select REM_EMP_USERID from rsm_employee_master where rem_emp_id=" + StrempID, "trac");
                        RP.empName = StrEmpName;
                        RP.bankId =RDP.bankId;
                        RP.baseProduct = RDP.baseProduct;
                        // Closes the hosting window synchronously at Send priority before the
                        // registration screen is opened.
                        this.Dispatcher.Invoke(() => { Window.GetWindow(this.Parent).Close(); }, System.Windows.Threading.DispatcherPriority.Send);
                    }
                    BankIntegrationsClass.ProcessRegistration(RP);
                }
                else
                {
                    BankIntegrationsClass.ProcessSmartMsgBox("Registration", "Bank Ledger is not available. Create a bank ledger in TRAC and then proceed.", 0, "");
                }
            }
            catch(Exception ee)
            {
                // Failures are only logged, with code "400", so the dashboard stays as it was.
                eh.WriteErrordata(ee.Message, "btnAddUserDtl_Click", "400", "");
            }
        }
        /// <summary>
        /// Reopens registration for an existing mapping, using the JSON stored on the button's Tag
        /// together with privileges read from the database.
        /// </summary>
        private void btnUserEdit_Click(object sender, RoutedEventArgs e)
        {
            RegistrationParams RP = new RegistrationParams();       
            RegDashbrdParams RDP = new RegDashbrdParams();
            Errorhandler eh = new Errorhandler();
            try
            {
                // Parsed as dynamic so each property read returns a JToken that converts to the
                // target field's type on assignment.
                dynamic jo = JObject.Parse(Convert.ToString((sender as Button).Tag));
                RP.bankId = jo.bankId;
                RP.corpId = jo.CorporateId;
                RP.userId = jo.UserId;
                RP.accountno = jo.AccountNo;
                RP.IFSC = jo.IFSC;
                RP.aliasId = jo.aliasId;
                RP.empName = jo.empname;
                RP.bankledgername = jo.BankLedgerName;
                RP.baseProduct = jo.baseProduct;
                 // Single quotes in each value are doubled so they stay inside the SQL string
                 // literal, and null is treated as empty; for example, O'Neil becomes O''Neil.
                 String sql = "select top 1 bankid,privileges from accconbankuserdtl acbu join rsm_employee_master rem on acbu.emp_id=REM_EMP_ID where corpid='" + (RP.corpId ?? "").Replace("'", "''") + "' and userid='" + (RP.userId ?? "").Replace("'", "''") + "' and REM_EMP_USERID='" + (RP.empName ?? "").Replace("'", "''") + "'";
                DataTable DtPrivileges = BankIntegrationsClass.sm.fetchDataTable(sql, "trac");
                // Privileges come from the second column of the first row; with no matching row,
                // Rows[0] throws, the catch logs it and the window stays open.
                RP.privileges = DtPrivileges.Rows[0][1].ToString();
                this.Dispatcher.Invoke(() => { Window.GetWindow(this.Parent).Close(); }, System.Windows.Threading.DispatcherPriority.Send);
                BankIntegrationsClass.ProcessRegistration(RP);
            }
            catch (Exception ee)
            {
                eh.WriteErrordata(ee.Message, "btnUserEdit_Click", "400", "");
            }
        }
        /// <summary>
        /// Closes the hosting window at Send priority; failures are logged.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Errorhandler eh = new Errorhandler();
            try
            {
                this.Dispatcher.Invoke(() => { Window.GetWindow(this.Parent).Close(); }, System.Windows.Threading.DispatcherPriority.Send);
            }
            catch (Exception ee)
            {
                eh.WriteErrordata(ee.Message, "btnClose_Click", "400", "");
            }
        }
        /// <summary>
        /// Minimises the window that hosts this control.
        /// </summary>
        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            Errorhandler eh = new Errorhandler();
            try
            {
                Window parentWin = Window.GetWindow(this.Parent);
                parentWin.WindowState = System.Windows.WindowState.Minimized;
            }
            catch (Exception ee)
            {
                eh.WriteErrordata(ee.Message, "", "400", "");
            }
        }
        /// <summary>
        /// Reads the base product from the clicked button's Tag, or from cmdOk.Tag when called from
        /// code with a null sender, and reloads the dashboard.
        /// </summary>
        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            Errorhandler eh = new Errorhandler();
            try
            {
                // Declared dynamic so baseProduct is resolved at run time from whatever object the
                // Tag holds.
                dynamic tgRDP;
                if (sender != null)
                    tgRDP = (sender as Button).Tag;
                else
                    tgRDP = cmdOk.Tag;

                String ParentBaseProduct = tgRDP.baseProduct;
                ProcessRegistrationLoad(ParentBaseProduct);
            }
            catch (Exception ee)
            {
                eh.WriteErrordata(ee.Message, "cmdOk_Click", "400", "");
            }
        }

        /// <summary>
        /// First puts the control in a waiting state (list and reload hidden, warning visible),
        /// then refreshes registration status through Services, and either fills the grid or shows
        /// an error with a reload button.
        /// </summary>
        private void ProcessRegistrationLoad(String BaseProduct)
        {
            Outputstatus ROP = new Outputstatus();
            Errorhandler eh = new Errorhandler();
            try
            {
                lblWarningMessage.FontSize = 24;
                listUsers.Visibility = System.Windows.Visibility.Collapsed;
                lblWarningMessage.Visibility = System.Windows.Visibility.Visible;
                ImgReload.Visibility = System.Windows.Visibility.Collapsed;
                btnReload.Visibility = System.Windows.Visibility.Collapsed;
                ROP = Services.UpdateRegistrationStatus(BaseProduct);
                // Only codes "504" and "400" count as failures; any other code goes on to load
                // data.
                if (ROP.code != "504" && ROP.code != "400")
                {
                    ComboBoxItem cmbbank = (ComboBoxItem)comboBankName.SelectedItem;
                    // Each combo item carries its bank id in Tag, and that id selects the licence
                    // code from accconnectedbanks.
                    string StrBankId = cmbbank.Tag.ToString();
                    string StrSkuCode = BankIntegrationsClass.sm.fetchData("select addonlicensecode from accconnectedbanks where bankid = " + StrBankId, "trac");
                    SetLicenseCountData(StrSkuCode);
                    SetLicensePageURL(StrSkuCode);
                    SetUserGridData(StrBankId, StrSkuCode, BaseProduct);
                }
                else
                {
                    listUsers.Visibility = System.Windows.Visibility.Collapsed;
                    // For "400" a fixed connection message is shown; for "504" the server's own
                    // message is shown.
                    lblWarningMessage.Text = ROP.code=="400"?"Unable to reach Connect Server.Please try again.":ROP.message;
                    lblWarningMessage.Visibility = System.Windows.Visibility.Visible;
                    lblWarningMessage.FontSize = 24;
                    ImgReload.Visibility = System.Windows.Visibility.Visible;
                    btnReload.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch (Exception ee)
            {
                eh.WriteErrordata(ee.Message, "cmdOk_Click", "400", "");
            }
        }

        /// <summary>
        /// Rebuilds the user list: one UserDetails per employee mapped to the licence code, each
        /// holding that employee's bank mappings for the given bank.
        /// </summary>
        public void SetUserGridData(string StrBankId, string StrSkuCode,String BaseProduct)
        {
            Errorhandler eh = new Errorhandler();
            try
            {
                url = services.GetPropertyValue(1, "AccountCreation");
                this.linkCreationURL.NavigateUri = new Uri(url);
                users = new ObservableCollection<UserDetails>();
                ObservableCollection<MappingDetails> map = new ObservableCollection<MappingDetails>();
                DataTable dt = new DataTable();
                // Employees are taken from the licence user mapping in the "base" store, joined to
                // the employee master on user_code.
                string Empsql = "select emp.REM_EMP_ID empid, emp.REM_EMP_USERID empname from med_addon_lic_user_dtl usermmap join RSM_EMPLOYEE_MASTER emp on usermmap.user_code = emp.REM_EMP_ID where prod_code = " + StrSkuCode;
                dt = BankIntegrationsClass.sm.fetchDataTable(Empsql,"base");
                if (dt.Rows.Count > 0) 
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        String empname = dr.Field<string>("empname");
                        String empid = dr["empid"].ToString();
                        // Runs one mapping query per employee, so the number of queries grows with
                        // the number of licensed employees.
                        map = GetMappedBankingDtl(StrBankId, empid, BaseProduct);
                        users.Add(new UserDetails() { Name = empname,UserId=Convert.ToInt64(empid), UserDtlData = map });
                    }
                    listUsers.Visibility = System.Windows.Visibility.Visible;
                    lblWarningMessage.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    // With no licensed employees, a warning and the reload image are shown; the
                    // empty collection is still bound below.
                    listUsers.Visibility = System.Windows.Visibility.Collapsed;
                    lblWarningMessage.Text = "You have not activated/purchased the license for Evvevo - Bank Integration.Activate and proceed.";
                    lblWarningMessage.Visibility = System.Windows.Visibility.Visible;
                    lblWarningMessage.FontSize = 24;
                    ImgReload.Visibility = System.Windows.Visibility.Visible;
                }
                listUsers.ItemsSource = users;
                // The grid container is made visible in both branches, so the warning appears
                // inside it.
                this.grdUserList.Visibility = System.Windows.Visibility.Visible;
            }
            catch (Exception ee)
            {
                eh.WriteErrordata(ee.Message, "", "400", "");
            }
        }

         /// <summary>
         /// Shows the number of unmapped licences: the decrypted licence total minus the active
         /// mappings. For example, 5 licences and 3 active mappings give "You have 2 unmapped
         /// license." Returns the total, not the difference.
         /// </summary>
         public long SetLicenseCountData(String StrSkuCode)
        {
            Errorhandler eh = new Errorhandler();
            long LicCount = 0;
            try
            {
                String StrEncryptedLic = Convert.ToString(BankIntegrationsClass.sm.fetchData("select addon_ncl from med_addon_lic_mast where addon_prod_code = " + StrSkuCode, "base"));
                string str = BankIntegrationsClass.sm.DecryptedBlowfishValue(StrEncryptedLic);
                // An empty decrypted value counts as zero; a value that is not numeric throws, and
                // the method then returns 0.
                LicCount = str == "" ? Convert.ToInt64(0) : Convert.ToInt64(str);
                long StrMappedLicCount = Convert.ToInt64(BankIntegrationsClass.sm.fetchData("select COUNT(*) from med_addon_lic_user_dtl where active = 1 and prod_code = " + StrSkuCode, "base"));
                lblLicenceInfo.Text = "You have " + (LicCount - StrMappedLicCount) + " unmapped license. Want to buy more license?";
            }
            catch (Exception ee)
            {
                eh.WriteErrordata(ee.Message, "", "400", "");
            }
            return LicCount;
        }

        /// <summary>
        /// Builds the licence store link from the default shop's licence number and product code,
        /// the given licence code, and a store base URL chosen by server.
        /// </summary>
        public void SetLicensePageURL(String StrSkuCode)
        {
            Services S = new Services();
            try
            {
                String StrRADLicNo = Convert.ToString(BankIntegrationsClass.sm.fetchData("SELECT TOP 1 MSM_RAD_LIC_NO FROM MED_SHOP_MAST WHERE MSM_DEFAULT = 1", "base"));
                string Strtemp, StrRAD, StrRadEnc;
                string StrProdcode = Convert.ToString(BankIntegrationsClass.sm.fetchData("SELECT TOP 1 MSM_PROD_CODE FROM MED_SHOP_MAST WHERE MSM_DEFAULT = 1", "base"));
                // The identity is the trimmed licence number with hyphens removed, followed by the
                // decrypted product code; StrRAD is its encrypted form.
                Strtemp = StrRADLicNo.Trim();
                Strtemp = Strtemp.Replace("-", "");
                Strtemp = Strtemp + BankIntegrationsClass.sm.FnDecryptImplementation(StrProdcode);
                StrRAD = Convert.ToString(BankIntegrationsClass.sm.GetEncryptedIdentityValue(Strtemp));
                String StrServerpath = Convert.ToString(BankIntegrationsClass.sm.GetServerPath());
                String StrPropURL;
                // Server paths containing "samtest" or "labtest" take the "Storetest" property;
                // all others take "Store".
                if (StrServerpath.Contains("samtest") || StrServerpath.Contains("labtest"))
                {
                    StrPropURL = S.GetPropertyValue(1, "Storetest");
                }
                else
                {
                    StrPropURL = S.GetPropertyValue(1, "Store");
                }
                // The page name is appended directly, so the property value must end with a
                // separator. For example, licence code 732 gives pfamily_code=732-01.0.
                StrPropURL = StrPropURL + "service_index.php?idendity=" + Strtemp + "&eidendity=" + StrRAD + "&pfamily_code=" + StrSkuCode + "-01.0";
                Uri ur = new Uri(StrPropURL);
                this.linkLicensePage.NavigateUri = ur;
            }
            catch (Exception ee)
            {
                // Unlike the other methods, errors here are shown in a message box rather than
                // logged.
                MessageBox.Show(ee.Message);
            }
        }

        /// <summary>
        /// Returns one MappingDetails per registered user id of the employee at the given bank,
        /// each carrying a JSON copy of its fields for the row buttons.
        /// </summary>
        public ObservableCollection<MappingDetails> GetMappedBankingDtl(String StrBankId, String EmpId,string BaseProduct)
        {
            Errorhandler eh = new Errorhandler();
            DataTable dtp = new DataTable();
            ObservableCollection<MappingDetails> map = new ObservableCollection<MappingDetails>();
            JObject jo;
            Services sv = new Services();
            try
            {
                // Joins user details to ledger mappings on bankid, corpid and userid, and orders
                // the rows by employee and then user id.
                dtp = BankIntegrationsClass.sm.fetchDataTable("select bank.bankname,emp.REM_EMP_USERID empname,acbd.emp_id,acbl.Accountno,acbl.IFSCcode,acl.ledgername,acl.ledgercode,acbd.registration_state regstate,acbd.emp_id empid,acbd.bankid,acbd.corpid,acbd.userid,acbd.aliasId,acbd.urn from accconbankuserdtl acbd join accconbankledgermapping acbl on acbd.bankid=acbl.bankid and acbd.corpid=acbl.corpid and acbd.userid=ACBL.userid join accledgermaster acl on acl.ledgercode=acbl.bankledgercode join accconnectedbanks bank on acbd.bankid = bank.bankid join RSM_EMPLOYEE_MASTER emp on acbd.emp_id = emp.REM_EMP_ID where bank.bankid = "+StrBankId+" and emp.REM_EMP_ID = "+EmpId+" order by emp.REM_EMP_ID,acbd.userid", "trac");
                // One JObject is reused for all rows; jo.ToString() takes a snapshot for each
                // MappingDetails, so later rows overwriting keys do not change earlier entries.
                jo = new JObject();
                // The bank id placed in the JSON comes from the combo selection, not from the row.
                ComboBoxItem cmbbank = (ComboBoxItem)comboBankName.SelectedItem;
                if (dtp != null)
                {
                    foreach (DataRow dr in dtp.Rows)
                    {
                        jo["BankLedgerName"] = dr.Field<string>("ledgername");
                        jo["CorporateId"] = dr.Field<string>("corpid");
                        jo["UserId"] = dr.Field<string>("userid");
                        // Unregistered rows are labelled "Delete" and all others "De-Register";
                        // btnUserDelete_Click branches on this text.
                        jo["txtDltDereg"] = Convert.ToInt64(dr["regstate"]) == (int)StatusCodes.Unregistered ? "Delete" : "De-Register";
                        jo["AccountNo"] = dr.Field<string>("Accountno");
                        jo["URN"] = dr.Field<string>("urn");
                        jo["IFSC"] = dr.Field<string>("IFSCcode");
                        jo["aliasId"] = dr.Field<string>("aliasId");
                        jo["empname"] = dr.Field<string>("empname");
                        jo["empid"] = dr.Field<Int32>("emp_id");
                        jo["bankId"] = Convert.ToInt16(cmbbank.Tag);
                        jo["baseProduct"] = BaseProduct;
                        // The account-creation link gets the row's user and organisation ids
                        // appended, but it is kept only for pending registrations; all other rows
                        // get an empty string.
                        string offerURL = sv.GetPropertyValue(Convert.ToInt32(jo["bankId"]), "AccountCreation") + "&USER_ID=" + dr.Field<string>("userid");
                        offerURL = offerURL + "&ORG_ID=" + dr.Field<string>("corpid");
                        offerURL = Convert.ToInt64(dr["regstate"]) == (int)StatusCodes.Pending?offerURL:"";
                        map.Add(new MappingDetails() { BankName = dr.Field<string>("bankname"), CorporateId = dr.Field<string>("corpid"), AccountNo = dr.Field<string>("Accountno"), empid = dr.Field<Int32>("empid"), IFSCCode = dr.Field<string>("IFSCcode"), UserId = dr.Field<string>("userid"), UserJSONData = jo.ToString(), StatusId = Convert.ToInt64(dr["regstate"].ToString()), BankLedger = dr.Field<string>("ledgername"), PromotionURL=offerURL, TxtDltDereg = Convert.ToInt64(dr["regstate"]) == (int)StatusCodes.Unregistered ? "Delete" : "De-Register" });
                    }
                }
            }
            catch (Exception ee)
            {
                eh.WriteErrordata(ee.Message, "", "400", "");
            }
            return map;
        }
        /// <summary>
        /// Reload repeats the cmdOk_Click path with a null sender, so the parameters come from
        /// cmdOk.Tag.
        /// </summary>
        private void ImgReload_Click(object sender, RoutedEventArgs e)
        {
            Errorhandler eh = new Errorhandler();
            try
            {
                cmdOk_Click(null, null);
            }
            catch (Exception ee)
            {
                eh.WriteErrordata(ee.Message, "", "400", "");
            }
        }

        /// <summary>
        /// Removes a mapping: rows labelled "Delete" are handled locally through ProcessBankStatus,
        /// and all others are sent to the de-registration API.
        /// </summary>
        private void btnUserDelete_Click(object sender, RoutedEventArgs e)
        {
            RegistrationPage registerpage = new RegistrationPage();
            InputData inputData = new InputData();
            Errorhandler eh = new Errorhandler();
            BankIntegrationsClass bc = new BankIntegrationsClass();
            BankStmtParams BI = new BankStmtParams();
            try
            {
                dynamic StrInputData = JObject.Parse(Convert.ToString((sender as Button).Tag));
                inputData.corpId = StrInputData.CorporateId;
                inputData.userId = StrInputData.UserId;
                inputData.urn = StrInputData.URN;
                inputData.apitype = APITypes.APIDeRegistration;
                inputData.bankId = StrInputData.bankId;
                inputData.BaseProduct = StrInputData.baseProduct;
                // This comparison must match the text produced in GetMappedBankingDtl, or every
                // row takes the API path.
                inputData.isdelete = StrInputData.txtDltDereg == "Delete" ? true : false;
                inputData.empId = StrInputData.empid;
                if (inputData.isdelete == true)
                {
                    BankIntegrationsClass.ProcessBankStatus(inputData, BI);
                    cmdOk_Click(null, null);
                }
                else
                {
                    dynamic APIResult = Services.APICall(inputData);
                    if (APIResult.code == "200")
                    {
                        // When the API returns "200", the local record is updated with state "0"
                        // and the grid is reloaded before the success message is shown.
                        registerpage.UpdateRegistrationDetails(inputData.bankId, StrInputData.CorporateId.ToString(), StrInputData.UserId.ToString(), StrInputData.URN.ToString(), "0");
                        cmdOk_Click(null, null);
                        BankIntegrationsClass.ProcessSmartMsgBox("De-Registration", "User Details deregistered Successfully", 1, "");
                    }
                    else
                    {
                        BankIntegrationsClass.ProcessSmartMsgBox("De-Registration", APIResult.message, 0, "");
                    }
                    // In the de-registration branch, registration status is refreshed whether the
                    // API call succeeded or failed.
                    Services.UpdateRegistrationStatus(inputData.BaseProduct);
                }
            }
            catch (Exception ee)
            {
                eh.WriteErrordata(ee.Message, "btnUserDelete_Click", "400", "");
            }
        }

        /// <summary>
        /// Passes the link's absolute URI to Process.Start and marks the event handled, so the
        /// Hyperlink does not navigate by itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Errorhandler eh = new Errorhandler();
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch (Exception ee)
            {
                eh.WriteErrordata(ee.Message, "Hyperlink_RequestNavigate", "400", "");
            }
        }

        /// <summary>
        /// Reads the parameters from the hyperlink's Tag, closes this window, opens add-on licence
        /// mapping for the bank, and then reopens the dashboard with the same parameters.
        /// </summary>
        private void linkAddonPage_RequestNavigate(object sender, System.Windows.RoutedEventArgs e)
        {
            RegDashbrdParams tgRDP = new RegDashbrdParams();
            Errorhandler eh = new Errorhandler();
            try
            {
                tgRDP = (RegDashbrdParams)(sender as Hyperlink).Tag;
                this.Dispatcher.Invoke(() => { Window.GetWindow(this.Parent).Close(); }, System.Windows.Threading.DispatcherPriority.Send);
                // A bank id of 0 is replaced with 1, so licence mapping always receives a positive
                // id.
                BankIntegrationsClass.sm.CallAddonLicenseForUserMapping(tgRDP.bankId == Convert.ToInt16(0) ? Convert.ToInt16(1) : Convert.ToInt16(tgRDP.bankId));
                BankIntegrationsClass.ProcessRegistrationDashboard(tgRDP);
            }
            catch (Exception ee)
            {
                eh.WriteErrordata(ee.Message, "", "400", "");
            }
        }
    }
}
