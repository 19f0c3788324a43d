/*
 * Drives a setup wizard. It keeps an ordered list of pages and a current page, and exposes five
 * navigation commands. On each page change it recomputes the buttons' visibility and enabled
 * flags. Next and Back walk the list and skip pages whose Enabled flag is off. Leaving the
 * component selection page switches the component-specific pages on or off according to each
 * selected component's action and state. ChangeView subscribes to the new page's validation so
 * that Next, Back, Apply and Finish track its validity, and it starts planning or applying through
 * Actions when the plan or apply page is reached.
 */
using System.Windows.Threading;

using GalaSoft.MvvmLight.CommandWpf;

using CommonServiceLocator;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Linq;
   using System.Windows;
   using System.Windows.Input;
   using System.Windows.Media;

   using GalaSoft.MvvmLight;

   using Velvenor.NetCim6.Setup.UI.Model;
   using Velvenor.NetCim6.Setup.UI.View;

   /// <summary>
   /// Wizard state holder bound by the main window; all navigation goes through ChangeView so the
   /// current page, button states and validation subscription stay in step.
   /// </summary>
   public class MainViewModel : ViewModelBase
   {
      /// <summary>
      /// Assigned only at the end of the constructor; until then the CanX setters find these null
      /// and skip RaiseCanExecuteChanged.
      /// </summary>
      private RelayCommand cancelCommand;
      private RelayCommand backCommand;
      private RelayCommand nextCommand;
      private RelayCommand applyCommand;
      private RelayCommand finishCommand;

      private bool canCancel;
      private bool canBack;
      private bool canNext;
      private bool canApply;
      private bool canFinish;

      private Visibility cancelButtonVisibility;
      private Visibility backButtonVisibility;
      private Visibility nextButtonVisibility;
      private Visibility applyButtonVisibility;
      private Visibility finishButtonVisibility;

      /// <summary>
      /// A struct, so before the first ChangeView its Value is null; ChangeView checks for that
      /// before unsubscribing from a previous page.
      /// </summary>
      private KeyValuePair<int, ViewItem> currentView;

      private string windowName;

      #region PROPERTIES

      private ImageSource applyButtonIcon;
      private Visibility applyButtonIconVisibility;

      /// <summary>
      /// Sets the icon and flags first, then builds the page list and commands, then shows the
      /// first page; ChangeView needs both Views and the commands in place.
      /// </summary>
      public MainViewModel()
      {
         // The shield icon beside Apply is shown only when the OS supports UAC and the current
         // user is not elevated.
         this.ApplyCommandIcon = IconHelper.GetIcon(StockIconIdentifier.Shield);
         this.ApplyCommandIconVisibility = UserElevation.OperatingSystemSupportsUac && !UserElevation.UserIsElevated ? Visibility.Visible : Visibility.Collapsed;

         // A separate instance from the SharedSettingsView created for key 4 in the page list
         // below.
         this.SharedSettingsView = new SharedSettingsView();

         // These setters run before the commands exist, which is why each CanX setter null-checks
         // its command.
         this.CanCancel = true;
         this.CanBack = false;
         this.CanNext = false;
         this.CanApply = false;
         this.CanFinish = false;

         // Keys fix the order, and SortedList keeps them ascending, so a page's index equals its
         // key minus one here; Back and Next search by index. Pages with an empty SetupComponentID
         // are never toggled by Next and stay enabled. The apply page allows neither Next nor
         // Back.
         this.Views = new SortedList<int, ViewItem>
                      {
                         { 1, new ViewItem { View = new WelcomeView(), Enabled = true, CanNext = true, CanBack = false, SetupComponentID = string.Empty, Modes = ViewItemMode.Install | ViewItemMode.Uninstall } },
                         { 2, new ViewItem { View = new LicenseView(), Enabled = true, CanNext = true, CanBack = true, SetupComponentID = string.Empty, Modes = ViewItemMode.Install | ViewItemMode.Uninstall } },
                         { 3, new ViewItem { View = new ComponentSelectionView(), Enabled = true, CanNext = true, CanBack = true, SetupComponentID = string.Empty, Modes = ViewItemMode.Install | ViewItemMode.Uninstall } },
                         { 4, new ViewItem { View = new SharedSettingsView(), Enabled = true, CanNext = true, CanBack = true, SetupComponentID = "Shared" , Modes = ViewItemMode.Install } },
                         { 5, new ViewItem { View = new ServerView(), Enabled = true, CanNext = true, CanBack = true, SetupComponentID = "Server" , Modes = ViewItemMode.Install } },
                         { 6, new ViewItem { View = new WebConsoleView(), Enabled = true, CanNext = true, CanBack = true, SetupComponentID = "Server" , Modes = ViewItemMode.Install } },
                         { 7, new ViewItem { View = new AgentBinariesView(), Enabled = true, CanNext = true, CanBack = true, SetupComponentID = "Server" , Modes = ViewItemMode.Install } },
                         { 8, new ViewItem { View = new ContentServerView(), Enabled = true, CanNext = true, CanBack = true, SetupComponentID = "ContentServer" , Modes = ViewItemMode.Install } },
                          { 9, new ViewItem { View = new PxeServerView(), Enabled = true, CanNext = true, CanBack = true, SetupComponentID = "ContentServer" , Modes = ViewItemMode.Install } },
                         { 10, new ViewItem { View = new BootImageToolView(), Enabled = true, CanNext = true, CanBack = true, SetupComponentID = "BootImageManagement" , Modes = ViewItemMode.Install } },
                         { 11, new ViewItem { View = new VirtualOSToolView(), Enabled = true, CanNext = true, CanBack = true, SetupComponentID = "VirtualOSManagement" , Modes = ViewItemMode.Install } },
                         { 12, new ViewItem { View = new PlanView(), Enabled = true, CanNext = true, CanBack = true, SetupComponentID = string.Empty, Modes = ViewItemMode.Install | ViewItemMode.Uninstall } },
                         { 13, new ViewItem { View = new ApplyView(), Enabled = true, CanNext = false, CanBack = false , SetupComponentID = string.Empty, Modes = ViewItemMode.Install | ViewItemMode.Uninstall } }
                      };

         // Each canExecute reads the matching CanX property, and each CanX setter calls
         // RaiseCanExecuteChanged so bound buttons re-query at once.
         this.cancelCommand = new RelayCommand(() => this.Cancel(), () => this.CanCancel);
         this.backCommand = new RelayCommand(() => this.Back(), () => this.CanBack);
         this.nextCommand = new RelayCommand(() => this.Next(), () => this.CanNext);
         this.applyCommand = new RelayCommand(() => this.Apply(), () => this.CanApply);
         this.finishCommand = new RelayCommand(() => this.Finish(), () => this.CanFinish);

         // First call: no previous page exists yet, so nothing is unsubscribed before the welcome
         // page is shown.
         this.ChangeView(this.Views.First());
      }

      public string WindowName
      {
         get
         {
            return this.windowName;
         }

         set
         {
            this.windowName = value;
            this.RaisePropertyChanged("WindowName");
         }
      }

      public ImageSource ApplyCommandIcon
      {
         get
         {
            return this.applyButtonIcon;
         }

         set
         {
            this.applyButtonIcon = value;
            this.RaisePropertyChanged("ApplyCommandIcon");
         }
      }

      public Visibility ApplyCommandIconVisibility
      {
         get
         {
            return this.applyButtonIconVisibility;
         }

         set
         {
            this.applyButtonIconVisibility = value;
            this.RaisePropertyChanged("ApplyCommandIconVisibility");
         }
      }

      public Visibility CancelButtonVisibility
      {
         get
         {
            return this.cancelButtonVisibility;
         }

         set
         {
            this.cancelButtonVisibility = value;

            this.RaisePropertyChanged("CancelButtonVisibility");
         }
      }

      public Visibility BackButtonVisibility
      {
         get
         {
            return this.backButtonVisibility;
         }

         set
         {
            this.backButtonVisibility = value;

            this.RaisePropertyChanged("BackButtonVisibility");
         }
      }

      public Visibility NextButtonVisibility
      {
         get
         {
            return this.nextButtonVisibility;
         }

         set
         {
            this.nextButtonVisibility = value;

            this.RaisePropertyChanged("NextButtonVisibility");
         }
      }

      public Visibility ApplyButtonVisibility
      {
         get
         {
            return this.applyButtonVisibility;
         }

         set
         {
            this.applyButtonVisibility = value;

            this.RaisePropertyChanged("ApplyButtonVisibility");
         }
      }

      public Visibility FinishButtonVisibility
      {
         get
         {
            return this.finishButtonVisibility;
         }

         set
         {
            this.finishButtonVisibility = value;

            this.RaisePropertyChanged("FinishButtonVisibility");
         }
      }

      public SortedList<int, ViewItem> Views { get; private set; }

      /// <summary>
      /// The setter only stores the value and notifies; button states and validation hooks are
      /// updated by ChangeView, not here.
      /// </summary>
      public KeyValuePair<int, ViewItem> CurrentView
      {
         get
         {
            return this.currentView;
         }

         set
         {
            this.currentView = value;

            this.RaisePropertyChanged("CurrentView");
         }
      }

      public SharedSettingsView SharedSettingsView { get; set; }

      /// <summary>
      /// May be null; every call through it (close, planning, apply) is skipped in that case.
      /// </summary>
      public IMainActions Actions { get; set; }

      /// <summary>
      /// Like the other four CanX setters: stores, notifies bindings, then refreshes the command's
      /// executable state once the command exists.
      /// </summary>
      public bool CanCancel
      {
         get
         {
            return this.canCancel;
         }

         set
         {
            this.canCancel = value;
            this.RaisePropertyChanged("CanCancel");

            if (this.cancelCommand != null)
            {
               this.cancelCommand.RaiseCanExecuteChanged();
            }
         }
      }

      public bool CanBack
      {
         get
         {
            return this.canBack;
         }

         set
         {
            this.canBack = value;
            this.RaisePropertyChanged("CanBack");

            if (this.backCommand != null)
            {
               this.backCommand.RaiseCanExecuteChanged();
            }
         }
      }

      public bool CanNext
      {
         get
         {
            return this.canNext;
         }

         set
         {
            this.canNext = value;
            this.RaisePropertyChanged("CanNext");

            if (this.nextCommand != null)
            {
               this.nextCommand.RaiseCanExecuteChanged();
            }
         }
      }

      public bool CanApply
      {
         get
         {
            return this.canApply;
         }

         set
         {
            this.canApply = value;
            this.RaisePropertyChanged("CanApply");

            if (this.applyCommand != null)
            {
               this.applyCommand.RaiseCanExecuteChanged();
            }
         }
      }

      public bool CanFinish
      {
         get
         {
            return this.canFinish;
         }

         set
         {
            this.canFinish = value;
            this.RaisePropertyChanged("CanFinish");

            if (this.finishCommand != null)
            {
               this.finishCommand.RaiseCanExecuteChanged();
            }
         }
      }

      #endregion

      #region COMMANDS

      public ICommand CancelCommand
      {
         get
         {
            return this.cancelCommand;
         }
      }

      public ICommand BackCommand
      {
         get
         {
            return this.backCommand;
         }
      }

      public ICommand NextCommand
      {
         get
         {
            return this.nextCommand;
         }
      }

      public ICommand ApplyCommand
      {
         get
         {
            return this.applyCommand;
         }
      }

      public ICommand FinishCommand
      {
         get
         {
            return this.finishCommand;
         }
      }

      /// <summary>
      /// Cancel is switched off before moving on, so the apply run cannot be cancelled from the
      /// buttons. Next is called directly and checks the plan page item's own CanNext, which is
      /// true, not the CanNext property that the error handler forces to false on that page.
      /// </summary>
      private void Apply()
      {
         this.CanCancel = false;
         this.Next();
      }

      /// <summary>
      /// Finish and Cancel both just close the UI through Actions.
      /// </summary>
      private void Finish()
      {
         if (this.Actions != null)
         {
            this.Actions.CloseUI();
         }
      }

      private void Cancel()
      {
         if (this.Actions != null)
         {
            this.Actions.CloseUI();
         }
      }

      #endregion

      #region PRIVATE METHODS

      private void Back()
      {
         bool viewFound = false;

         if (this.currentView.Value.View.GetType() == typeof(PlanView))
         {
            // Always run planning again when having a look at the plan, otherwise you can get incorrect plans
            var planViewModel = ServiceLocator.Current.GetInstance<PlanViewModel>();
            planViewModel.PlanningCompleted = false;
         }

         // Position of the current page in the sorted list; the search below moves by position,
         // not by key.
         int currentViewIndex = this.Views.IndexOfKey(this.CurrentView.Key);

         // A page whose item forbids Back ends the search at once, so the view stays put.
         if (!this.CurrentView.Value.CanBack)
         {
            viewFound = true;
         }

         KeyValuePair<int, ViewItem>? prevViewItem = null;
         // Walks downward to the nearest enabled page. Example: from key 8 (index 7) with keys 5
         // to 7 disabled, x tries 6, 5 and 4, then stops at index 3 (key 4) if that page is
         // enabled.
         int x = currentViewIndex - 1;

         while (!viewFound && !prevViewItem.HasValue)
         {
            // Running off either end ends the loop with no target, and the current page stays.
            if (x > (this.Views.Count - 1) || x < 0)
            {
               viewFound = true;
            }
            else
            {
               KeyValuePair<int, ViewItem> viewItem = this.Views.ElementAt(x);

               if (viewItem.Value.Enabled)
               {
                  prevViewItem = viewItem;
               }
            }

            x--;
         }

         if (prevViewItem.HasValue)
         {
            this.ChangeView(prevViewItem.Value);
         }
      }

      /// <summary>
      /// Raised by the current page's validating view model; sender is cast to
      /// ViewModelBaseValidation to read IsValid, and the current page type decides which buttons
      /// follow it.
      /// </summary>
      private void ViewModelErrorsChanged(object sender, DataErrorsChangedEventArgs e)
      {
         if (this.CurrentView.Value.View.GetType() == typeof(PlanView))
         {
            // On the plan page, validity gates Apply and Next stays off because Apply is the way
            // forward.
            this.CanApply = ((ViewModelBaseValidation)sender).IsValid;
            this.CanNext = false;
            // Back from the plan page also needs a valid plan, on top of the item's own CanBack.
            this.CanBack = this.CurrentView.Value.CanBack && ((ViewModelBaseValidation)sender).IsValid;
         }
         else if (this.CurrentView.Value.View.GetType() == typeof(ApplyView))
         {
            // On the apply page, Finish becomes available once its view model reports valid.
            this.CanFinish = ((ViewModelBaseValidation)sender).IsValid;
            this.CanNext = false;
         }
         else
         {
            // Ordinary pages: Apply is off and Next needs both the item's CanNext and validity;
            // CanBack is left as ChangeView set it.
            this.CanApply = false;
            this.CanNext = this.CurrentView.Value.CanNext && ((ViewModelBaseValidation)sender).IsValid;
         }
      }

      /// <summary>
      /// Order matters: unsubscribe from the old page, switch the page, set visibility, reset flags
      /// from the item, subscribe and validate, then trigger planning or apply.
      /// </summary>
      private void ChangeView(KeyValuePair<int, ViewItem> newView)
      {
         ViewModelBaseValidation viewModel = null;

         if (this.CurrentView.Value != null)
         {
            viewModel = (ViewModelBaseValidation)this.CurrentView.Value.View.DataContext;

            if (viewModel != null)
            {
               // Without this, errors from a page that is no longer shown would still change the
               // buttons.
               viewModel.ErrorsChanged -= this.ViewModelErrorsChanged;
            }
         }

         this.CurrentView = newView;
         // Reads currentView, so it must run after the assignment above.
         this.SetButtonStates();

         // Defaults come from the page item; the error handler subscribed below can then narrow
         // them based on validity.
         this.CanNext = this.CurrentView.Value.CanNext;
         this.CanBack = this.CurrentView.Value.CanBack;

         viewModel = (ViewModelBaseValidation)this.CurrentView.Value.View.DataContext;

         if (viewModel != null)
         {
            // Subscribing before Validate lets any ErrorsChanged raised during validation reach
            // the handler.
            viewModel.ErrorsChanged += this.ViewModelErrorsChanged;
            viewModel.Validate();
         }

         // Planning or apply starts only after the page is current and its validation is hooked
         // up, so results reach the right handler.
         if (this.CurrentView.Value.View.GetType() == typeof(PlanView))
         {
            if (this.Actions != null)
            {
               this.Actions.InvokePlanning();
            }
         }
         else if (this.CurrentView.Value.View.GetType() == typeof(ApplyView))
         {
            if (this.Actions != null)
            {
               this.Actions.InvokeApply();
            }
         }
      }

      /// <summary>
      /// Before moving on, does page-specific work for the page being left, then searches forward
      /// for the next enabled page.
      /// </summary>
      private void Next()
      {
         bool viewFound = false;

         if (this.currentView.Value.View.GetType() == typeof(ComponentSelectionView))
         {
            // Prevent showing all component views when the component is already installed
            ComponentSelectionViewModel componentSelectionViewModel = ServiceLocator.Current.GetInstance<ComponentSelectionViewModel>();

            // The shared page is enabled if any selected component is to be present or repaired
            // while not installed, newer or older. Here no ID check applies, so any component
            // counts. Since && binds tighter than ||, the Uninstall branch stands alone, but this
            // page has only the Install mode.
            this.Views.Where(x => x.Value.SetupComponentID.Equals("Shared")).ToList().ForEach(
               x =>
                  {
                     x.Value.Enabled = componentSelectionViewModel.Components.Where(
                        y =>
                           {
                              return
                                 x.Value.Modes.HasFlag(ViewItemMode.Install)
                                 && (y.Action == SetupComponentAction.Present || y.Action == SetupComponentAction.Repair)
                                 && (y.State == SetupComponentState.NotInstalled || y.State == SetupComponentState.Newer || y.State == SetupComponentState.Older)
                                 || x.Value.Modes.HasFlag(ViewItemMode.Uninstall)
                                 && y.Action == SetupComponentAction.Absent;
                           }).Any();
                  });

            // Server pages (keys 5 to 7) depend only on the component with ID "Server". Example:
            // Server with Present and state NotInstalled enables them; with action Absent and
            // these Install-only pages, they are disabled.
            this.Views.Where(x => x.Value.SetupComponentID.Equals("Server")).ToList().ForEach(
               x =>
                  {
                     x.Value.Enabled = componentSelectionViewModel.Components.Where(
                        y =>
                           {
                              return
                                 y.ID == "Server" && (x.Value.Modes.HasFlag(ViewItemMode.Install)
                                 && (y.Action == SetupComponentAction.Present || y.Action == SetupComponentAction.Repair)
                                 && (y.State == SetupComponentState.NotInstalled || y.State == SetupComponentState.Newer || y.State == SetupComponentState.Older)
                                 || x.Value.Modes.HasFlag(ViewItemMode.Uninstall)
                                 && y.Action == SetupComponentAction.Absent);
                           }).Any();
                  });

            // Same test for the "ContentServer" component, covering keys 8 and 9.
            this.Views.Where(x => x.Value.SetupComponentID.Equals("ContentServer")).ToList().ForEach(
               x =>
                  {
                     x.Value.Enabled = componentSelectionViewModel.Components.Where(
                        y =>
                           {
                              return
                                 y.ID == "ContentServer" && (x.Value.Modes.HasFlag(ViewItemMode.Install)
                                 && (y.Action == SetupComponentAction.Present || y.Action == SetupComponentAction.Repair)
                                 && (y.State == SetupComponentState.NotInstalled || y.State == SetupComponentState.Newer || y.State == SetupComponentState.Older)
                                 || x.Value.Modes.HasFlag(ViewItemMode.Uninstall)
                                 && y.Action == SetupComponentAction.Absent);
                           }).Any();
                  });

            // Same test for the "BootImageManagement" component, covering key 10.
            this.Views.Where(x => x.Value.SetupComponentID.Equals("BootImageManagement")).ToList().ForEach(
               x =>
                  {
                     x.Value.Enabled = componentSelectionViewModel.Components.Where(
                        y =>
                           {
                              return
                                 y.ID == "BootImageManagement" && (x.Value.Modes.HasFlag(ViewItemMode.Install)
                                 && (y.Action == SetupComponentAction.Present || y.Action == SetupComponentAction.Repair)
                                 && (y.State == SetupComponentState.NotInstalled || y.State == SetupComponentState.Newer || y.State == SetupComponentState.Older)
                                 || x.Value.Modes.HasFlag(ViewItemMode.Uninstall)
                                 && y.Action == SetupComponentAction.Absent);

                           }).Any();

                  });

            // Same test for the "VirtualOSManagement" component, covering key 11.
            this.Views.Where(x => x.Value.SetupComponentID.Equals("VirtualOSManagement")).ToList().ForEach(
               x =>
                  {
                     x.Value.Enabled = componentSelectionViewModel.Components.Where(
                        y =>
                           {
                              return
                                 y.ID == "VirtualOSManagement" && (x.Value.Modes.HasFlag(ViewItemMode.Install)
                                 && (y.Action == SetupComponentAction.Present || y.Action == SetupComponentAction.Repair)
                                 && (y.State == SetupComponentState.NotInstalled || y.State == SetupComponentState.Newer || y.State == SetupComponentState.Older)
                                 || x.Value.Modes.HasFlag(ViewItemMode.Uninstall)
                                 && y.Action == SetupComponentAction.Absent);

                           }).Any();
                  });

            string machineHostName = NetworkInfoHelper.GetHostName();

            // True when the Server component is marked Absent, that is, when it is being removed.
            bool wsUninstall = componentSelectionViewModel.Components.Any(y => y.ID == "Server" && (y.Action == SetupComponentAction.Absent));

            SharedSettingsViewModel sharedViewModel = ServiceLocator.Current.GetInstance<SharedSettingsViewModel>();

            // If the server being removed is this machine, compared by host name ignoring case,
            // the shared server host name is cleared.
            if (wsUninstall && sharedViewModel.NetCimServerHostName.Equals(machineHostName, StringComparison.InvariantCultureIgnoreCase))
            {
               sharedViewModel.NetCimServerHostName = string.Empty;
            }
         }
         else if (this.currentView.Value.View.GetType() == typeof(ServerView))
         {
            var serverViewModel = ServiceLocator.Current.GetInstance<ServerViewModel>();
            // The password is read straight from the view's password control and copied into the
            // view model when the page is left.
            serverViewModel.ServiceLoginPassword = ((ServerView)this.currentView.Value.View).ServiceLoginPassword.SecurePassword;
         }
         else if (this.currentView.Value.View.GetType() == typeof(ContentServerView))
         {
            var contentServerViewModel = ServiceLocator.Current.GetInstance<ContentServerViewModel>();
            contentServerViewModel.ServiceLoginPassword = ((ContentServerView)this.currentView.Value.View).ServiceLoginPassword.SecurePassword;
         }
         else if (this.currentView.Value.View.GetType() == typeof(PxeServerView))
         {
            var pxeServerViewModel = ServiceLocator.Current.GetInstance<PxeServerViewModel>();
            pxeServerViewModel.ServiceLoginPassword = ((PxeServerView)this.currentView.Value.View).ServiceLoginPassword.SecurePassword;
         }

         // Forward counterpart of the search in Back.
         int currentViewIndex = this.Views.IndexOfKey(this.CurrentView.Key);

         if (!this.CurrentView.Value.CanNext)
         {
            viewFound = true;
         }

         KeyValuePair<int, ViewItem>? nextViewItem = null;
         // Example: leaving key 3 (index 2) with no component selected for install disables keys 4
         // to 11, so index runs from 3 up to 11 and lands on key 12, the plan page, which is never
         // disabled.
         int index = currentViewIndex + 1;

         while (!viewFound && !nextViewItem.HasValue)
         {
            // Past the last page there is no target, and the view stays.
            if (index > (this.Views.Count - 1) || index < 0)
            {
               viewFound = true;
            }
            else
            {
               KeyValuePair<int, ViewItem> viewItem = this.Views.ElementAt(index);

               if (viewItem.Value.Enabled)
               {
                  nextViewItem = viewItem;
               }
            }

            index++;
         }

         if (nextViewItem.HasValue)
         {
            this.ChangeView(nextViewItem.Value);
         }
      }

      /// <summary>
      /// Plan page shows Apply instead of Next; apply page shows only Finish; every other page
      /// shows Cancel, Back and Next.
      /// </summary>
      private void SetButtonStates()
      {
         if (this.currentView.Value.View.GetType() == typeof(PlanView))
         {
            this.CancelButtonVisibility = Visibility.Visible;
            this.BackButtonVisibility = Visibility.Visible;
            this.ApplyButtonVisibility = Visibility.Visible;
            this.NextButtonVisibility = Visibility.Collapsed;
            this.FinishButtonVisibility = Visibility.Collapsed;
         }
         else if (this.currentView.Value.View.GetType() == typeof(ApplyView))
         {
            this.FinishButtonVisibility = Visibility.Visible;
            this.CancelButtonVisibility = Visibility.Collapsed;
            this.BackButtonVisibility = Visibility.Collapsed;
            this.NextButtonVisibility = Visibility.Collapsed;
            this.ApplyButtonVisibility = Visibility.Collapsed;
         }
         else
         {
            this.CancelButtonVisibility = Visibility.Visible;
            this.BackButtonVisibility = Visibility.Visible;
            this.NextButtonVisibility = Visibility.Visible;
            this.ApplyButtonVisibility = Visibility.Collapsed;
            this.FinishButtonVisibility = Visibility.Collapsed;
         }
      }
      #endregion
   }
}
