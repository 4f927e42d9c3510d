namespace FirmwarePackages
{
    /// <summary>
    /// One core image of a package and the slot it belongs to.
    /// </summary>
    public class FirmwareCore
    {
        public FirmwareCore(FirmwareCoreImageSlot imageSlot, byte[] data)
        {
            ImageSlot = imageSlot;
            Data = data;
        }

        public FirmwareCoreImageSlot ImageSlot { get; }

        public byte[] Data { get; }
    }
}
