/*
 * Values 0, 1 and 2 of the two enums pair up by position.
 */
namespace BankIntegrations
{
    public enum StatusCodes
    {
        Unregistered,
        Pending,
        Registered
    }

    public enum StatusCodesColors
    {
        Gray,
        Yellow,
        ForestGreen
    }
}
