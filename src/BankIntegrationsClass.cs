/*
 * Runs connected-banking requests against an accounting database. PerformTransaction checks the
 * caller's registration state, then dispatches on the API type to bank calls and to WPF windows.
 * Each window is shown by a Show* method on its own STA thread, which a Process* launcher starts;
 * the launcher sets the shared volatile Notclosed flag to true, and the window thread clears it
 * once its dialog closes. Only ProcessBankStmt waits on that flag; ProcessBankStatus does its bank
 * work on the calling thread and aborts its progress window when done, and the other launchers
 * return a code "400" status right after starting their thread. The static sm field is set by
 * PerformTransaction and read by the static methods, so PerformTransaction must run first.
 */
using System;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BankIntegrations.UI;
using BankIntegrations.Model;
using bankintegrations;

namespace BankIntegrations
{
    /// <summary>
    /// Holds the shared static state and the request entry point; apart from PerformTransaction and
    /// OTPValue, its members are static.
    /// </summary>
    public class BankIntegrationsClass
    {
        /// <summary>
        /// Cross-thread flag: each Process* launcher sets it true before starting a window thread,
        /// and each Show* method sets it false once ShowDialog returns. Being volatile, it lets
        /// ProcessBankStmt's wait loop read the value written by the window thread instead of a
        /// cached copy.
        /// </summary>
        public static volatile bool Notclosed;
        public static bool IsUserMapClicked;
        /// <summary>
        /// Creating an instance also resets Notclosed to true, as the launchers do before opening a
        /// window.
        /// </summary>
        public BankIntegrationsClass()
        {
            Notclosed = true;
        }
        public string OTPValue;
        
        /// <summary>
        /// Replaced on every PerformTransaction call for the request's base product.
        /// </summary>
        public static ConnectedBankingDataLayer.ConnectedBankingDataLayer con;
        /// <summary>
        /// SQL helper for the tracking database named in the request. ProcessRegistration,
        /// ProcessBankStatus and the OTP error paths read it, so PerformTransaction must have set
        /// it before they run.
        /// </summary>
        public static Connection.SQLModel sm;

