using System;
using System.Collections.Generic;
using System.IO;
using BankIntegrations;
using BankIntegrations.Connection;
using BankIntegrations.Model;
using bankintegrations;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BankIntegrations.Tests
{
    // Each test gets a fresh database made from the shipped files, and the bank stand-in with two accounts.
    public abstract class BankTest : IDisposable
    {
        /// <summary>
        /// URN of the test user; Input sends it and Licensed stores it in the user row, so the two
        /// match.
        /// </summary>
        protected const string Urn = "GC1USER";
        protected readonly BankServer.BankServer Bank;

        protected BankTest()
        {
            // Falls back to a local server with default credentials when the environment variable
            // is unset.
            var setting = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable(ConnectedBankingDataLayer.ConnectedBankingDataLayer.ConnectionSetting)
                ?? "Host=localhost;Port=5432;Username=postgres;Password=postgres");
            // Connects to the maintenance database because PostgreSQL refuses to drop a database
            // while a session is connected to it; with pooling off, no idle pooled connection
            // keeps the test database open between tests.
            setting.Database = "postgres";
            setting.Pooling = false;
            using (var con = new NpgsqlConnection(setting.ConnectionString))
            {
                con.Open();
                new NpgsqlCommand("drop database if exists bankintegrations_test", con).ExecuteNonQuery();
                new NpgsqlCommand("create database bankintegrations_test", con).ExecuteNonQuery();
            }
            setting.Database = "bankintegrations_test";
            // Set before con is built below, so anything that later reads this setting reaches the
            // fresh test database.
            Environment.SetEnvironmentVariable(ConnectedBankingDataLayer.ConnectedBankingDataLayer.ConnectionSetting, setting.ConnectionString);
            using (var con = new NpgsqlConnection(setting.ConnectionString))
            {
                con.Open();
                // Each file is run whole as one command, in this order, from the test output
                // directory, so both files must be copied there.
                foreach (string file in new[] { "sqlserver.sql", "schema.sql" })
                {
                    new NpgsqlCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)), con).ExecuteNonQuery();
                }
            }
            // as PerformTransaction joins them, for the jobs that a window starts
            BankIntegrationsClass.con = new ConnectedBankingDataLayer.ConnectedBankingDataLayer("RPOS7", false);
            BankIntegrationsClass.sm = new SQLModel("RPOS7", "trac");
            // Removes the earlier test's log, so assertions that read the log only see this test's
            // requests and errors.
            File.Delete(BankIntegrationsClass.con.getTracLogPath());
            // Starting balances are used by the payment tests, for example 10000 on ACC1 minus 100
            // and 250 leaves 9650.
            Bank = new BankServer.BankServer(BankServer.BankServer.DefaultPrefix, new Dictionary<string, decimal> { ["ACC1"] = 10000m, ["ACC2"] = 500m });
            Bank.Start();
        }

        public void Dispose()
        {
            // xunit builds a new instance per test and calls Dispose after it, so each test stops
            // the bank it started.
            Bank.Stop();
        }

        protected static void Sql(string query)
        {
            BankIntegrationsClass.con.executeStatements(query, "trac", false);
        }

        protected static string Value(string query)
        {
            return BankIntegrationsClass.con.getValueFromTbl(query, "trac", false);
        }

        /// <summary>
        /// Fields match what Licensed seeds: bank 1, CORP/USER/ALIAS, employee 5. GateTests shows
        /// that a dbVersion other than 62.2 gets no bank call.
        /// </summary>
        protected static InputData Input(int apitype)
        {
            return new InputData
            {
                apitype = apitype, bankId = 1, BaseProduct = "RPOS7", tracDBname = "trac", dbVersion = "62.2",
                corpId = "CORP", userId = "USER", aliasId = "ALIAS", urn = Urn, empId = 5
            };
        }

        // A licensed installation: the alert account, employee 5 licensed for product 732, bank ledger 100 on ACC1.
        protected static void Licensed(int registrationState = 2)
        {
            Sql("insert into addon_saas_config values (732, 'service-user', 'pass-code')");
            Sql("insert into med_shop_mast values ('Shop', 'RAD-0001', 'SUB', 'PROD', 'C1', 1)");
            Sql("insert into rsm_employee_master values (5, 'clerk', 'A')");
            Sql("insert into med_addon_lic_user_dtl values (732, 5, 1)");
            Sql("insert into accgroupmaster values (1, 12)");
            Sql("insert into accledgermaster values (100, 'Bank Ledger', 1)");
            // The registration state defaults to 2; RegistrationTests pass 1 or 0 instead.
            Sql("insert into accconbankuserdtl values (1, 'CORP', 'USER', 'ALIAS', '" + Urn + "', 5, " + registrationState + ", 3)");
            Sql("insert into accconbankledgermapping values (1, 'CORP', 'USER', 'ALIAS', 100, 'ACC1', 'BANK0000001')");
            Sql("insert into accledger_beneficiary values (100, 'ACC1', 'Connected Bank', '', 'BANK0000001', 'Savings Account', 0, 'ALIAS')");
        }

        // The user registered at the bank, as RegistrationPage.btnRegister_Click registers it.
        protected static Outputstatus RegisterAtBank()
        {
            return Services.APICall(Input(APITypes.APIRegistration));
        }

        /// <summary>
        /// Counts rows in tracdlllog for one bank function, which is how the tests show whether a
        /// request reached the bank.
        /// </summary>
        protected static int BankCalls(string function)
        {
            return Convert.ToInt32(Value("select count(0) from tracdlllog where functionname = '" + function + "'"));
        }
    }
}
