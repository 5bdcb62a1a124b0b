/*
 * Integer codes 1 to 8 name the bank API operations; InputData.apitype is an int that can carry
 * these values.
 */
namespace BankIntegrations.Model
{
    public class APITypes
    {
        public const int APIRegistration = 1;
        public const int APIDeRegistration = 2;
        public const int APIRegistrationStatus =3;
        public const int APIOtpGeneration = 4;
        public const int APITransactionInitiation = 5;
        public const int APITransactionStatus = 6;
        public const int APIBalanceStatus = 7;
        public const int APIBankStatement = 8;
    }
}