        /// <summary>
        /// Rebuilds the shared data objects, gates the request on registration, dispatches on
        /// Id.apitype, and turns any non-200 or thrown result into a failure status. Exceptions
        /// never leave this method; they are logged and returned as code "400".
        /// </summary>
        public  Model.Outputstatus PerformTransaction(Model.InputData Id)
        {
            var opstatus = new Model.Outputstatus();
            var bsr = new Model.BankStmtParams();
            var rdp = new Model.RegDashbrdParams();
            Services serv = new Services();
            Utils.Errorhandler Ehndlr = new Utils.Errorhandler();
            
            con = new ConnectedBankingDataLayer.ConnectedBankingDataLayer(Id.BaseProduct, false);
            sm = new Connection.SQLModel(Id.BaseProduct, Id.tracDBname);
                    
            try
            {
                // Work happens only when CheckDLLmismatch returns true for the caller's database
                // version; otherwise the blank Outputstatus created above is returned as is.
                if (serv.CheckDLLmismatch(Id.dbVersion))
                {
                    // Runs before the registration lookup below, so any state it changes is
                    // already in place when registration_state is read.
                    serv.DeRegisterUnmappedUsers(Id);
                    // A null registration_state counts as 0 through isnull. Unless the state
                    // equals StatusCodes.Registered, only registration and registration-status
                    // requests may go on. Single quotes in corpId and userId are doubled so they
                    // stay inside the SQL string literals.
                    if (Convert.ToInt32(sm.fetchData("select isnull(registration_state,0) from accconbankuserdtl where bankid=" + Id.bankId + " and corpId='" + (Id.corpId ?? "").Replace("'", "''") + "' and userid='" + (Id.userId ?? "").Replace("'", "''") + "' and emp_id=" + Id.empId ?? "", "trac")) != (int)StatusCodes.Registered &&
                            Id.apitype != APITypes.APIRegistration &&
                            Id.apitype != APITypes.APIRegistrationStatus)
                    {
                        // The message box runs on its own thread and returns at once, so the throw
                        // below goes ahead while the box is still open; the catch then converts it
                        // into a "400" status.
                        ProcessSmartMsgBox("Not a registered User", "APITYPE - " + Id.apitype + " - " + Id.userId + " is either deregistered or Employee Id: " +
                        Id.empId + " mapping details not found.", 0, "");
                        throw new ArgumentException("APITYPE-" + Id.apitype + " - " + Id.userId + "is either deregistered or Employee Id:" + Id.empId + " mapping details not found.");
                    }
                    // Each case leaves its result in opstatus for the code check after the switch;
                    // an apitype with no case keeps the blank status.
                    switch (Id.apitype)
                    {
                        //Load dashboard
                        case APITypes.APIRegistration:
                            rdp.bankId = Id.bankId;
                            rdp.baseProduct = Id.BaseProduct;
                            // ProcessRegistrationDashboard returns code "400" right after starting
                            // its window thread, so this path reaches the check after the switch
                            // with a non-200 code.
                            opstatus = ProcessRegistrationDashboard(rdp);

                            break;

                        case APITypes.APIDeRegistration:  //Deregistartion
                            // Deregistration, registration status, transaction status and balance
                            // all go through ProcessBankStatus, which shows a progress window
                            // while it calls the bank.
                            opstatus = ProcessBankStatus(Id, bsr);
                            break;

                        case APITypes.APIRegistrationStatus: //User Registration
                            opstatus = ProcessBankStatus(Id, bsr);
                            break;

                        case APITypes.APIOtpGeneration: //Process OTP: Validation of User - Registration with security device

                            // msqm_tran_slno for OTPINIT works as a lock, where 0 means no OTP is
                            // in progress. When it reads 0, the lock is set to 1 before the bank
                            // call; any other value means another OTP is pending, and the request
                            // is refused with a message box.
                            if (Convert.ToInt32(sm.fetchData("select isnull(msqm_tran_slno, 0) from med_seq_mast where msqm_tran_type = 'OTPINIT'", "trac")) == 0)
                            {
                                // Tells a missing OTPINIT row apart from one that holds 0. The row
                                // is inserted only when the count is 0 and updated otherwise, so
                                // this code never creates a second row.
                                if (Convert.ToInt32(sm.fetchData("select count(0) from med_seq_mast where msqm_tran_type = 'OTPINIT'", "trac")) == 0)
                                {
                                    sm.ExecuteStmts("insert into med_seq_mast(msqm_tran_slno, msqm_tran_date, msqm_tran_tag, msqm_tran_type) values(1, getdate(), 'A', 'OTPINIT')", "trac");
                                }
                                else
                                {
                                    sm.ExecuteStmts("update med_seq_mast set msqm_tran_slno = 1 where msqm_tran_type = 'OTPINIT'", "trac");
                                }

                                // The lock is already taken at this point. ProcessOTP and ShowOTP
                                // put it back to 0 if opening the OTP window throws.
                                opstatus = Services.APICall(Id);
                                if (opstatus.code == "200")
                                {
                                    // Shown as the hint text on the OTP window.
                                    Id.OTPDesc = "If OTP is entered wrongly,transaction will fail and you have to reinitiate again.";
                                    // ProcessOTP returns "400" immediately after opening the
                                    // window, so the request ends as a failure status while the
                                    // OTP window stays open.
                                    opstatus = ProcessOTP(Id);
                                }
                                else
                                    ProcessSmartMsgBox("OTP Initiation", "OTP Initiation failed - " + opstatus.message ?? "", 0, "");
                            }
                            else
                                ProcessSmartMsgBox("OTP Initiation", "OTP cannot be initiated as already another OTP is initiated for a transaction.", 0, "");
                            break;

                        case APITypes.APITransactionInitiation: //Process payment transaction status
                            // Transaction initiation calls the bank directly, without a progress
                            // window.
                            opstatus = Services.APICall(Id);
                            break;

                        case APITypes.APITransactionStatus: //Process payment transaction status
                            opstatus = ProcessBankStatus(Id, bsr);
                            break;

                        case APITypes.APIBalanceStatus: //Ledger Balance
                            opstatus = ProcessBankStatus(Id, bsr);
                            break;

                        case APITypes.APIBankStatement: //Ledger Statement    
                            // Only these four fields are copied into BankStmtParams.
                            // ProcessBankStmt then blocks until the statement window closes.
                            bsr.bankId = Id.bankId;
                            bsr.baseProduct = Id.BaseProduct;
                            bsr.empId = Id.empId;
                            bsr.bankLedgercode = Id.bankLedgercode;

                            opstatus = ProcessBankStmt(bsr);
                            break;

                    }
                                        
                    // Any code other than "200", including the "400" the window launchers return,
                    // is thrown so the catch below logs it and reports it as a failure.
                    if (opstatus.code != "200")
                    {
                        throw new ArgumentException("APITYPE-" + Id.apitype + " - " + opstatus.message);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message of any exception becomes the returned status, with code "400" and
                // success "failure", and is also written to the error log under
                // PerformTransaction.
                opstatus = Ehndlr.ErrorJson(ex.Message, "400", "failure");
                Ehndlr.WriteErrordata(ex.Message, "PerformTransaction", "400", "");
            }

            return opstatus;
        }

        /// <summary>
        /// Opens the OTP entry window on a separate STA thread, since WPF windows need one, and
        /// returns without waiting. The returned status is always code "400" with "otp window is
        /// closed", whatever happens in the window.
        /// </summary>
        public static Model.Outputstatus ProcessOTP(Model.InputData Id)
        {
            var opstatus = new Model.Outputstatus();
            BankIntegrationsClass bankintclass = new BankIntegrationsClass() ;
            OTPForm resendotpwin = new OTPForm();
            Utils.Errorhandler Ehndlr = new Utils.Errorhandler();
            try
            {
                Notclosed = true;
                Thread fetchotpthrd = new Thread(ShowOTP);
                fetchotpthrd.SetApartmentState(ApartmentState.STA);
                fetchotpthrd.Start(Id);
            }
            catch (Exception ex)
            {
                // Starting the thread failed, so the OTPINIT lock is reset to 0 and a later OTP
                // request is not refused.
                sm.ExecuteStmts("update med_seq_mast set msqm_tran_slno = 0 where msqm_tran_type = 'OTPINIT'", "trac");

                Ehndlr.WriteErrordata(ex.Message, "ProcessOTP", "400", "");
            }
            opstatus.code = "400";
            opstatus.message = "otp window is closed";
            opstatus.success = "failure";
            return opstatus;
        }

        /// <summary>
        /// Opens the statement download window on an STA thread and, unlike the other launchers,
        /// waits for it. It then always returns code "400" with "Cancelled Bank Statement
        /// Download".
        /// </summary>
        public static Model.Outputstatus ProcessBankStmt(BankIntegrations.Model.BankStmtParams BSR)
        {
            Model.Outputstatus opstatus = new Model.Outputstatus();
            Utils.Errorhandler Ehndlr = new Utils.Errorhandler();

            try
            {
                Notclosed = true;
                Thread fetchbankstmt = new Thread(ShowBankStmt);
                fetchbankstmt.SetApartmentState(ApartmentState.STA);
                fetchbankstmt.Start(BSR);

                // Blocks the calling thread. Notclosed was set true just above, so the loop exits
                // only when ShowBankStmt writes false, which it does both after the dialog closes
                // and when it fails.
                do
                {

                } while (Notclosed);
            }
            catch (Exception ex)
            {
                Ehndlr.WriteErrordata(ex.Message, "ProcessOTP", "400", "");
            }

            opstatus.code = "400";
            opstatus.message = "Cancelled Bank Statement Download";
            opstatus.success = "failure";
            return opstatus;
        }

        /// <summary>
        /// Opens the registration form on an STA thread with the given parameters and returns code
        /// "400" "Registration window is closed" without waiting.
        /// </summary>
        public static Model.Outputstatus ProcessRegistration(Model.RegistrationParams PR)
        {
            Model.Outputstatus opstatus = new Model.Outputstatus();
            Utils.Errorhandler Ehndlr = new Utils.Errorhandler();

            try
            {
                Notclosed = true;
                Thread fetchregistration = new Thread(ShowRegistration);
                sm.fetchDataTable("select ledgername,ledgercode from accledgermaster acl join accgroupmaster acg on acl.groupcode=acg.groupcode where secondarylvl_basegroupcode in (12)","trac");
                fetchregistration.SetApartmentState(ApartmentState.STA);
                fetchregistration.Start(PR);
            }
            catch (Exception ex)
            {
                Ehndlr.WriteErrordata(ex.Message, "ProcessRegistration", "400", "");
            }

            opstatus.code = "400";
            opstatus.message = "Registration window is closed";
            opstatus.success = "failure";
            return opstatus;
        }

        /// <summary>
        /// Packs header, body, image type and video link into MessageBoxParams and shows them on an
        /// STA thread, returning "400" straight away, so callers go on while the box is on screen.
        /// </summary>
        public static Model.Outputstatus ProcessSmartMsgBox(string Header, string Content, int Imagetype,string VideoLink = "")
        {
            Model.Outputstatus opstatus = new Model.Outputstatus();
            Model.MessageBoxParams mbp = new Model.MessageBoxParams();
            Utils.Errorhandler Ehndlr = new Utils.Errorhandler();

            try
            {
                Notclosed = true;
                Thread fetchmsgbox = new Thread(ShowSmartMsgBox);
                mbp.Header = Header;
                mbp.Content = Content;
                mbp.imageType = Imagetype;
                mbp.videoLink = VideoLink;
                fetchmsgbox.SetApartmentState(ApartmentState.STA);
                fetchmsgbox.Start(mbp);
            }
            catch (Exception ex)
            {
                Ehndlr.WriteErrordata(ex.Message, "ProcessSmartMsgBox", "400", "");
            }

            opstatus.code = "400";
            opstatus.message = "Smart Message window is closed";
            opstatus.success = "failure";
            return opstatus;
        }

        /// <summary>
        /// Thread body for the registration form: it builds a borderless, transparent, centred
        /// window 400 wide and 500 high around RegistrationPage, fills it from the
        /// RegistrationParams passed to Thread.Start, and blocks in ShowDialog until the window
        /// closes.
        /// </summary>
        public static void ShowRegistration(object dfltData)
        {
            RegistrationPage registerpage = new RegistrationPage();
            Model.RegistrationParams PR = new Model.RegistrationParams();
            Utils.Errorhandler Ehndlr = new Utils.Errorhandler();

            try
            {
                // The start object must be RegistrationParams; any other type throws here and is
                // only logged, so no window appears.
                PR = (Model.RegistrationParams)dfltData;

                Window regwindow = new Window
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    AllowsTransparency = true,
                    WindowStyle = WindowStyle.None,
                    Background = Brushes.Transparent,
                    Title = "Connected Banking Integration",
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.Manual,
                    Content = registerpage,
                    Height = 500,
                    Width = 400,
                    Focusable = true,
                };

                // The Register and Cancel buttons carry the parameters in Tag.
                registerpage.btnRegister.Tag = PR;
                registerpage.ListEmpName.Text = PR.empName;
                registerpage.txtBankCorpId.Text = PR.corpId;
                registerpage.txtBankUserId.Text = PR.userId;
                registerpage.txtBankAliasId.Text = PR.aliasId;
                registerpage.txtAccountNo.Text = PR.accountno;
                registerpage.txtIfscCode.Text = PR.IFSC;
                registerpage.listBankLedger.Text = PR.bankledgername;
                // privileges drives two checkboxes: "1" checks chkPayment only, "2" checks
                // chkAutoBrs only, and "3" checks both. Any other value, including null, leaves
                // both unchecked.
                registerpage.chkPayment.IsChecked = PR.privileges == "1" || PR.privileges == "3" ? true : false;
                registerpage.chkAutoBrs.IsChecked = PR.privileges == "2" || PR.privileges == "3" ? true : false;
                registerpage.ListEmpName.IsEnabled = false;
                // Corp, user and alias ids are editable only when the parameters left them empty,
                // so values already set are shown read-only.
                registerpage.txtBankCorpId.IsEnabled = registerpage.txtBankCorpId.Text == "" ? true : false;
                registerpage.txtBankUserId.IsEnabled = registerpage.txtBankUserId.Text == "" ? true : false;
                registerpage.txtBankAliasId.IsEnabled = registerpage.txtBankAliasId.Text == "" ? true : false;
                registerpage.txtAccountNo.IsEnabled = true;
                registerpage.txtIfscCode.IsEnabled = true;
                registerpage.listBankLedger.IsEnabled = true;
                registerpage.btnCancel.Tag = PR;

                registerpage.btnRegister.Tag = PR;
                regwindow.Activate();
                regwindow.Focus();
                // ShowDialog runs this thread's own dispatcher loop and returns only when the
                // window closes, and only then is Notclosed cleared.
                regwindow.ShowDialog();
                Notclosed = false;
            }
            catch (Exception ex)
            {
                Ehndlr.WriteErrordata(ex.Message, "ShowRegistration", "400", "");
            }
        }


        /// <summary>
        /// Thread body for the message box: it shows a centred window 500 wide and 150 high with
        /// the header, content and video-link text from MessageBoxParams, and blocks in ShowDialog
        /// until it closes.
        /// </summary>
        public static void ShowSmartMsgBox(object mb)
        {
            UI.SmartMsgBox smartMsgBoxpage = new UI.SmartMsgBox();
            Model.MessageBoxParams MBP = new Model.MessageBoxParams();
            Utils.Errorhandler Ehndlr = new Utils.Errorhandler();
            try
            {
                MBP = (Model.MessageBoxParams)mb;

                Window regwindow = new Window
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    AllowsTransparency = true,
                    WindowStyle = WindowStyle.None,
                    Background = Brushes.Transparent,
                    Title = "Connected Banking Integration",
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.Manual,
                    Content = smartMsgBoxpage,
                    Height = 150,
                    Width = 500,
                    Focusable = true,
                };

                smartMsgBoxpage.lblContent.Text = MBP.Content;
                smartMsgBoxpage.lblHeader.Text = MBP.Header;
                smartMsgBoxpage.lblVideoLink.Text = MBP.videoLink;

                // An imageType of 1 picks the tick image; 2 and every other value pick the cross.
                switch (MBP.imageType)
                {
                    case 1:
                        smartMsgBoxpage.imgSuccess.Source = new BitmapImage(new Uri("../Resources/tick.jpg", UriKind.Relative));
                        break;
                    case 2:
                        smartMsgBoxpage.imgSuccess.Source = new BitmapImage(new Uri("../Resources/cross.jpg", UriKind.Relative));
                        break;
                    default:
                        smartMsgBoxpage.imgSuccess.Source = new BitmapImage(new Uri("../Resources/cross.jpg", UriKind.Relative));
                        break;
                }



                // Puts keyboard focus on the OK button before the dialog opens.
                smartMsgBoxpage.cmdOk.Focus();

                regwindow.Activate();
                regwindow.Focus();
                regwindow.ShowDialog();
                Notclosed = false;
            }
            catch (Exception ex)
            {
                Ehndlr.WriteErrordata(ex.Message, "ShowSmartMsgBox", "400", "");
            }
        }

