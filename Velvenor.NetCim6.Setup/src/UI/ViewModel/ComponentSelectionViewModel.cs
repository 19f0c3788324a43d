using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using GalaSoft.MvvmLight;
using Velvenor.NetCim6.Setup.UI.Model;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    /// <summary>
    /// View models the selectable properties and relevant options for a component selection.
    /// </summary>
    public class ComponentSelectionViewModel : ViewModelBaseValidation
    {
        private ObservableCollection<SetupComponent> components;

        public ComponentSelectionViewModel()
        {
        }

        /// <summary>
        /// Gets the set of NetCim setup components.
        /// </summary>
        public ObservableCollection<SetupComponent> Components
        {
            get { return components; }
            private set { components = value; RaisePropertyChanged("Components"); }
        }

        public void InitializeComponents(IEnumerable<SetupComponent> components)
        {
            var allComponents = new ObservableCollection<SetupComponent>();

            // The input is copied into a new collection, which is then assigned in one step so
            // that a single PropertyChanged is raised; a null argument throws.
            components.ToList().ForEach(x => allComponents.Add(x));

            Components = allComponents;
        }
    }
}
