/*
 * A WPF user control that downloads bank statements for one chosen bank ledger, one day at a time.
 * The constructor fills the bank list from the ledger tables and sets the date pickers, with the
 * From date starting at the latest stored value date. cmdOk_Click turns both picker dates into
 * dd/MM/yyyy strings through formatdatestring, finds the ledger code by name with
 * GetBankLedgercode, and counts the days with ValidateFromDatetoDate. It checks that count against
 * a limit set for each bank, then calls ProcessBankStatus once per day and closes the hosting
 * window. Errors are logged through Errorhandler, and in the OK handler they are also shown in
 * lblWarningMessage.
 */
#pragma warning disable 1591

namespace BankIntegrations {
    
    
    /// <summary>
    /// DownloadEstmt
    /// </summary>
    public partial class DownloadEstmt : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// DownloadEstmt
        /// </summary>
        public DownloadEstmt() {
            string sqlstring;
            Utils.Errorhandler err = new Utils.Errorhandler();

            try
            {
                this.InitializeComponent();

                // Lists ledgers that have a row in the bank ledger mapping table and whose group
                // has secondarylvl_basegroupcode 12; column 0 is the name and column 1 the code.
                sqlstring = "select ledgername,ledgercode " + 
                            "from accledgermaster acl " +
                            "join accgroupmaster acg on acl.groupcode = acg.groupcode " +
                            "join accconbankledgermapping acbe on acbe.bankledgercode=acl.ledgercode " +
                            "where secondarylvl_basegroupcode in (12)";
                System.Data.DataTable dtbankname = BankIntegrationsClass.sm.fetchDataTable(sqlstring, "trac");
                int rowscount = dtbankname.Rows.Count;
                // With no rows, the list and both date pickers are left as the XAML sets them.
                if (rowscount > 0)
                {
                    listBankName.Items.Clear();
                    for (int barows = 0; barows < rowscount; barows++)
                    {
                        // Only the name goes into the list; the ledger code is looked up again by
                        // name in GetBankLedgercode when OK is pressed.
                        listBankName.Items.Add(dtbankname.Rows[barows][0].ToString());
                    }
                    DtpTodate.SelectedDate = System.DateTime.Now;
                    listBankName.SelectedValue = dtbankname.Rows[0][0].ToString();

                    // max() over an empty table still returns one row, holding DBNull, which is
                    // why the next line tests for DBNull and not just the row count.
                    sqlstring = "select max(valuedate) lastdwnlddate from accconbankestmt";
                    System.Data.DataTable dtlastdwnloaddate = BankIntegrationsClass.sm.fetchDataTable(sqlstring, "trac");
                    if (dtlastdwnloaddate.Rows.Count > 0 && dtlastdwnloaddate.Rows[0][0] != System.DBNull.Value)
                    {
                        lblDwnldDate.Text = System.Convert.ToDateTime(dtlastdwnloaddate.Rows[0][0]).ToString("MM/dd/yy");
                        // The download range starts on the last stored value date, so that day is
                        // fetched again, because the OK loop includes its first day.
                        DtpFromdate.SelectedDate = System.Convert.ToDateTime(dtlastdwnloaddate.Rows[0][0]);
                    }
                    else
                    {
                        // With no stored statements the range defaults to the 30 days before now,
                        // set through Text rather than SelectedDate.
                        DtpFromdate.Text = System.DateTime.Now.AddDays(-30).ToString();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A failure here is only logged, and the control still shows with whatever was
                // filled before the exception.
                err.WriteErrordata(ex.Message, "", "400", "");
            }
        }

        /// <summary>
        /// cmdOk_Click
        /// </summary>
        ///  <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void cmdOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Utils.Errorhandler err = new Utils.Errorhandler();
            Model.InputData inputdata = new Model.InputData();
            Model.Outputstatus status = new Model.Outputstatus();
            Model.BankStmtParams Params = new Model.BankStmtParams();
            bankintegrations.Services services = new bankintegrations.Services();

            try
            {
                // The button's Tag must hold a BankStmtParams; a wrong Tag or a sender that is not
                // a Button throws, and the catch below shows the message.
                Params = (Model.BankStmtParams)(sender as System.Windows.Controls.Button).Tag;
                // Picker text is parsed, written as invariant MM/dd/yy and handed to
                // formatdatestring, which returns dd/MM/yyyy, the format that
                // ValidateFromDatetoDate and the loop below parse.
                string fromdate = formatdatestring(System.Convert.ToDateTime(DtpFromdate.Text).ToString("MM/dd/yy", System.Globalization.CultureInfo.InvariantCulture));
                string todate = formatdatestring(System.Convert.ToDateTime(DtpTodate.Text).ToString("MM/dd/yy", System.Globalization.CultureInfo.InvariantCulture));
                string bankledgercode = GetBankLedgercode(listBankName.Text);

                // Get Declared Maximum Days of Download Statement Limit from Parameters
                int maxdays = System.Convert.ToInt32(services.GetPropertyValue(Params.bankId, "MaximumDayslimitBnkStmt"));
                // The result is negative when To is before From, and 0 when both are the same day.
                int days = ValidateFromDatetoDate(fromdate, todate);

                // The limit is checked before the sign, so a range that is too long is reported
                // even when it is also reversed.
                if(days <= maxdays)
                {
                    if (days >= 0)
                    {
                        string currentdate = fromdate;
                        System.DateTime dt = System.DateTime.ParseExact(currentdate, "dd/MM/yyyy", null);
                        // The loop is inclusive, so it makes days + 1 calls: the same day twice
                        // gives days 0 and one call, and a gap of 3 days gives four calls.
                        for (int i = 0; i <= days; i++)
                        {
                            // Each request covers a single day, sent as dd-MM-yyyy in both
                            // fromDate and toDate.
                            currentdate = dt.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture);
                            string selectstmt = "select top 1 acbl.bankid,acbl.corpid,acbl.userid,acbl.accountno,acbl.bankledgercode,acbu.urn from accconbankledgermapping acbl " +
                                                "join accconbankuserdtl acbu on acbl.bankid=acbu.bankid and acbu.userid=acbl.userid and acbu.corpid=acbl.corpid " +
                                                "where acbl.bankledgercode=" + System.Convert.ToInt32(bankledgercode);
                            System.Data.DataTable dt_bank_user_dtl = BankIntegrationsClass.sm.fetchDataTable(selectstmt, "trac");

                            // Rows[0] throws when the ledger has no mapping joined to user
                            // details, which ends the whole loop; the catch then leaves the window
                            // open with the error shown.
                            inputdata.bankId = System.Convert.ToInt32(dt_bank_user_dtl.Rows[0][0].ToString());
                            inputdata.apitype = Model.APITypes.APIBankStatement;
                            inputdata.BaseProduct = Params.baseProduct;
                            inputdata.corpId = dt_bank_user_dtl.Rows[0][1].ToString();
                            inputdata.userId = dt_bank_user_dtl.Rows[0][2].ToString();
                            inputdata.accountNo = dt_bank_user_dtl.Rows[0][3].ToString();
                            // Columns are read by position in the select order (0 bankid, 1
                            // corpid, 2 userid, 3 accountno, 5 urn).
                            inputdata.urn = dt_bank_user_dtl.Rows[0][5].ToString();
                            inputdata.fromDate = currentdate;
                            inputdata.toDate = currentdate;
                            Params.bankLedgercode = System.Convert.ToInt32(bankledgercode);
                            status = BankIntegrationsClass.ProcessBankStatus(inputdata, Params);
                            // Failures whose message contains "not exist for the account" (matched
                            // in lower case) are skipped without a prompt; other failures show a
                            // message box, and the loop still goes on to the next day.
                            if (status.code != "200" && status.message.ToLower().Contains("not exist for the account") == false)
                            {
                                // Error while Fetch Bank Status
                                BankIntegrationsClass.ProcessSmartMsgBox("Download E-Stmt", "Bank Statement Download Error occurred while processing for the date:" + currentdate + ". Error: " + status.message,0,"");
                            }
                            dt=dt.AddDays(1);
                        }
                        // The hosting window closes only after every day has been processed
                        // without an exception.
                        this.Dispatcher.Invoke(new System.Action(() => { System.Windows.Window.GetWindow(this.Parent).Close(); }), System.Windows.Threading.DispatcherPriority.Send);
                    } else
                    {
                       // Thrown so that the catch below logs the message and shows it in
                       // lblWarningMessage.
                       throw new System.ArgumentException("To Date is smaller than from date ");
                    }
                }
                else
                {
                    throw new System.ArgumentException("Maximum Download Limit exceeded.Limit is only " + maxdays + " days. ");
                }               
            }
            catch (System.Exception ex)
            {
                err.WriteErrordata(ex.Message, "BankStmt->cmdOk_Click", "400", "");
                lblWarningMessage.Text = ex.Message;
            }

        }