        /// <summary>
        /// Thread body for the statement download: it shows a 300 by 300 DownloadEstmt window whose
        /// OK button carries the BankStmtParams in Tag, and blocks until the window closes.
        /// </summary>
        public static void ShowBankStmt(object mb)
        {
            DownloadEstmt BankEStmt= new DownloadEstmt();
            Model.BankStmtParams BSM = new Model.BankStmtParams();
            Utils.Errorhandler Ehndlr = new Utils.Errorhandler();
          
            try
            {
                BSM = (Model.BankStmtParams)mb;

                Window regwindow = new Window
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    AllowsTransparency = true,
                    WindowStyle = WindowStyle.None,
                    Background = Brushes.Transparent,
                    Title = "Connected Banking Integration",
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.Manual,
                    Content = BankEStmt,
                    Height = 300,
                    Width =300,
                    Focusable = true,
                };

                BankEStmt.cmdOk.Tag = BSM;

                regwindow.Activate();
                regwindow.Focus();
                regwindow.ShowDialog();
                // Clearing Notclosed here and in the catch below releases the wait loop in
                // ProcessBankStmt. The catch must clear it too, or that loop would keep running
                // after a failure.
                Notclosed = false;
            }
            catch (Exception ex)
            {
                Notclosed = false;
                Ehndlr.WriteErrordata(ex.Message, "ShowBankStmt", "400", "");
            }
        }

