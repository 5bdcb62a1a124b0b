/*
 * A WPF user control for entering a one-time password, with a 15-minute countdown. A one-second
 * DispatcherTimer, started on Loaded and stopped on Unloaded, counts the time down in the labels
 * and closes the window when it reaches zero. OK sends the entered OTP through ProcessBankStatus
 * as a transaction-initiation request. Resend takes the InputData stored in the clicked
 * TextBlock's Tag, calls Services.APICall with resendOTP set, and opens a new OTP prompt through
 * ProcessOTP on success. Timeout, OK, cancel, a failed resend and every catch block all run the
 * same update, which sets msqm_tran_slno to 0 for the OTPINIT row of med_seq_mast.
 */
#pragma warning disable 1591

namespace BankIntegrations {
    using System;
    using System.Windows.Threading;
    
    
    /// <summary>
    /// OTPForm
    /// </summary>
    public partial class OTPForm : System.Windows.Controls.UserControl {
        
        public string otpValue;
        
        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so MyTimer_Tick can write to the labels
        /// directly.
        /// </summary>
        DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Time left on the countdown; it starts at 15 minutes and MyTimer_Tick takes one second
        /// off it on each tick.
        /// </summary>
        TimeSpan duration;
        DateTime timerStart;
        Utils.Errorhandler err = new Utils.Errorhandler();

        /// <summary>
        /// OTPForm
        /// </summary>
        public OTPForm() 
		{
            try
            {
                dispatcherTimer.Interval = TimeSpan.FromSeconds(1);
                dispatcherTimer.Tick += MyTimer_Tick;
                duration = TimeSpan.FromMinutes(15);
                timerStart = System.DateTime.Now;
                // The countdown starts only when the control is shown, and stopping it on Unloaded
                // keeps a closed form from ticking on.
                this.Loaded += (sender, e) => dispatcherTimer.Start();
                this.Unloaded += (sender, e) => dispatcherTimer.Stop();
                this.InitializeComponent();
            }
            catch (System.Exception ex)
            {
                // When setup fails, the OTPINIT counter is reset here because the form may never
                // reach a path that resets it.
                BankIntegrationsClass.sm.ExecuteStmts("update med_seq_mast set msqm_tran_slno = 0 where msqm_tran_type = 'OTPINIT'", "trac");
                err.WriteErrordata(ex.Message, "OTP->OTPForm", "400", "");
            } 
        }

        private void MyTimer_Tick(object sender, System.EventArgs e)
        {
            try
            {
                duration = duration.Add(new System.TimeSpan(0, 0, -1));
                // Only the minute and second parts are tested, which is enough because the count
                // starts at 15:00 with zero hours; the 900th tick reaches 00:00.
                if (duration.Minutes == 0 && duration.Seconds == 0)
                {
                    // The window is closed before the counter is reset, so an exception from the
                    // reset is handled by the catch with the window already gone.
                    this.Dispatcher.Invoke(new System.Action(() => { System.Windows.Window.GetWindow(this.Parent).Close(); }), System.Windows.Threading.DispatcherPriority.Send);
                    BankIntegrationsClass.sm.ExecuteStmts("update med_seq_mast set msqm_tran_slno = 0 where msqm_tran_type = 'OTPINIT'", "trac");
                }
                else
                {
                    // "00" pads each part to two digits, so 9 seconds shows as 09.
                    lblTimerMinutes.Text = duration.Minutes.ToString("00");
                    lblTimerSeconds.Text = duration.Seconds.ToString("00");
                }
            }
            catch (System.Exception ex)
            {
                err.WriteErrordata(ex.Message, "OTP->MyTimer_Tick", "400", "");
                BankIntegrationsClass.sm.ExecuteStmts("update med_seq_mast set msqm_tran_slno = 0 where msqm_tran_type = 'OTPINIT'", "trac");
            }
        }