        /// <summary>
        /// Both strings must be dd/MM/yyyy; a null provider means the current culture. Both values
        /// parse to midnight, so TotalDays is a whole number.
        /// </summary>
        private int ValidateFromDatetoDate(string fromdate, string todate)
        {
            System.DateTime dtFrom  = System.DateTime.ParseExact(fromdate, "dd/MM/yyyy", null);
            System.DateTime dtTo  = System.DateTime.ParseExact(todate, "dd/MM/yyyy", null);
            return System.Convert.ToInt32((dtTo - dtFrom).TotalDays);
        }

        private string GetBankLedgercode(string BankName)
        {
            // Single quotes are doubled because the name is placed inside a quoted SQL literal.
            string safeBankName = (BankName ?? "").Replace("'", "''");
            // Uses the same ledger filter as the constructor's list query, so a name picked from
            // the list finds its ledger; if two ledgers share a name, top 1 returns only one code.
            string sqlstring = "select top 1 ledgercode from accledgermaster acl " +
                               "join accconbankledgermapping acbl on acl.ledgercode=acbl.bankledgercode " +
                               "join accgroupmaster acg on acl.groupcode = acg.groupcode " +
                               "where secondarylvl_basegroupcode in (12) and acl.ledgername='"+ safeBankName + "' ";
            // The first column of the first row is returned as a string and later parsed as an int
            // by cmdOk_Click.
            return BankIntegrationsClass.sm.fetchData(sqlstring, "trac");
        }

        /// <summary>
        /// formatdatestring
        /// </summary>
        private string formatdatestring(string datetobeformatted)
        {
            // Input must match this invariant pattern exactly; a two-digit year is resolved to a
            // century by the invariant calendar.
            string serveroledbdateformat = "MM/dd/yy";
            if (datetobeformatted != "")
            {
                return (System.DateTime.ParseExact(datetobeformatted,
                                      serveroledbdateformat,
                                      System.Globalization.CultureInfo.InvariantCulture).ToString("dd/MM/yyyy"));
            } else
            {
                // The message is written for the user, since cmdOk_Click shows ex.Message in
                // lblWarningMessage.
                throw new System.ArgumentException("Please Enter Correct Date.");
            }
        }

        /// <summary>
        /// cmdCancel_Click
        /// </summary>
        ///  <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void cmdCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closes the window that holds this control; from the UI thread, Invoke with Send
            // priority runs the close at once.
            this.Dispatcher.Invoke(new System.Action(() => { System.Windows.Window.GetWindow(this.Parent).Close(); }), System.Windows.Threading.DispatcherPriority.Send);
        }
    }
}

#pragma warning restore 1591
