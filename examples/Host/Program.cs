// The host's part and no more: reads an InputData as JSON from a file, hands it to the Connected Banking DLL
// as TRAC does, and prints the Outputstatus.
using System;
using System.IO;
using BankIntegrations;
using BankIntegrations.Model;
using Newtonsoft.Json;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            InputData input = JsonConvert.DeserializeObject<InputData>(File.ReadAllText(args[0]));
            Outputstatus status = new BankIntegrationsClass().PerformTransaction(input);
            Console.WriteLine(JsonConvert.SerializeObject(status));
        }
    }
}
