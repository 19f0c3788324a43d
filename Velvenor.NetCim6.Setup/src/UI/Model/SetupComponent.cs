/*
 * Bindable model of one installable component in the setup UI. It holds identity, applicability
 * and state fixed at construction, plus a chosen action that can change. Only Action raises change
 * notification, because nothing else changes after the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalaSoft.MvvmLight;
using SetupAPI = Velvenor.NetCim6.Setup;
using Velvenor.NetCim6.Setup.UI.ViewModel;
using CommonServiceLocator;

namespace Velvenor.NetCim6.Setup.UI.Model
{
    public class SetupComponent : ViewModelBase
    {

        private SetupComponentAction action;
        /// <summary>
        /// AvailableActions maps each action's enum name to its display name, so a view can bind to
        /// the key and show the value; a duplicate action makes ToDictionary throw
        /// ArgumentException.
        /// </summary>
        public SetupComponent(string id, string displayName, IEnumerable<SetupComponentAction> availableActions,
            SetupComponentAction action, SetupComponentState state, bool applicable)
        {
            this.ID = id;
            this.DisplayName = displayName;

            AvailableActions = availableActions.ToDictionary(x => x.ToString(), x => x.ToDisplayName());

            this.Applicable = applicable;
            this.State = state;
            this.Action = action;
        }

        public string ID { get; private set; }
        public string DisplayName { get; private set; }
        public bool Applicable { get; private set; }
        public IDictionary<string, string> AvailableActions { get; private set; }

        /// <summary>
        /// The setter notifies even when the value is unchanged, including the first assignment
        /// made by the constructor.
        /// </summary>
        public SetupComponentAction Action
        {
            get { return action; }
            set
            {
                action = value;
                base.RaisePropertyChanged("Action");

            }
        }

        public SetupComponentState State { get; private set; }
        public string StateDisplayName
        {
            get { return State.ToDisplayName(); }
        }
    }
}
