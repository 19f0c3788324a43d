/*
 * Execute starts detection, and the results arrive through the Completed event instead of a return
 * value.
 */
namespace Velvenor.NetCim6.Setup.Util
{
    public delegate void DetectionCompletedEventHandler(object sender, DetectionCompletedEventArgs e);

    internal interface ISetupDetectionManager
    {
        void Execute();
        event DetectionCompletedEventHandler Completed;
    }
}
