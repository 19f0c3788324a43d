/*
 * Bindable boot-menu entry for one OSD sequence, exposing its identity, version and last
 * rapid-recovery time. Its boot and recover commands are always executable; each invocation
 * resolves IBootMenuService from the service locator and passes this sequence to BootSequence or
 * RecoverSequence.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using CommonServiceLocator;
using Velvenor.NetCim6.OsdHandler.Service;
using System;
using System.Windows.Input;

namespace Velvenor.NetCim6.OsdHandler.Model
{
    public class OsdSequence : ViewModelBase
    {
        public OsdSequence()
        {
            // Null means no rapid recovery is recorded, which makes LastRapidRecoveryTimeText
            // empty.
            LastRapidRecoveryTime = null;

            bootCommand = new RelayCommand(() => { DoBoot(); }, () => { return true; });
            recoverCommand = new RelayCommand(() => { DoRecover(); }, () => { return true; });
        }

        private RelayCommand bootCommand;
        private RelayCommand recoverCommand;
        private DateTime? lastRapidRecoveryTime;

        public Int32 ID { get; set; }

        public String Name { get; set; }

        public String VirtualOSPackagePath { get; set; }

        public Int32 Version { get; set; }

        public DateTime? LastRapidRecoveryTime
        {
            get
            {
                return lastRapidRecoveryTime;
            }

            set
            {
                lastRapidRecoveryTime = value;
                RaisePropertyChanged("LastRapidRecoveryTime");
                // The text property has no setter of its own, so it is notified here whenever the
                // time changes; otherwise bound text would keep the old value.
                RaisePropertyChanged(() => LastRapidRecoveryTimeText);
            }
        }

        public String LastRapidRecoveryTimeText
        {
            get
            {
                if (LastRapidRecoveryTime.HasValue)
                {
                    // ToLocalTime converts Utc and Unspecified values to local time and leaves
                    // Local ones unchanged; the result is in 24-hour form, so 2 PM local shows as
                    // 14:00:00.
                    return String.Format("Last rapid recovery: {0}", LastRapidRecoveryTime.Value.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        public ICommand BootCommand
        {
            get { return bootCommand; }
        }

        public ICommand RecoverCommand
        {
            get { return recoverCommand; }
        }

        private void DoBoot()
        {
            // The service is looked up on every invocation rather than cached in the constructor.
            IBootMenuService bootMenuService = (IBootMenuService)ServiceLocator.Current.GetService(typeof(IBootMenuService));
            bootMenuService.BootSequence(this);
        }

        private void DoRecover()
        {
            IBootMenuService bootMenuService = (IBootMenuService)ServiceLocator.Current.GetService(typeof(IBootMenuService));
            bootMenuService.RecoverSequence(this);
        }
    }
}
