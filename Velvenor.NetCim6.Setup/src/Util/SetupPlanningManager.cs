/*
 * Runs the engine's plan phase for a launch action, steering per-package request states and
 * recording the planned actions in the bundle data. Execute stores the caller's map from package
 * ID to request state, attaches plan handlers and starts planning. PlanPackageBegin overrides the
 * engine's requested state from that map, and PlanRelatedBundle requests removal of
 * upgrade-related bundles. PlanPackageComplete stores each package's execute and rollback actions.
 * PlanComplete detaches the handlers, clears the map and raises Completed with the engine's
 * status.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Velvenor.NetCim6.Setup.Util {

    /// <summary>
    /// Holds a current value beside a target value of the same type.
    /// </summary>
    public class CurrentTargetValuePair<T> {

        public T Current { get; set; }
        public T Target { get; set; }

    }

    public class SetupPlanningManager : ISetupPlanningManager {

        private readonly BootstrapperApplication bootstrapperApplication;
        private readonly BootstrapperApplicationData bootstrapperApplicationData;

        /// <summary>
        /// Set by Execute and cleared at completion, and PlanPackageBegin depends on it being set
        /// while planning runs.
        /// </summary>
        private Dictionary<string, RequestState> packagesRequestState;

        public SetupPlanningManager(BootstrapperApplication bootstrapperApplication, BootstrapperApplicationData bootstrapperApplicationData) {

            this.bootstrapperApplication = bootstrapperApplication;
            this.bootstrapperApplicationData = bootstrapperApplicationData;

        }

        /// <summary>
        /// packagesRequestState must not be null, because PlanPackageBegin calls ContainsKey on it
        /// for each planned package.
        /// </summary>
        public void Execute(LaunchAction action, Dictionary<string, RequestState> packagesRequestState) {
            this.packagesRequestState = packagesRequestState;
            this.InvokePlanning(action);
        }

        public event PlanningCompletedEventHandler Completed;

        private void InvokePlanning(LaunchAction action) {
            this.SetupEventHandlers(true);
            this.bootstrapperApplication.Engine.Plan(action);
        }

        /// <summary>
        /// Handlers are detached before Completed is raised, so a Completed handler that starts a
        /// new plan attaches a fresh set rather than doubling them.
        /// </summary>
        private void CompletePlanning(int errorCode) {
            this.SetupEventHandlers(false);
            this.packagesRequestState = null;
            this.OnCompleted(errorCode);
        }

        private void OnCompleted(int errorCode) {
            var planningCompleted = this.Completed;
            if (planningCompleted != null) {
                var eventArgs = new PlanningCompletedEventArgs() { ErrorCode = errorCode };
                planningCompleted(this, eventArgs);
            }
        }

        private void SetupEventHandlers(bool attach) {
            if (attach) {

                this.bootstrapperApplication.PlanBegin += this.PlanBegin;
                this.bootstrapperApplication.PlanCompatiblePackage += this.PlanCompatiblePackage;
                this.bootstrapperApplication.PlanComplete += this.PlanComplete;
                this.bootstrapperApplication.PlanMsiFeature += this.PlanMsiFeature;
                this.bootstrapperApplication.PlanPackageBegin += this.PlanPackageBegin;
                this.bootstrapperApplication.PlanPackageComplete += this.PlanPackageComplete;
                this.bootstrapperApplication.PlanRelatedBundle += this.PlanRelatedBundle;
                this.bootstrapperApplication.PlanTargetMsiPackage += this.PlanTargetMsiPackage;

            } else {

                this.bootstrapperApplication.PlanBegin -= this.PlanBegin;
                this.bootstrapperApplication.PlanCompatiblePackage -= this.PlanCompatiblePackage;
                this.bootstrapperApplication.PlanComplete -= this.PlanComplete;
                this.bootstrapperApplication.PlanMsiFeature -= this.PlanMsiFeature;
                this.bootstrapperApplication.PlanPackageBegin -= this.PlanPackageBegin;
                this.bootstrapperApplication.PlanPackageComplete -= this.PlanPackageComplete;
                this.bootstrapperApplication.PlanRelatedBundle -= this.PlanRelatedBundle;
                this.bootstrapperApplication.PlanTargetMsiPackage -= this.PlanTargetMsiPackage;

            }
        }

        private void PlanTargetMsiPackage(object sender, PlanTargetMsiPackageEventArgs e) {
        }
        private void PlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e) {

            // Matches the engine's bundle ID against detected related bundles by GUID. An ID not
            // in GUID form throws, and two matches make SingleOrDefault throw. Only
            // Upgrade-related bundles are changed, to Absent, and the others keep the engine's
            // state.
            var relatedBundle = this.bootstrapperApplicationData.Bundle.RelatedBundles.Where(x => x.ProductCode == System.Guid.Parse(e.BundleId)).SingleOrDefault();
            if(relatedBundle != null) {
                if(relatedBundle.RelationType == RelationType.Upgrade)
                    e.State = RequestState.Absent;
            }

        }

        private void PlanPackageComplete(object sender, PlanPackageCompleteEventArgs e) {

            // Unlike detection, this lookup ignores case, so "PkgA" and "pkga" match. Packages
            // unknown to the bundle data are skipped.
            var package = this.bootstrapperApplicationData.Bundle.Packages.Where(x => x.ID.Equals(e.PackageId, System.StringComparison.InvariantCultureIgnoreCase)).SingleOrDefault();
            if(package != null) {
                package.Action = e.Execute;
                package.RollBackAction = e.Rollback;
            }

        }

        private void PlanPackageBegin(object sender, PlanPackageBeginEventArgs e) {
            // Packages missing from the map keep the engine's own requested state, including items
            // the configuration left without a bound package.
            if(this.packagesRequestState.ContainsKey(e.PackageId))
                e.State = this.packagesRequestState[e.PackageId];
        }

        private void PlanMsiFeature(object sender, PlanMsiFeatureEventArgs e) {
        }

        private void PlanComplete(object sender, PlanCompleteEventArgs e) {
            this.CompletePlanning(e.Status);
        }

        private void PlanCompatiblePackage(object sender, PlanCompatiblePackageEventArgs e) {
        }

        private void PlanBegin(object sender, PlanBeginEventArgs e) {
        }

    }

}
