/*
 * View model for the setup planning step. It holds a PlanningCompleted flag, validated by the
 * MustBeTrue rule on each assignment. Its save command writes the current setup configuration
 * through the ISetupConfigurationService from the service locator to a timestamped XML file in the
 * temp folder, then opens Explorer with that file selected. Any exception is caught and shown as
 * an error box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using CommonServiceLocator;
using Velvenor.NetCim6.Setup.UI.Service;
using Velvenor.NetCim6.Setup.UI.Validation;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    public class PlanViewModel : ViewModelBaseValidation
    {
        #region Private Member Variables

        private bool planningCompleted;

        private RelayCommand saveSetupConfiguration;
        #endregion Private Member Variables

        #region Constructors

        public PlanViewModel()
        {
            // The can-execute delegate returns true, so the command is never disabled.
            this.saveSetupConfiguration = new RelayCommand(() => DoSaveSetupConfiguration(), () => true);
        }

        #endregion Constructors

        #region Public Properties

        [MustBeTrue]
        public bool PlanningCompleted
        {
            get
            {
                return this.planningCompleted;
            }
            set
            {
                this.planningCompleted = value;
                this.RaisePropertyChanged(() => this.PlanningCompleted);
                // Validation runs after the change notification on every set, even when the value
                // is unchanged.
                this.ValidateProperty(value, "PlanningCompleted");
            }
        }
        #endregion Public Properties

        #region Commands

        public ICommand SaveSetupConfiguration
        {
            get
            {
                return this.saveSetupConfiguration;
            }
        }
        #endregion Commands

        #region Commanding Methods

        private void DoSaveSetupConfiguration()
        {
            // The stamp is local time to the second, 14 digits, so two saves within one second
            // produce the same path.
            var filePath = Path.Combine(Environment.ExpandEnvironmentVariables("%TEMP%"), $"NetCimSetupConfig_{DateTime.Now.ToString("yyyyMMddHHmmss")}.xml");

            try
            {
                (ServiceLocator.Current.GetService(typeof(ISetupConfigurationService)) as ISetupConfigurationService).Save(filePath);

                // Display file location
                var process = new Process();
                process.StartInfo = new ProcessStartInfo();
                process.StartInfo.FileName = "explorer";
                // The quotes keep a path containing spaces as one argument to the /select switch.
                process.StartInfo.Arguments = $"/select,\"{filePath}\"";
                process.Start();
            }
            catch
            {
                // The bare catch also covers a null service from the as-cast and a failed Explorer
                // launch, so this message can appear even after the file was written.
                MessageBox.Show($"Failed to save configuration file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion Commanding Methods
    }
}
