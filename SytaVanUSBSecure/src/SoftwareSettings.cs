namespace SytaVanUSBSecure
{
    /// <summary>
    /// The software settings window; the screens only read its assembly, to find the program's
    /// string resources.
    /// </summary>
    public class SoftwareSettings : ObservedForm
    {
    }
}
