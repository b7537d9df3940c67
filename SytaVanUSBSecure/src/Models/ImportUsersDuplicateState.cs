/*
 * Defines four match outcomes; zero, the enum's default value, is NoMatches.
 */
namespace SytaVanUSBSecure.Models
{
    public enum ImportUsersDuplicateState
    {
        NoMatches = 0,
        UsernameAndSignatureMatch = 1,
        UsernameMatch = 2,
        SignatureMatch = 3
    }
}
