/*
 * Hashes the UTF-8 bytes of a string with SHA-256 and returns them as lowercase hex: 32 bytes give
 * 64 characters. On an exception, such as a null input, it logs and returns the exception message
 * instead of a hash.
 */
using System;
using System.Security.Cryptography;
using System.Text;


namespace BankIntegrations.Utils
{
    class HashUtil
    {
        public static string ComputeSha256Hash(string rawData)
        {
            Errorhandler eh = new Errorhandler();
            // Create SHA256 Hash
            try
            {
                using (SHA256 sha256Hash = SHA256.Create())
                {
                    byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));
                    StringBuilder builder = new StringBuilder();
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        // "x2" pads each byte to two digits, so 10 becomes "0a".
                        builder.Append(bytes[i].ToString("x2"));
                    }
                    return builder.ToString();
                }
            }
            catch (Exception ex)
            {
                eh.WriteErrordata(ex.Message, "ComputeSha256Hash");
                return ex.Message;
            }
        }
    }
}
