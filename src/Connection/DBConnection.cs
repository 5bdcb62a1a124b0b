/*
 * SQLModel picks three database names from a product name when it is built, then sends queries to
 * one of them. fetchData, fetchDataTable and ExecuteStmts turn a type string into a database name
 * and pass the query to BankIntegrationsClass.con. They log exceptions through Errorhandler and
 * return "" or null rather than throw. The small wrappers below pass straight through to the same
 * object. GetAddonLicenseDetails gathers shop, licence, ini and connection values into a JSON
 * string, which CallAddonLicenseForUserMapping passes on.
 */
using System;
using System.Data;
using BankIntegrations.Utils;
using Newtonsoft.Json.Linq;

namespace BankIntegrations.Connection
{
    public class SQLModel
    {
        public string connectionString { get; set; }
        public string baseDbName { get; set; }
        public string TracDbName { get; set; }
        public string AudDbName { get; set; }
        public string productName { get; set; }
        /// <summary>
        /// The product name picks the base and third database names, while DBNameTrac always
        /// becomes TracDbName. Matching is exact and case-sensitive, so "rpos7", any other string
        /// or null falls to the last branch and gets "AlreLin".
        /// </summary>
        public SQLModel(string productName, string DBNameTrac)
        {
            this.productName = productName;
            if (productName == "RPOS7")
            {
                baseDbName = "RPOS7";
                TracDbName = DBNameTrac;
                AudDbName = "MedAudDBRPOS7";
            }
            else if (productName == "RPOS6" || productName == "RPOS")
            {

                baseDbName = "medishopdb";
                TracDbName = DBNameTrac;
                AudDbName = "rposauditdb";
            }
            else
            {
                baseDbName = "AlreLin";
                TracDbName = DBNameTrac;
                AudDbName = "MedAudDBDE";
            }
        }

        /// <summary>
        /// "base" selects baseDbName and "trac" selects TracDbName; any other value, including null
        /// or a misspelling, selects AudDbName. On an exception the message and query are logged
        /// and "" is returned, so an empty result can mean either no value or a failure.
        /// </summary>
        public string fetchData(string query, string type)
        {
            Errorhandler eh = new Errorhandler();
            try
            {
                string inputvalue = "";
                if (type == "base")
                {
                    inputvalue = baseDbName;
                }
                else if (type == "trac")
                {
                    inputvalue = TracDbName;
                }
                else
                {
                    inputvalue = AudDbName;
                }

                return BankIntegrationsClass.con.getValueFromTbl(query, inputvalue, false);

            }
            catch (Exception ex)
            {
                eh.WriteErrordata(ex.Message + " - " + query, "fetchData");
            }
            return "";
        }

        /// <summary>
        /// Uses the same type-to-database mapping as fetchData. On an exception it logs and returns
        /// null, which callers such as GetAddonLicenseDetails check before reading rows.
        /// </summary>
        public DataTable fetchDataTable(string query, string type)
        {
            Errorhandler eh = new Errorhandler();
            try
            {
                string inputvalue = "";
                if (type == "base")
                {
                    inputvalue = baseDbName;
                }
                else if (type == "trac")
                {
                    inputvalue = TracDbName;
                }
                else
                {
                    inputvalue = AudDbName;
                }

                return BankIntegrationsClass.con.getDataTable(query, inputvalue, false);
            }
            catch (Exception ex)
            {
                eh.WriteErrordata(ex.Message + " - " + query, "fetchDataTable");
            }
            return null;
        }

        /// <summary>
        /// Same mapping again; a failed statement is only logged, so the caller gets no sign that
        /// it failed.
        /// </summary>
        public void ExecuteStmts(string query, string type)
        {
            Errorhandler eh = new Errorhandler();
            try
            {
                string inputvalue = "";
                if (type == "base")
                {
                    inputvalue = baseDbName;
                }
                else if (type == "trac")
                {
                    inputvalue = TracDbName;
                }
                else
                {
                    inputvalue = AudDbName;
                }

                BankIntegrationsClass.con.executeStatements(query, inputvalue, false);
            }
            catch (Exception ex)
            {
                eh.WriteErrordata(ex.Message + " - " + query, "ExecuteStmts");
            }
        }


        /// <summary>
        /// Returns "" on any exception and, unlike fetchData, logs nothing;
        /// GetEncryptedIdentityValue and GetServerPath below follow the same pattern.
        /// </summary>
        public string DecryptedBlowfishValue(string strToDecrypt)
        {
            try
            {
                return BankIntegrationsClass.con.GetBlowfishDecryptedValue(strToDecrypt);
            }
            catch (Exception)
            {
                return "";
            }
        }


