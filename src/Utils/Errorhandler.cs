/*
 * ErrorJson builds an Outputstatus with code "400" and success "failure" unless told otherwise.
 * WriteErrordata appends a five-line block to a log file, using getTracLogPath when no file name
 * is given, and swallows every exception, so a logging failure never reaches the caller.
 */
using BankIntegrations.Model;
using System;
using System.IO;

namespace BankIntegrations.Utils
{
    class Errorhandler
    {
        public Outputstatus ErrorJson(string errormessage, string errorcode = "400", string success = "failure")
        {
            return new Outputstatus { code = errorcode, message = errormessage, success = success };
        }

        public void WriteErrordata(string message, string functionname = "", string errorcode = "400", string filename = "")
        {
            try
            {

                if (filename == "")
                {
                    filename = BankIntegrationsClass.con.getTracLogPath();
                }

                // An existing file is appended to; otherwise a new file is created.
                StreamWriter w = File.Exists(filename) ? File.AppendText(filename) : new StreamWriter(filename);
                w.WriteLine("-----------------------------");
                w.WriteLine("Date: " + DateTime.Now);
                w.WriteLine("ErrNo: " + errorcode);
                w.WriteLine("ErrMessage : " + message);
                w.WriteLine("ErrEvent : BankIntegrations : " + functionname);
                w.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