        /// <summary>
        /// Thread body for OTP entry: it shows a 400 by 220 OTPForm with the description text and
        /// blocks until the window closes.
        /// </summary>
        public static void ShowOTP(object mb)
        {
            OTPForm otpform = new OTPForm();
            Model.InputData Id = new Model.InputData();
            Utils.Errorhandler Ehndlr = new Utils.Errorhandler();

            try
            {
                Id = (Model.InputData)mb;

                Window regwindow = new Window
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    AllowsTransparency = true,
                    WindowStyle = WindowStyle.None,
                    Background = Brushes.Transparent,
                    Title = "Connected Banking Integration",
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.Manual,
                    Content = otpform,
                    Height = 220,
                    Width = 400,
                    Focusable = true,
                };

                otpform.lblResendOTPdesc.Text = Id.OTPDesc;
                // Keeps the full request data on the resend label's Tag.
                otpform.lblResend.Tag = Id;

                regwindow.Activate();
                regwindow.Focus();
                regwindow.ShowDialog();
                Notclosed = false;
            }
            catch (Exception ex)
            {
                // If the OTP window fails, the OTPINIT lock taken in PerformTransaction is
                // released so a new OTP can be initiated.
                sm.ExecuteStmts("update med_seq_mast set msqm_tran_slno = 0 where msqm_tran_type = 'OTPINIT'", "trac");
                Ehndlr.WriteErrordata(ex.Message, "ShowOTP", "400", "");
            }
        }





        /// <summary>
        /// Runs a bank request on the calling thread while a progress window on its own STA thread
        /// shows what is being fetched. Errors come back as a "400" status rather than as an
        /// exception.
        /// </summary>
        public static Model.Outputstatus ProcessBankStatus(Model.InputData Id, Model.BankStmtParams BSM)
        {
            Utils.Errorhandler Ehndlr = new Utils.Errorhandler();
            Model.Outputstatus opstatus = new Model.Outputstatus();
            Services serv = new Services();
            // Created before the try so that both the success path and the catch can reach it to
            // abort it.
            Thread fetchbankstatus = new Thread(ShowBankStatus);

            try
            {
                Notclosed = true;
                fetchbankstatus.SetApartmentState(ApartmentState.STA);
                // Picks the progress text before the thread starts, because ShowBankStatus reads
                // Id.lbldesc when it builds the window.
                switch (Id.apitype)
                {
                    case APITypes.APIRegistrationStatus:
                        Id.lbldesc = "Fetching Registration Status from Bank Server ... Please wait...";
                        break;
                    case APITypes.APITransactionInitiation:
                        Id.lbldesc = "Connecting to Bank Server ... Please wait...";
                        break;
                    case APITypes.APITransactionStatus:
                        Id.lbldesc = "Fetching Transaction Status from Bank Server ... Please wait...";
                        break;
                    case APITypes.APIBalanceStatus:
                        Id.lbldesc = "Fetching Bank Balance from Bank Server ... Please wait...";
                        break;
                    case APITypes.APIBankStatement:
                        Id.lbldesc = "Fetching Bank Statement from Bank Server ... Please wait...";
                        break;
                    default:
                        Id.lbldesc = "Fetching data from Bank Server ... Please wait...";
                        break;
                }
                fetchbankstatus.Start(Id);

                switch (Id.apitype)
                {
                    case APITypes.APIDeRegistration:  //Deregistartion
                        // With isdelete set, only the stored registration details are removed and
                        // opstatus keeps its blank value; otherwise the bank deregistration result
                        // is returned.
                        if (Id.isdelete == true)
                        {
                            serv.DeleteRegistrationDetails(Id);
                        }
                        else
                        {
                            opstatus = serv.DeRegistration(Id);
                        }
                        break;

                    case APITypes.APIRegistrationStatus: //User Registration

                        opstatus = Services.APICall(Id);

                        break;

                    case APITypes.APITransactionInitiation: //Process payment transaction status
                        opstatus = Services.ProcessTransaction(Id.otp);
                        break;
                    case APITypes.APITransactionStatus: //Process payment transaction status

                        // Selects vouchers that have both a uniqueid and a bulkid and whose
                        // trans_state is still open. A null trans_state counts as NOT PROCESSED
                        // and is excluded along with SUCCESS and CANCELLED. Each row brings the
                        // corp id, user id and bank id from the ledger mapping joined to the bank
                        // user table.
                        var SQLStmt = "select uniqueid,bulkid,acbl.corpId,acbl.userId,urn,acbl.bankid from AccVoucherBeneficiaryDtl avbd join accconbankledgermapping acbl on avbd.BankLedgerCode = acbl.bankledgercode join accconbankuserdtl acbu on acbu.corpid = acbl.corpid and acbu.userid = acbl.userid and acbu.bankid = acbl.bankid" + 
                                        " where isnull(avbd.uniqueid, '')<> ''" +
                                        " and isnull(bulkid,'')<> ''" +
                                        " and isnull(trans_state,'NOT PROCESSED') not in ('SUCCESS','CANCELLED','NOT PROCESSED') ";
                        DataTable dttransinfo = sm.fetchDataTable(SQLStmt, "trac");
                        // The counter is 1-based and each row is read at bulkcnt - 1. With 3 rows,
                        // the loop reads rows 0, 1 and 2, rewriting Id for each, and opstatus ends
                        // as the status of the third row; with no rows, it stays blank.
                        for (int bulkcnt = 1; bulkcnt <= dttransinfo.Rows.Count; bulkcnt++)
                        {
                            Id.uniqueId = dttransinfo.Rows[bulkcnt - 1][0].ToString();
                            Id.bulkId = dttransinfo.Rows[bulkcnt - 1][1].ToString();
                            Id.corpId = dttransinfo.Rows[bulkcnt - 1][2].ToString();
                            Id.userId = dttransinfo.Rows[bulkcnt - 1][3].ToString();
                            Id.urn = dttransinfo.Rows[bulkcnt - 1][4].ToString();
                            Id.bankId = Convert.ToInt32(dttransinfo.Rows[bulkcnt - 1][5]);

                            opstatus = Services.UpdateTransactionStatus(Id);
                        }
                        break;

                    case APITypes.APIBalanceStatus: //Ledger Balance
                        opstatus = Services.APICall(Id);
                        // Ledger balances are processed only after a "200" reply, and the returned
                        // status is the bank call's.
                        if (opstatus.code == "200")
                        {
                            serv.ProcessBalance();
                        }
                        break;

                    case APITypes.APIBankStatement: //Bank Statement 
                        opstatus = Services.APICall(Id);
                        if (opstatus.code == "200")
                        {
                            // The statement processing result replaces the bank call status. A
                            // non-200 result is thrown, so the catch logs it with the requested
                            // from-date.
                            opstatus = serv.ProcessBankData(BSM);
                            if (opstatus.code != "200")
                            {
                                throw new ArgumentException("Bank Statement download Error occurred while processing for date: " + Id.fromDate ?? "");
                            }
                        }
                        break;

                }
                // The progress window is dismissed by aborting its thread, in both the success
                // path and the catch, so it does not outlive the work.
                fetchbankstatus.Abort();
                return opstatus;
            }
            catch (Exception ex)
            {
                fetchbankstatus.Abort();
                Ehndlr.WriteErrordata(ex.Message, "ProcessBankStatus", "400", "");
                return Ehndlr.ErrorJson(ex.Message, "400", "failure");
            }
        }

        /// <summary>
        /// Thread body for the progress window: a 400 by 100 StatusPage showing Id.lbldesc, which
        /// stays on screen until the window closes or ProcessBankStatus aborts this thread.
        /// </summary>
        public static void ShowBankStatus(object mb)
        {
            UI.StatusPage statuspage = new UI.StatusPage();
            Model.InputData Id = new Model.InputData();
            Utils.Errorhandler Ehndlr = new Utils.Errorhandler();

            try
            {
                Id = (Model.InputData)mb;

                Window regwindow = new Window
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    AllowsTransparency = true,
                    WindowStyle = WindowStyle.None,
                    Background = Brushes.Transparent,
                    Title = "Connected Banking Integration",
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.Manual,
                    Content = statuspage,
                    Height = 100,
                    Width = 400,
                    Focusable = true,
                };

                statuspage.LblContent.Text = Id.lbldesc;
                regwindow.Activate();
                regwindow.Focus();
                regwindow.ShowDialog();
                Notclosed = false;
            }
            catch (Exception ex)
            {
                Ehndlr.WriteErrordata(ex.Message, "ShowBankStatus", "400", "");
            }
        }

        /// <summary>
        /// Opens the registration dashboard on an STA thread and returns code "400" "Registration
        /// Dashboard Window is closed" without waiting for it.
        /// </summary>
        public static Model.Outputstatus ProcessRegistrationDashboard(Model.RegDashbrdParams RDP)
        {
            Model.Outputstatus opstatus = new Model.Outputstatus();
            Utils.Errorhandler Ehndlr = new Utils.Errorhandler();
            
            try
            {
                Notclosed = true;
                Thread fetchdashboard = new Thread(ShowDashboard);
                fetchdashboard.SetApartmentState(ApartmentState.STA);
                fetchdashboard.Start(RDP);
            }
            catch (Exception ex)
            {
                Ehndlr.WriteErrordata(ex.Message, "ProcessRegistrationDashboard", "400", "");
            }

            opstatus.code = "400";
            opstatus.message = "Registration Dashboard Window is closed";
            opstatus.success = "failure";
            return opstatus;
        }

        /// <summary>
        /// Thread body for the dashboard: it builds RegistrationDashBoard from the parameters,
        /// shows it in a centred window 900 wide and 700 high, and blocks until the window closes.
        /// </summary>
        public static void ShowDashboard(object mb)
        {
            Model.RegDashbrdParams PR = (Model.RegDashbrdParams)mb;
            Utils.Errorhandler Ehndlr = new Utils.Errorhandler();
            
            try
            {
                RegistrationDashBoard dashboard = new RegistrationDashBoard(PR);

                Window regwindow = new Window
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    AllowsTransparency = true,
                    WindowStyle = WindowStyle.None,
                    Background = Brushes.Transparent,
                    Title = "Connected Banking Integration",
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.Manual,
                    Content = dashboard,
                    Height = 700,
                    Width = 900,
                    Focusable = true,
                };



                // The add-on link carries the dashboard parameters in Tag.
                dashboard.linkAddonPage.Tag = PR;
                regwindow.Activate();
                regwindow.Focus();
                regwindow.ShowDialog();
                Notclosed = false;
            }
            catch (Exception ex)
            {
                Ehndlr.WriteErrordata(ex.Message, "ShowDashboard", "400", "");
            }
        }

    }
}
