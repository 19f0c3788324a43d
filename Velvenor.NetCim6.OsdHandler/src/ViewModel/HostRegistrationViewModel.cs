/*
 * Collects the data needed to register a host: name, SMBIOS GUID, host group, hardware type and
 * three option flags. Each setter raises change notification and validates the new value against
 * its data annotations. Validation results reach CanSave through ErrorsChanged, and CanSave gates
 * SaveCommand. Init fills the host group and hardware type choices from INetCimClientService;
 * until it runs, both lists are empty. Save disables the command and passes the values to
 * IHostRegistrationService on a worker thread. CanSave turns on again only through CompleteSave or
 * a later ErrorsChanged event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using Velvenor.NetCim6.OsdHandler.Core;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Velvenor.NetCim6.OsdHandler.Service;
using CommonServiceLocator;

namespace Velvenor.NetCim6.OsdHandler.ViewModel
{
    public class HostRegistrationViewModel : ViewModelBaseValidation
    {
        private string hostName;
        private Guid smBiosGuid;

        private INetCimClientService netCimClientService;

        private IDictionary<int, string> availableHostGroups;
        private IDictionary<int, string> availableHardwareTypes;

        private int hostGroupID;
        private int hardwareTypeID;

        private bool canSave;

        private bool multicastEnabled;
        private bool createJob;
        private bool shutdownEnabled;

        private RelayCommand saveCommand;

        public HostRegistrationViewModel()
        {
            ErrorsChanged += HostViewModel_ErrorsChanged;

            saveCommand = new RelayCommand(() => Save(), () => CanSave);

            // Resolved once here; Init uses this one instance to load both choice lists.
            netCimClientService = ServiceLocator.Current.GetService(typeof(INetCimClientService)) as INetCimClientService;

            AvailableHostGroups = new Dictionary<int, string>();
            AvailableHardwareTypes = new Dictionary<int, string>();

            // init values
            MulticastEnabled = false;
            CreateJob = true;
            ShutdownEnabled = false;

            // Validates with the defaults in place. HostName is still null at this point, and the
            // Required attribute rejects null.
            Validate();
        }

        public RegisterHostState RegisterHostState { get; set; }


        public bool CreateJob
        {
            get { return createJob; }
            set
            {
                createJob = value; RaisePropertyChanged("CreateJob");
                ValidateProperty(value, "CreateJob");
            }
        }

        public bool ShutdownEnabled
        {
            get { return shutdownEnabled; }
            set
            {
                shutdownEnabled = value;
                RaisePropertyChanged("ShutdownEnabled");
                ValidateProperty(value, "ShutdownEnabled");
            }
        }

        public bool MulticastEnabled
        {
            get { return multicastEnabled; }
            set
            {
                multicastEnabled = value;
                RaisePropertyChanged("MulticastEnabled");
                ValidateProperty(value, "MulticastEnabled");
            }
        }

        public bool CanSave
        {
            get { return canSave; }
            set
            {

                canSave = value;
                RaisePropertyChanged("CanSave");
                if (saveCommand != null)
                    saveCommand.RaiseCanExecuteChanged();
            }
        }



        public ICommand SaveCommand
        {
            get { return saveCommand; }
        }


        /// <summary>
        /// Accepts 2 to 15 characters, each a hyphen or a word character other than underscore; the
        /// lookahead and lookbehind forbid a hyphen at either end. For example, "PC-01" passes,
        /// while "-PC01", "PC01-", "PC_01" and "A" fail.
        /// </summary>
        [RegularExpression(@"^((?!-)(((?!_)\w|-){2,15})(?<!-))$")]
        [Required]
        public string HostName
        {
            get
            {
                return hostName;
            }
            set
            {
                hostName = value;
                RaisePropertyChanged("HostName");
                ValidateProperty(value, "HostName");
            }
        }

        [Required]
        public Guid SMBiosGuid
        {
            get { return smBiosGuid; }
            set
            {
                smBiosGuid = value;
                RaisePropertyChanged("SMBiosGuid");
                ValidateProperty(value, "SMBiosGuid");
            }
        }

        /// <summary>
        /// The 1 to 9999 range rejects the initial 0, so the form stays invalid until a host group
        /// is chosen; for example, 0 fails and 12 passes.
        /// </summary>
        [Required]
        [System.ComponentModel.DataAnnotations.Range(1, 9999)]
        public int HostGroupID
        {

            get
            {
                return hostGroupID;
            }

            set
            {
                hostGroupID = value;
                RaisePropertyChanged("HostGroupID");
                ValidateProperty(value, "HostGroupID");
            }
        }

        /// <summary>
        /// Uses the same 1 to 9999 range as HostGroupID, so the initial 0 fails until a hardware
        /// type is chosen.
        /// </summary>
        [Required]
        [System.ComponentModel.DataAnnotations.Range(1, 9999)]
        public int HardwareTypeID
        {
            get { return hardwareTypeID; }
            set
            {
                hardwareTypeID = value;
                RaisePropertyChanged("HardwareTypeID");
                ValidateProperty(value, "HardwareTypeID");
            }
        }

        public IDictionary<int, string> AvailableHostGroups
        {
            get { return availableHostGroups; }
            set { availableHostGroups = value; RaisePropertyChanged("AvailableHostGroups"); }
        }

        public IDictionary<int, string> AvailableHardwareTypes
        {
            get { return availableHardwareTypes; }
            set { availableHardwareTypes = value; RaisePropertyChanged("AvailableHardwareTypes");
                ValidateProperty(value, "AvailableHardwareTypes");
            }
        }

        public void Init()
        {
            // A null result leaves the current dictionary as it is; a non-null result replaces it
            // completely.
            var result = netCimClientService.ListHostGroups();

            if (result != null)
            {
                // ToDictionary throws on duplicate IDs, so each ID from the service must be
                // unique.
                AvailableHostGroups = result.ToDictionary(x => x.ID, x => x.Name);
            }

            var hardwareResult = netCimClientService.ListHardwareTypes();

            if (hardwareResult != null)
            {
                AvailableHardwareTypes = hardwareResult.ToDictionary(x => x.ID, x => x.Name);
            }

            // Re-validates once both lists are loaded, so CanSave reflects the state after
            // loading.
            Validate();
        }

        private void BeginSave()
        {

            // Setting CanSave to false disables SaveCommand through its CanExecute until
            // CompleteSave or an ErrorsChanged event sets it again.
            CanSave = false;
        }

        public void CompleteSave()
        {
            CanSave = true;
        }

        private void Save()
        {
            BeginSave();
            // The task is not awaited. The lambda reads the properties on the worker thread when
            // it runs, not when Save is called.
            Task.Run(() => ServiceLocator.Current.GetInstance<IHostRegistrationService>().RegisterHost(HostName, SMBiosGuid, HardwareTypeID, HostGroupID, CreateJob, ShutdownEnabled, MulticastEnabled));
        }

        /// <summary>
        /// Every validation change overwrites CanSave with IsValid, even while a save started by
        /// Save is still running.
        /// </summary>
        private void HostViewModel_ErrorsChanged(object sender, System.ComponentModel.DataErrorsChangedEventArgs e)
        {
            CanSave = IsValid;
        }


    }
}
