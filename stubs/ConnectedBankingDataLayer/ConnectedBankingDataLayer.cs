// Stand-in for the host program's (TRAC's) data layer, ConnectedBankingDataLayer, which can't be had here.
// It runs the host's SQL Server queries on one PostgreSQL database (base, trac and audit alike), reached through
// the connection string in the environment variable CONNECTEDBANKING_DB (default: PostgreSQL on localhost).
// sqlserver.sql beside this file adds the SQL Server functions that the queries use.
// The host's licence and encryption calls are not rebuilt: the licence count is refused, the addon tool maps no one,
// and values are taken as stored in plain.
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Npgsql;

namespace ConnectedBankingDataLayer
{
    public class ConnectedBankingDataLayer
    {
        public const string ConnectionSetting = "CONNECTEDBANKING_DB";
        public const string ServerPathSetting = "CONNECTEDBANKING_SERVERPATH";
        private readonly NpgsqlConnectionStringBuilder connection;

        public ConnectedBankingDataLayer(string baseProduct, bool isAudit)
        {
            connection = new NpgsqlConnectionStringBuilder(Environment.GetEnvironmentVariable(ConnectionSetting)
                ?? "Host=localhost;Port=5432;Username=postgres;Password=postgres;Database=bankintegrations");
        }

        public string getValueFromTbl(string query, string dbName, bool isAudit)
        {
            DataTable dt = getDataTable(query, dbName, isAudit);
            return dt.Rows.Count == 0 ? null : Convert.ToString(dt.Rows[0][0]);
        }

        public DataTable getDataTable(string query, string dbName, bool isAudit)
        {
            DataTable dt = new DataTable();
            using (NpgsqlConnection con = new NpgsqlConnection(connection.ConnectionString))
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(ToPostgreSql(query), con))
            {
                adapter.Fill(dt);
            }
            return dt;
        }

        public void executeStatements(string query, string dbName, bool isAudit)
        {
            using (NpgsqlConnection con = new NpgsqlConnection(connection.ConnectionString))
            using (NpgsqlCommand cmd = new NpgsqlCommand(ToPostgreSql(query), con))
            {
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        // "select top N ..." becomes "select ... limit N"; CONVERT(VARCHAR(24), CONVERT(DATETIME,'dd/mm/yyyy', 103), 121) a date.
        private static string ToPostgreSql(string query)
        {
            query = Regex.Replace(query, @"CONVERT\(VARCHAR\(24\),\s*CONVERT\(DATETIME,\s*('(?:[^']|'')*'),\s*103\),\s*121\)",
                "to_date($1, 'DD/MM/YYYY')", RegexOptions.IgnoreCase);
            Match top = Regex.Match(query, @"^\s*select\s+top\s+(\d+)\s", RegexOptions.IgnoreCase);
            if (top.Success)
            {
                query = "select " + query.Substring(top.Length) + " limit " + top.Groups[1].Value;
            }
            return query;
        }

        public string getTracLogPath()
        {
            return Path.Combine(getApplicationPath(), "TracLog.txt");
        }

        public string getApplicationPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public string getSqlUserName()
        {
            return connection.Username;
        }

        public string getSqlPassword()
        {
            return connection.Password;
        }

        public string getSqlDataSource()
        {
            return connection.Host;
        }

        public string ReadIniValueFromPath(string iniPath, string section, string key)
        {
            string path = iniPath.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path))
            {
                return "";
            }
            string current = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && line.Contains("=")
                    && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            return "";
        }

        public string GetServerPath()
        {
            return Environment.GetEnvironmentVariable(ServerPathSetting) ?? "";
        }

        // The licence count is decrypted by the host's licence code: refused here.
        public string GetBlowfishDecryptedValue(string value)
        {
            return "";
        }

        public string GetEncryptedIdentityValue(string value)
        {
            return value;
        }

        public string FnDeCryptImpl(string value)
        {
            return value;
        }

        // The host's addon tool maps licences to users: here it maps no one and logs the request.
        public void CallAddOnForUserMapping(string jsonData)
        {
            File.AppendAllText(getTracLogPath(), "CallAddOnForUserMapping (no addon tool here, no one mapped): " + jsonData + Environment.NewLine);
        }
    }
}
