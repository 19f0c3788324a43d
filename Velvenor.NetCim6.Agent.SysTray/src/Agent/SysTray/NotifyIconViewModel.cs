/*
 * Supplies the tray icon with an exit command. The command is built on a minimal ICommand that
 * runs a stored action and checks an optional predicate to decide whether it may run.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Velvenor.NetCim6.Agent.SysTray.ViewModel;

namespace Velvenor.NetCim6.Agent.SysTray {
    /// <summary>
    /// Provides bindable properties and commands for the NotifyIcon.
    /// </summary>
    public class NotifyIconViewModel {
        /// <summary>
        /// Shuts down the application.
        /// </summary>
        public ICommand ExitApplicationCommand {
            get {
                // Each read of the property builds a fresh command with no CanExecuteFunc, so it
                // is always enabled.
                return new DelegateCommand {
                    CommandAction = () => {
                        Application.Current.Shutdown();
                    }
                };
            }
        }
    }

    /// <summary>
    /// Simplistic delegate command.
    /// </summary>
    public class DelegateCommand : ICommand {
        public Action CommandAction { get; set; }
        public Func<bool> CanExecuteFunc { get; set; }

        public void Execute(object parameter) {
            CommandAction();
        }

        public bool CanExecute(object parameter) {
            // A missing predicate means the command is always enabled.
            return CanExecuteFunc == null  || CanExecuteFunc();
        }

        /// <summary>
        /// Subscribers are handed to WPF's CommandManager, so re-evaluation follows its requery
        /// events, not calls from this class.
        /// </summary>
        public event EventHandler CanExecuteChanged {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }

}