        /// <summary>
        /// cmdOk_Click
        /// </summary>
        ///  <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void cmdOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Model.InputData inputdata = new Model.InputData();
            Model.BankStmtParams Params = new Model.BankStmtParams();
            BankIntegrationsClass bankclass = new BankIntegrationsClass();
            Utils.Errorhandler err = new Utils.Errorhandler();
            try
            {
                // The OTP is sent only when the box is not empty; an empty box is treated as an
                // invalid OTP in the else branch.
                if (pwdOTP.Password != "" && pwdOTP.Password != null)
                {
                    inputdata.otp = pwdOTP.Password;
                    // Only otp and apitype are set, and Params is a new, empty instance; the
                    // result of ProcessBankStatus is not read.
                    inputdata.apitype = Model.APITypes.APITransactionInitiation;
                    // The window closes before the request is sent, so the OTP form is gone while
                    // ProcessBankStatus runs.
                    this.Dispatcher.Invoke(new System.Action(() => { System.Windows.Window.GetWindow(this.Parent).Close(); }), System.Windows.Threading.DispatcherPriority.Send);
                    BankIntegrationsClass.ProcessBankStatus(inputdata, Params);                  
                    BankIntegrationsClass.sm.ExecuteStmts("update med_seq_mast set msqm_tran_slno = 0 where msqm_tran_type = 'OTPINIT'", "trac");
                }
                else
                {
                    // An empty OTP closes the form, resets the counter and then reports "Invalid
                    // OTP".
                    this.Dispatcher.Invoke(new System.Action(() => { System.Windows.Window.GetWindow(this.Parent).Close(); }), System.Windows.Threading.DispatcherPriority.Send);
                    BankIntegrationsClass.sm.ExecuteStmts("update med_seq_mast set msqm_tran_slno = 0 where msqm_tran_type = 'OTPINIT'", "trac");
                    BankIntegrationsClass.ProcessSmartMsgBox("Transaction Initiation","Invalid OTP",0,"");
                }
            }
            catch (System.Exception ex)
            {
                BankIntegrationsClass.sm.ExecuteStmts("update med_seq_mast set msqm_tran_slno = 0 where msqm_tran_type = 'OTPINIT'", "trac");
                err.WriteErrordata(ex.Message, "OTP->CmdOk_Click", "400", "");
            }
        }

        /// <summary>
        /// cmdCancel_Click
        /// </summary>
        ///  <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void cmdCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                BankIntegrationsClass.sm.ExecuteStmts("update med_seq_mast set msqm_tran_slno = 0 where msqm_tran_type = 'OTPINIT'", "trac");
                this.Dispatcher.Invoke(new System.Action(() => { System.Windows.Window.GetWindow(this.Parent).Close(); }), System.Windows.Threading.DispatcherPriority.Send);
            }
            catch (System.Exception ex)
            {
                BankIntegrationsClass.sm.ExecuteStmts("update med_seq_mast set msqm_tran_slno = 0 where msqm_tran_type = 'OTPINIT'", "trac");
                err.WriteErrordata(ex.Message, "OTP->cmdCancel_Click", "400", "");
            }
        }

        private void lblResendotp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Model.Outputstatus status = new Model.Outputstatus();
            Utils.Errorhandler err = new Utils.Errorhandler();
            Model.InputData inputdata = new Model.InputData();


            try
            {
                // The Tag must hold the InputData of the pending transaction; a wrong Tag or a
                // sender that is not a TextBlock throws, and the catch resets the counter.
                inputdata = (Model.InputData)(sender as System.Windows.Controls.TextBlock).Tag;
                // The flag is the string "true", not a bool.
                inputdata.resendOTP = "true";
                // The current form closes before the API call; on success ProcessOTP is handed the
                // same InputData, with OTPDesc set.
                this.Dispatcher.Invoke(new System.Action(() => { System.Windows.Window.GetWindow(this.Parent).Close(); }), System.Windows.Threading.DispatcherPriority.Send);
                status = bankintegrations.Services.APICall(inputdata);

                if(status.code == "200")
                {
                    inputdata.OTPDesc = "OTP is sent again.You can use resend OTP only twice for a transaction.";
                    BankIntegrationsClass.ProcessOTP(inputdata);
                }
                else
                {
                    // On a failed resend the counter is reset and the API's message is shown; a
                    // successful resend leaves the counter as it is.
                    BankIntegrationsClass.sm.ExecuteStmts("update med_seq_mast set msqm_tran_slno = 0 where msqm_tran_type = 'OTPINIT'", "trac");
                    BankIntegrationsClass.ProcessSmartMsgBox("Resend OTP", status.message, 1, "");
                }

                
            }
            catch (System.Exception ex)
            {
                BankIntegrationsClass.sm.ExecuteStmts("update med_seq_mast set msqm_tran_slno = 0 where msqm_tran_type = 'OTPINIT'", "trac");
                err.WriteErrordata(ex.Message, "", "400", "");
            }
        }
    }
}

#pragma warning restore 1591
