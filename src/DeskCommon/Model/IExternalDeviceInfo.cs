namespace G.DeskCommon.Model
{
    /// <summary>
    /// What every device info header holds. A class, not an interface, so that the header can be
    /// read as it before the device kind is known.
    /// </summary>
    public class IExternalDeviceInfo
    {
        public string extDeviceType { get; set; }
        public string instructionSet { get; set; }
    }
}
