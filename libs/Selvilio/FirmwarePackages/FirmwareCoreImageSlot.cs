namespace FirmwarePackages
{
    /// <summary>
    /// The slot of the device that a core image is written to.
    /// </summary>
    public enum FirmwareCoreImageSlot
    {
        Base,
        Device,
        Secondary,
        Application,
        NonSecure
    }
}
