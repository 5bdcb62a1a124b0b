// Stand-in for the bank's corporate banking API, which can't be had here: registration of corporate users, OTPs,
// payments, their status, balances and statements, held in memory, on HttpListener. Written from what the
// Connected Banking DLL sends (Services.APICall) and reads. Its accounts and their opening balances are given at start:
//   mono BankServer.exe [http://localhost:8642/] ACCOUNTNO=BALANCE ...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BankServer
{
    public class BankServer
    {
        public const string DefaultPrefix = "http://localhost:8642/";
        private const string DateFormat = "dd-MM-yyyy";

        private class Line
        {
            public DateTime date;
            public string amount, type, balance, remarks, transactionId;
        }

        private class Payment
        {
            public string uniqueId, tranStatus, utrNumber;
        }

        private readonly object sync = new object();
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> registrations = new Dictionary<string, string>();
        private readonly Dictionary<string, string> otps = new Dictionary<string, string>();
        private readonly HashSet<string> authorisedBulks = new HashSet<string>();
        private readonly Dictionary<string, decimal> balances = new Dictionary<string, decimal>();
        private readonly Dictionary<string, List<Line>> statements = new Dictionary<string, List<Line>>();
        private readonly Dictionary<string, Payment> payments = new Dictionary<string, Payment>();
        private readonly Random random = new Random();
        private long sequence;

        public BankServer(string prefix, IDictionary<string, decimal> accounts)
        {
            foreach (KeyValuePair<string, decimal> account in accounts)
            {
                balances[account.Key] = account.Value;
                statements[account.Key] = new List<Line>();
            }
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 && args[0].StartsWith("http") ? args[0] : DefaultPrefix;
            BankServer server = new BankServer(prefix, args.Where(a => a.Contains("="))
                .ToDictionary(a => a.Split('=')[0], a => decimal.Parse(a.Split('=')[1], CultureInfo.InvariantCulture)));
            server.Start();
            Console.WriteLine("Bank stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        public decimal Balance(string accountNo)
        {
            lock (sync) return balances[accountNo];
        }

        // The OTP that the bank "sent" for a user's bulk, as the user reads it on the phone.
        public string Otp(string corpId, string userId, string bulkId)
        {
            lock (sync) return otps.TryGetValue(corpId + "|" + userId + "|" + bulkId, out string otp) ? otp : null;
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                JObject answer;
                try
                {
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    lock (sync) answer = Answer(context.Request.Url.Segments.Last(), context.Request.Headers["passcode"], Parse(body));
                }
                catch (Exception ex)
                {
                    answer = Refuse("400", "Bad request: " + ex.Message);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private JObject Answer(string function, string passcode, JObject exchange)
        {
            string jsonString = (string)exchange["jsonString"];
            JObject request = Parse(jsonString);
            string urn = (string)request["urn"];
            if (Sha256(jsonString + passcode + "_" + urn + "_" + (string)request["requestTime"]) != (string)exchange["hashValue"])
            {
                return Refuse("401", "Hash value mismatch: request refused");
            }
            string user = request["corpId"] + "|" + request["userId"];
            bool registered = registrations.TryGetValue(user, out string registeredUrn) && registeredUrn == urn;
            switch (function)
            {
                case "RegistrationAPI":
                    if (registrations.ContainsKey(user))
                    {
                        return Refuse("409", "User is already registered");
                    }
                    registrations[user] = urn;
                    return Success(new JObject { ["corpId"] = request["corpId"], ["userId"] = request["userId"], ["urn"] = urn, ["aliasId"] = request["aliasId"] }, "Registration is successful");
                case "RegistrationStatusAPI":
                    return registered ? Success(new JObject { ["corpId"] = request["corpId"], ["userId"] = request["userId"], ["urn"] = urn }, "User is registered")
                                      : Refuse("401", "User is not registered");
            }
            if (!registered)
            {
                return Refuse("401", "User is not registered");
            }
            switch (function)
            {
                case "DeRegistrationAPI":
                    registrations.Remove(user);
                    return Success(new JObject { ["corpId"] = request["corpId"], ["userId"] = request["userId"], ["urn"] = urn }, "Deregistration is successful");
                case "OTPGenerationAPI":
                    string otp = random.Next(100000, 1000000).ToString();
                    otps[user + "|" + request["bulkId"]] = otp;
                    Console.WriteLine("OTP for " + user + " bulk " + request["bulkId"] + ": " + otp);
                    return Success(new JObject { ["bulkId"] = request["bulkId"] }, "OTP is sent to the registered mobile number");
                case "TransactionAPI":
                    return Pay(user, request);
                case "TransactionCheckAPI":
                    if (!payments.TryGetValue((string)request["uniqueId"], out Payment payment))
                    {
                        return Refuse("404", "No transaction with uniqueId " + request["uniqueId"]);
                    }
                    return Success(new JObject { ["uniqueId"] = payment.uniqueId, ["tranStatus"] = payment.tranStatus, ["utrNumber"] = payment.utrNumber }, "Transaction status");
                case "BalanceCheckAPI":
                    string accountNo = (string)request["accountNo"];
                    if (!balances.ContainsKey(accountNo))
                    {
                        return Refuse("404", "Account " + accountNo + " does not exist");
                    }
                    return Success(new JObject { ["accountNo"] = accountNo, ["effectiveBal"] = balances[accountNo].ToString("0.00", CultureInfo.InvariantCulture), ["currency"] = "INR" }, "Balance");
                case "AccountStatementAPI":
                    return Statement(request);
            }
            return Refuse("404", "Unknown function " + function);
        }

        private JObject Pay(string user, JObject request)
        {
            string bulk = user + "|" + request["bulkId"];
            if ((string)request["customerInduced"] == "Y")
            {
                if (!otps.TryGetValue(bulk, out string otp) || otp != (string)request["otp"])
                {
                    return Refuse("401", "Invalid OTP");
                }
                otps.Remove(bulk);
                authorisedBulks.Add(bulk);
            }
            else if (!authorisedBulks.Contains(bulk))
            {
                return Refuse("401", "Bulk " + request["bulkId"] + " is not authorised with an OTP");
            }
            string debitAcc = (string)request["debitAcc"], creditAcc = (string)request["creditAcc"];
            if (!decimal.TryParse((string)request["amount"], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amount) || amount <= 0)
            {
                return Refuse("400", "Invalid amount");
            }
            if (!balances.ContainsKey(debitAcc))
            {
                return Refuse("404", "Account " + debitAcc + " does not exist");
            }
            if (balances[debitAcc] < amount)
            {
                return Refuse("402", "Insufficient balance in account " + debitAcc);
            }
            string utr = (++sequence).ToString("000000000000");
            string remarks = "IMPS/P2A/" + utr + "/" + request["uniqueId"] + "/" + request["payeeName"];
            Move(debitAcc, -amount, remarks);
            if (balances.ContainsKey(creditAcc))
            {
                Move(creditAcc, amount, remarks);
            }
            payments[(string)request["uniqueId"]] = new Payment { uniqueId = (string)request["uniqueId"], tranStatus = "SUCCESS", utrNumber = utr };
            return Success(new JObject { ["uniqueId"] = request["uniqueId"], ["utrNumber"] = utr }, "Transaction is successful");
        }

        private void Move(string accountNo, decimal amount, string remarks)
        {
            balances[accountNo] += amount;
            statements[accountNo].Add(new Line
            {
                date = DateTime.Today,
                amount = Math.Abs(amount).ToString("0.00", CultureInfo.InvariantCulture),
                type = amount < 0 ? "DR" : "CR",
                balance = balances[accountNo].ToString("0.00", CultureInfo.InvariantCulture),
                remarks = remarks,
                transactionId = "S" + (++sequence)
            });
        }

        private JObject Statement(JObject request)
        {
            string accountNo = (string)request["accountNo"];
            DateTime from = DateTime.ParseExact((string)request["fromDate"], DateFormat, CultureInfo.InvariantCulture);
            DateTime to = DateTime.ParseExact((string)request["toDate"], DateFormat, CultureInfo.InvariantCulture);
            List<Line> lines = statements.ContainsKey(accountNo) ? statements[accountNo].Where(l => l.date >= from && l.date <= to).ToList() : new List<Line>();
            if (lines.Count == 0)
            {
                return Refuse("404", "Transaction records do not exist for the account " + accountNo + " between " + request["fromDate"] + " and " + request["toDate"]);
            }
            JArray records = new JArray(lines.Select(l => new JObject
            {
                ["valueDate"] = l.date.ToString(DateFormat), ["txnDate"] = l.date.ToString(DateFormat), ["amount"] = l.amount, ["type"] = l.type,
                ["balance"] = l.balance, ["remarks"] = l.remarks, ["chequeNo"] = "", ["transactionId"] = l.transactionId
            }));
            return Success(new JObject { ["accountNo"] = accountNo, ["records"] = records }, "Statement");
        }

        // requestTime is hashed as it was sent: not read as a date
        private static JObject Parse(string json)
        {
            return JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        private static JObject Success(JObject jsonString, string message)
        {
            jsonString["status"] = new JObject { ["code"] = "200", ["message"] = message, ["success"] = "true" };
            return new JObject { ["jsonString"] = jsonString };
        }

        private static JObject Refuse(string code, string message)
        {
            return new JObject { ["code"] = code, ["message"] = message, ["success"] = "false" };
        }

        private static string Sha256(string raw)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(raw)).Select(b => b.ToString("x2")));
            }
        }
    }
}
