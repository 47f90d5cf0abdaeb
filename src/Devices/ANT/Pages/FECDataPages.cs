namespace Rhino.PowerFun.Devices.ANT.Pages
{
    /// <summary>
    /// FE-C data page numbers.
    /// </summary>
    public enum FECDataPages : byte
    {
        GeneralFEState = 0x10,
        SpecificTrainer = 0x19
    }
}
