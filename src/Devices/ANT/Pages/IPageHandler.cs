/*
 * Contract for handlers that accept a page number and process its payload.
 */
namespace Rhino.PowerFun.Devices.ANT.Pages
{
    public interface IPageHandler
    {
        #region Methods

        bool CanHandle(byte pageNumber);

        void Handle(byte[] dataPayload, AbstractAntDevice device);

        #endregion
    }
}
