/*
 * Runs the engine's apply and relays its package and completion callbacks as this class's own
 * events. Execute attaches handlers to the bootstrapper application's apply and execute events,
 * then starts Engine.Apply. As the engine runs, ExecutePackageBegin, ExecutePackageComplete and
 * ApplyComplete copy the package ID and status from the engine arguments into new event arguments
 * and raise PackageBegin, PackageCompleted and Completed. Subscribers should attach before Execute
 * is called, because each event is raised only if a handler is present at that moment.
 */
using CommonServiceLocator;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;

namespace Velvenor.NetCim6.Setup.Util
{
    /// <summary>
    /// Runs the engine Apply and forwards package and completion events to subscribers.
    /// </summary>
    public class SetupApplyManager : ISetupApplyManager
    {
        /// <summary>
        /// Supplies both the Engine that Apply is called on and the events that SetupEventHandlers
        /// attaches to.
        /// </summary>
        BootstrapperApplication bootstrapperApplication;
        BootstrapperApplicationData bootstrapperApplicationData;

        public SetupApplyManager(BootstrapperApplication bootstrapperApplication, BootstrapperApplicationData bootstrapperApplicationData)
        {
            this.bootstrapperApplication = bootstrapperApplication;
            this.bootstrapperApplicationData = bootstrapperApplicationData;
        }

        /// <summary>
        /// The apply outcome is not returned here; callers learn of it through PackageBegin,
        /// PackageCompleted and Completed.
        /// </summary>
        public void Execute()
        {
            InvokeApplying();
        }

        /// <summary>
        /// Completed carries the status from the engine's ApplyComplete as ErrorCode, and
        /// PackageCompleted carries each package's status the same way.
        /// </summary>
        public event EventHandler<ApplyCompletedEventArgs> Completed;
        public event EventHandler<ApplyPackageBeginEventArgs> PackageBegin;
        public event EventHandler<ApplyPackageCompletedEventArgs> PackageCompleted;

        /// <summary>
        /// The handlers must be attached before Apply, or the first engine callbacks would be
        /// missed.
        /// </summary>
        void InvokeApplying()
        {
            this.SetupEventHandlers(true);
            // IntPtr.Zero passes no parent window handle to the engine.
            this.bootstrapperApplication.Engine.Apply(IntPtr.Zero);
        }

        /// <summary>
        /// Detaches the handlers before raising Completed, so a second apply does not attach them
        /// twice.
        /// </summary>
        void CompleteApplying(int errorCode)
        {
            this.SetupEventHandlers(false);
            this.OnCompleted(errorCode);
        }

        void OnCompleted(int errorCode)
        {
            // Reading the delegate into a local first means a subscriber removed between the null
            // check and the call cannot make the call throw.
            var handler = Completed;
            if (handler != null)
            {
                var eventArgs = new ApplyCompletedEventArgs { ErrorCode = errorCode };
                handler(this, eventArgs);
            }
        }

        void OnPackageBegin(string packageID, bool isRollback)
        {
            var handler = PackageBegin;
            if (handler != null)
            {
                var eventArgs = new ApplyPackageBeginEventArgs { PackageID = packageID, IsRollback = isRollback };
                handler(this, eventArgs);
            }
        }

        void OnPackageCompleted(string packageID, int errorCode)
        {
            var handler = PackageCompleted;
            if (handler != null)
            {
                var eventArgs = new ApplyPackageCompletedEventArgs { PackageID = packageID, ErrorCode = errorCode };
                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// The attach and detach branches must name the same ten handlers, so that a detach removes
        /// each handler an attach added; a handler missing from one branch would stay on the engine
        /// or never be added.
        /// </summary>
        void SetupEventHandlers(bool attach)
        {
            if (attach)
            {
                this.bootstrapperApplication.ApplyBegin += ApplyBegin;
                this.bootstrapperApplication.ApplyComplete += ApplyComplete;

                this.bootstrapperApplication.ExecuteBegin += ExecuteBegin;
                this.bootstrapperApplication.ExecuteComplete += ExecuteComplete;
                this.bootstrapperApplication.ExecuteFilesInUse += ExecuteFilesInUse;
                this.bootstrapperApplication.ExecuteMsiMessage += ExecuteMsiMessage;
                this.bootstrapperApplication.ExecutePackageBegin += ExecutePackageBegin;
                this.bootstrapperApplication.ExecutePackageComplete += ExecutePackageComplete;
                this.bootstrapperApplication.ExecutePatchTarget += ExecutePatchTarget;
                this.bootstrapperApplication.ExecuteProgress += ExecuteProgress;
            }
            else
            {
                this.bootstrapperApplication.ApplyBegin -= ApplyBegin;
                this.bootstrapperApplication.ApplyComplete -= ApplyComplete;

                this.bootstrapperApplication.ExecuteBegin -= ExecuteBegin;
                this.bootstrapperApplication.ExecuteComplete -= ExecuteComplete;
                this.bootstrapperApplication.ExecuteFilesInUse -= ExecuteFilesInUse;
                this.bootstrapperApplication.ExecuteMsiMessage -= ExecuteMsiMessage;
                this.bootstrapperApplication.ExecutePackageBegin -= ExecutePackageBegin;
                this.bootstrapperApplication.ExecutePackageComplete -= ExecutePackageComplete;
                this.bootstrapperApplication.ExecutePatchTarget -= ExecutePatchTarget;
                this.bootstrapperApplication.ExecuteProgress -= ExecuteProgress;
            }
        }

        private void ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
        }

        private void ExecutePatchTarget(object sender, ExecutePatchTargetEventArgs e)
        {
        }

        private void ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            // The engine status is passed on unchanged as ErrorCode, so subscribers must interpret
            // the engine's own status value themselves.
            this.OnPackageCompleted(e.PackageId, e.Status);
        }

        /// <summary>
        /// ShouldExecute false is passed on as IsRollback.
        /// </summary>
        private void ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            // For example, a package the engine will execute arrives with ShouldExecute true and
            // is reported with IsRollback false.
            this.OnPackageBegin(e.PackageId, !e.ShouldExecute);
        }

        private void ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
        }

        private void ExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
        }

        private void ExecuteComplete(object sender, ExecuteCompleteEventArgs e)
        {
        }

        private void ExecuteBegin(object sender, ExecuteBeginEventArgs e)
        {
        }

        private void ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // This calls OnCompleted directly, not CompleteApplying, so the engine handlers stay
            // attached after apply ends.
            this.OnCompleted(e.Status);
        }

        private void ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
        }
    }
}
