/*
 * Runs the bootstrapper engine's detect phase and copies what it finds into the shared bundle
 * data. Execute attaches handlers to the engine's detect events and starts detection. As events
 * arrive, package states, related MSI package details and related bundles are written into the
 * Bundle of BootstrapperApplicationData. When DetectComplete fires, the handlers are detached and
 * Completed is raised with the engine's status, so a later Execute attaches a fresh set. Calling
 * Execute again before completion would attach every handler a second time, and each event would
 * then be handled twice.
 */
using System;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Velvenor.NetCim6.Setup.Util {
    class SetupDetectionManager : ISetupDetectionManager {

        private readonly BootstrapperApplication bootstrapperApplication;
        private readonly BootstrapperApplicationData bootstrapperApplicationData;
        
        public SetupDetectionManager(BootstrapperApplication bootstrapperApplication, BootstrapperApplicationData bootstrapperApplicationData) {
            this.bootstrapperApplication = bootstrapperApplication;
            this.bootstrapperApplicationData = bootstrapperApplicationData;
        }

        public void Execute() {
            InvokeDetection();
        }

        /// <summary>
        /// Raised with the status that the engine reports in DetectComplete.
        /// </summary>
        public event DetectionCompletedEventHandler Completed;
   
        private void InvokeDetection() {
            this.SetupEventHandlers(true);
            this.bootstrapperApplication.Engine.Detect();
        }

        /// <summary>
        /// Handlers are detached before Completed is raised, so a Completed handler that starts
        /// another detection attaches one fresh set rather than doubling them.
        /// </summary>
        private void CompleteDetection(int errorCode) {
            this.SetupEventHandlers(false);
            this.OnCompleted(errorCode);
        }

        private void OnCompleted(int errorCode) {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null reference.
            var detectionCompleted = this.Completed;
            if (detectionCompleted != null) {
                var eventArgs = new DetectionCompletedEventArgs() { ErrorCode = errorCode };
                detectionCompleted(this, eventArgs);
            }
        }

        /// <summary>
        /// The attach and detach branches name the same fourteen events, so every subscription made
        /// for a run is removed at completion.
        /// </summary>
        private void SetupEventHandlers(bool attach) {
            if (attach) {

                this.bootstrapperApplication.DetectBegin += this.DetectBegin;
                this.bootstrapperApplication.DetectCompatiblePackage += this.DetectCompatiblePackage;
                this.bootstrapperApplication.DetectComplete += this.DetectComplete;
                this.bootstrapperApplication.DetectForwardCompatibleBundle += this.DetectForwardCompatibleBundle;
                this.bootstrapperApplication.DetectMsiFeature += this.DetectMsiFeature;
                this.bootstrapperApplication.DetectPackageBegin += this.DetectPackageBegin;
                this.bootstrapperApplication.DetectPackageComplete += this.DetectPackageComplete;
                this.bootstrapperApplication.DetectPriorBundle += this.DetectPriorBundle;
                this.bootstrapperApplication.DetectRelatedBundle += this.DetectRelatedBundle;
                this.bootstrapperApplication.DetectRelatedMsiPackage += this.DetectRelatedMsiPackage;
                this.bootstrapperApplication.DetectTargetMsiPackage += this.DetectTargetMsiPackage;
                this.bootstrapperApplication.DetectUpdate += this.DetectUpdate;
                this.bootstrapperApplication.DetectUpdateBegin += this.DetectUpdateBegin;
                this.bootstrapperApplication.DetectUpdateComplete += this.DetectUpdateComplete;
            } else {

                this.bootstrapperApplication.DetectBegin -= this.DetectBegin;
                this.bootstrapperApplication.DetectCompatiblePackage -= this.DetectCompatiblePackage;
                this.bootstrapperApplication.DetectComplete -= this.DetectComplete;
                this.bootstrapperApplication.DetectForwardCompatibleBundle -= this.DetectForwardCompatibleBundle;
                this.bootstrapperApplication.DetectMsiFeature -= this.DetectMsiFeature;
                this.bootstrapperApplication.DetectPackageBegin -= this.DetectPackageBegin;
                this.bootstrapperApplication.DetectPackageComplete -= this.DetectPackageComplete;
                this.bootstrapperApplication.DetectPriorBundle -= this.DetectPriorBundle;
                this.bootstrapperApplication.DetectRelatedBundle -= this.DetectRelatedBundle;
                this.bootstrapperApplication.DetectRelatedMsiPackage -= this.DetectRelatedMsiPackage;
                this.bootstrapperApplication.DetectTargetMsiPackage -= this.DetectTargetMsiPackage;
                this.bootstrapperApplication.DetectUpdate -= this.DetectUpdate;
                this.bootstrapperApplication.DetectUpdateBegin -= this.DetectUpdateBegin;
                this.bootstrapperApplication.DetectUpdateComplete -= this.DetectUpdateComplete;
            }
        }

        /// <summary>
        /// Empty handlers like this one leave the engine's event arguments unchanged and record
        /// nothing.
        /// </summary>
        private void DetectUpdateComplete(object sender, DetectUpdateCompleteEventArgs e) {
        }

        private void DetectUpdateBegin(object sender, DetectUpdateBeginEventArgs e) {
            e.Result = Result.Ok;
        }

        private void DetectUpdate(object sender, DetectUpdateEventArgs e) {
        }

        private void DetectTargetMsiPackage(object sender, DetectTargetMsiPackageEventArgs e) {
        }

        /// <summary>
        /// Copies a related MSI's installed version, product code, scope and relation into the
        /// bundle package with the same ID, leaving its state untouched.
        /// </summary>
        private void DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e) {
            
            this.SetPackage(e.PackageId, e.Version, e.ProductCode, e.PerMachine, e.Operation);

        }

        private void DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e) {

            // Guid.Parse throws FormatException if the reported product code is not in GUID form.
            var relatedBundle = new RelatedBundle(e.BundleTag, e.Version, Guid.Parse(e.ProductCode), e.PerMachine, e.Operation, e.RelationType);
            this.bootstrapperApplicationData.Bundle.AddRelatedBundle(relatedBundle);

        }

        private void DetectPriorBundle(object sender, DetectPriorBundleEventArgs e) {
        }

        /// <summary>
        /// These overloads funnel into one setter, where a null or empty argument means that field
        /// is left unchanged.
        /// </summary>
        private void SetPackage(string packageID, PackageState state) {
            this.SetPackage(packageID, state, null, null, null, null);
        }

        private void SetPackage(string packageID, Version version, string productCode, bool perMachine, RelatedOperation operation) {
            this.SetPackage(packageID, null, version, productCode, perMachine, operation);
        }

        private void SetPackage(string packageID, PackageState? state, Version version, string productCode, bool? perMachine, RelatedOperation? operation) {

            // Matching is exact and case-sensitive. Two packages sharing the ID make
            // SingleOrDefault throw, and an unknown ID is ignored.
            var package = this.bootstrapperApplicationData.Bundle.Packages.SingleOrDefault(x => x.ID.Equals(packageID));

            if(package != null) {

                if(state.HasValue)
                    package.State = state.Value;

                if(version != null)
                    package.Version.Current = version;

                // The cast requires an MsiPackage, so a non-empty product code for any other
                // package type throws InvalidCastException.
                if(!string.IsNullOrEmpty(productCode))
                    ((MsiPackage)package).ProductCode.Current = Guid.Parse(productCode);

                if(perMachine.HasValue)
                    package.PerMachine.Current = perMachine.Value;

                if(operation.HasValue)
                    package.Operation = operation.Value;

            }

        }

        /// <summary>
        /// Each package's detected install state is recorded here, and state is the only field this
        /// overload sets.
        /// </summary>
        private void DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e) {

            this.SetPackage(e.PackageId, e.State);

        }

        private void DetectPackageBegin(object sender, DetectPackageBeginEventArgs e) {
        }

        private void DetectMsiFeature(object sender, DetectMsiFeatureEventArgs e) {
        }

        private void DetectForwardCompatibleBundle(object sender, DetectForwardCompatibleBundleEventArgs e) {
        }

        /// <summary>
        /// This is the only place detection finishes: it detaches the handlers and raises
        /// Completed.
        /// </summary>
        private void DetectComplete(object sender, DetectCompleteEventArgs e) {
            this.CompleteDetection(e.Status);
        }

        private void DetectCompatiblePackage(object sender, DetectCompatiblePackageEventArgs e) {
        }

        private void DetectBegin(object sender, DetectBeginEventArgs e) {
        }
    }
}
