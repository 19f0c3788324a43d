/*
 * Entry points to start planning, start applying, or close the user interface.
 */
namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    public interface IMainActions
    {
        void InvokePlanning();

        void InvokeApply();

        void CloseUI();
    }
}