        public string GetEncryptedIdentityValue(string strIdentity)
        {
            try
            {
                return BankIntegrationsClass.con.GetEncryptedIdentityValue(strIdentity);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public string GetServerPath()
        {
            try
            {
                return BankIntegrationsClass.con.GetServerPath();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// GetAddonLicenseDetails returns "" when building the JSON fails, and that empty string is
        /// still passed on. Exceptions from CallAddOnForUserMapping itself are not caught here.
        /// </summary>
        public void CallAddonLicenseForUserMapping(short intBankId)
        {
            string strJsondata = GetAddonLicenseDetails(intBankId);
            BankIntegrationsClass.con.CallAddOnForUserMapping(strJsondata);
        }

        /// <summary>
        /// Neither this nor ReadINIValue catches exceptions; inside GetAddonLicenseDetails its own
        /// handler catches them and returns "".
        /// </summary>
        public string FnDecryptImplementation(string strValue)
        {
            return BankIntegrationsClass.con.FnDeCryptImpl(strValue);
        }

        public string ReadINIValue(string iniPath, string section, string key)
        {
            return BankIntegrationsClass.con.ReadIniValueFromPath(iniPath, section, key);

        }

        /// <summary>
        /// Every database read here goes through BankIntegrationsClass.sm rather than this
        /// instance; an exception anywhere is logged and the whole result becomes "".
        /// </summary>
        private string GetAddonLicenseDetails(short intBankId)
        {
            Errorhandler eh = new Errorhandler();
            JObject jOvalues = new JObject();
            DataTable outptMsg = new DataTable();
            try
            {
                // Only this single value feeds orderno; MSM_RAD_LIC_NO is also selected in the
                // table query below but never read from it.
                string strSubscLic = System.Convert.ToString(BankIntegrationsClass.sm.fetchData("SELECT TOP 1 MSM_RAD_LIC_NO FROM MED_SHOP_MAST " +
                                                                                              "WHERE MSM_DEFAULT = 1", 
                                    "base"));

                outptMsg = BankIntegrationsClass.sm.fetchDataTable("select top 1 MSM_SHOP_NAME,MSM_RAD_LIC_NO,MSM_SUBSC_LIC,MSM_PROD_CODE,MSM_CUSTOMERID from " +
                                                                   "Med_Shop_Mast  where msm_default=1",
                                                       "base");
                string licCode;
                // intBankId is joined into the SQL text, so bank 3 gives "... where bankid = 3".
                licCode = BankIntegrationsClass.sm.fetchData("select addonlicensecode from accconnectedbanks where bankid = " 
                          +intBankId,"trac");
                // null means fetchDataTable failed; the four shop keys are then left out of the
                // JSON while the other keys are still filled.
                if (outptMsg != null)
                {
                    // TOP 1 limits this to at most one row. Product code, subscription licence and
                    // shop name go through FnDecryptImplementation, while the customer id is
                    // copied as stored.
                    foreach (DataRow dr in outptMsg.Rows)
                    {
                        jOvalues["productcode"] = BankIntegrationsClass.sm.FnDecryptImplementation(dr.Field<string>("MSM_PROD_CODE"));
                        jOvalues["subscriptionlic"] = BankIntegrationsClass.sm.FnDecryptImplementation(dr.Field<string>("MSM_SUBSC_LIC"));
                        jOvalues["shopname"] = BankIntegrationsClass.sm.FnDecryptImplementation(dr.Field<string>("MSM_SHOP_NAME"));
                        jOvalues["custid"] = dr.Field<string>("MSM_CUSTOMERID");
                    }
                }

                jOvalues["version"] = "";
                // Example: "AB-12-CD " becomes "AB12CD " and then "AB12CD" after Trim. A null
                // value here would throw and send the method to its catch.
                strSubscLic = strSubscLic.Replace("-", "");
                jOvalues["orderno"] = strSubscLic.Trim();
                // Both keys come from the SETUP section of Resources\setup.ini under the
                // application path.
                jOvalues["pfcode"] = ReadINIValue(BankIntegrationsClass.con.getApplicationPath() + @"\Resources\setup.ini", "SETUP", "ProductFcode");
                jOvalues["prodgroup"] = ReadINIValue(BankIntegrationsClass.con.getApplicationPath() + @"\Resources\setup.ini", "SETUP", "ProductGroup");
                jOvalues["apppath"] = BankIntegrationsClass.con.getApplicationPath();
                // productname and licdbname come from BankIntegrationsClass.sm, not from this
                // instance's own fields.
                jOvalues["productname"] = BankIntegrationsClass.sm.productName;
                jOvalues["asasts"] = "";
                jOvalues["verticalid"] = "";
                jOvalues["sqlusername"] = BankIntegrationsClass.con.getSqlUserName();
                jOvalues["sqlpassword"] = BankIntegrationsClass.con.getSqlPassword();
                jOvalues["datasourcename"] = BankIntegrationsClass.con.getSqlDataSource();
                jOvalues["licdbname"] = BankIntegrationsClass.sm.baseDbName;

                jOvalues["addonskucode"] = licCode;

                return jOvalues.ToString();

            }
            catch (Exception ex)
            {
                eh.WriteErrordata(ex.Message, "GetAddonLicenseDetails");
                return "";
            }
        }
    }
}
