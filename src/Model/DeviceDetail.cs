namespace Rhino.PowerFun.Model
{
    /// <summary>
    /// The name of one ANT+ model of one maker.
    /// </summary>
    public class DeviceDetail
    {
        public int ManufacturerId { get; set; }
        public int ModelId { get; set; }
        public string Name { get; set; }
    }
}
