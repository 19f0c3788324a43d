using System;

namespace Velvenor.NetCim6.Setup.UI
{
    /// <summary>
    /// What NetCimBA asks of the wizard. NetCimBA holds the wizard through this interface, so that
    /// its engine callbacks compile where WPF is absent (a silent run under Mono).
    /// </summary>
    public interface ISetupUIManager
    {
        event EventHandler UIClosed;
        event EventHandler PlanningRequested;
        event EventHandler ApplyRequested;

        void ShowUI();
        void SetViewModel();
        void SetPlanningCompleted();
        void SetApplyCompleted(bool success);
        void AddSetupMessage(string message, bool isError);
        void CloseUI();
    }
}
