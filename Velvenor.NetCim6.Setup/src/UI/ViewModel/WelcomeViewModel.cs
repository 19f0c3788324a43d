/*
 * Builds the welcome page's requirements text by loading an RTF file embedded in this assembly
 * into a FlowDocument during construction, then exposes it read-only through Requirements.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Documents;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    public class WelcomeViewModel : ViewModelBaseValidation
    {
        private FlowDocument requirements;

        public WelcomeViewModel()
        {
            LoadRequirements();
        }

        public FlowDocument Requirements
        {
            get
            {
                return requirements;
            }
            private set
            {
                requirements = value;
                RaisePropertyChanged("Requirements");
            }
        }

        private void LoadRequirements()
        {
            Assembly assemblyInfo = Assembly.GetExecutingAssembly();
            // Full manifest resource name; GetManifestResourceStream returns null unless it
            // matches an embedded resource exactly.
            var documentContent = "Velvenor.NetCim6.Setup.UI.Resource.Requirements.rtf";
            // Assigning through the setter raises the change notice for the new, still empty
            // document before its content is loaded.
            Requirements = new FlowDocument();
            // The range spans the whole empty document, so Load fills that same document in place.
            var textRange = new TextRange(Requirements.ContentStart, Requirements.ContentEnd);
            using (var stream = assemblyInfo.GetManifestResourceStream(documentContent))
            {
                textRange.Load(stream, DataFormats.Rtf);
            }
        }
    }
}
