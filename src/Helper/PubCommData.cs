using Rhino.PowerFun.Model;

namespace Rhino.PowerFun.Helper
{
    /// <summary>
    /// State shared with the calling app; CurrentUser stays null until the app signs a member in.
    /// </summary>
    public static class PubCommData
    {
        public static Member CurrentUser { get; set; }
    }
}
