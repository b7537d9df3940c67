/*
 * Defines a class with nothing beyond a parameterless constructor.
 */
namespace SytaVanUSBSecure {
    public class NonLoggedInUserAuditData {
        public NonLoggedInUserAuditData() { }
    }
}
