namespace Rhino.PowerFun.Model
{
    /// <summary>
    /// The signed-in user whose sensors are remembered.
    /// </summary>
    public class Member
    {
        public int Id { get; set; }
    }
}
