using Velvenor.NetCim6.OsdHandler.Model;
using Velvenor.NetCim6.OsdHandler.Service;
using Velvenor.NetCim6.OsdHandler.View;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace Velvenor.NetCim6.OsdHandler.ViewModel
{

    /// <summary>
    /// View model used by the Main view
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private Page currentPage;
        private Visibility footerStatusVisibility;
        private Visibility closeButtonVisibility;
        private Visibility splitterVisibility;
        private Visibility hostNameVisibility;
        private HandlerActivityState footerState;
        private RelayCommand<System.Windows.Input.MouseEventArgs> windowMouseMoveCommand;
        private RelayCommand<System.Windows.Input.KeyEventArgs> windowKeyDownCommand;
        private RelayCommand<System.Windows.Input.TouchEventArgs> windowTouchDownCommand;
        private RelayCommand<System.Windows.Navigation.NavigationEventArgs> frameNavigatedCommand;
        private RelayCommand closeCommand;
        private System.Timers.Timer timer;
        private string footerStatusMessage;
        private int mouseMoveCounter;
        private int footerHeight;
        private int headerHeight;
        private string currentTimeText;
        private FirmwareType firmwareType;
        private string hostName;

        public MainViewModel()
        {
            FooterStatusVisibility = System.Windows.Visibility.Collapsed;
            CloseButtonVisibility = System.Windows.Visibility.Collapsed;
            // Hidden, unlike Collapsed, still reserves the splitter's layout space.
            SplitterVisibility = System.Windows.Visibility.Hidden;
            HostNameVisibility = System.Windows.Visibility.Collapsed;
            FooterStatusMessage = string.Empty;

            windowMouseMoveCommand = new RelayCommand<MouseEventArgs>(e => WindowMouseMove(e));
            windowKeyDownCommand = new RelayCommand<KeyEventArgs>(e => WindowKeyDown(e));
            windowTouchDownCommand = new RelayCommand<TouchEventArgs>(e => WindowTouchDown(e));
            frameNavigatedCommand = new RelayCommand<NavigationEventArgs>(e => FrameNavigated(e));
            closeCommand = new RelayCommand(() => Close(), () => true);

            mouseMoveCounter = 0;
            currentTimeText = null;
            firmwareType = FirmwareType.Unknown;

            // Ticks every second, so the shown minute lags the real one by under a second.
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        public HandlerActivityState FooterState
        {
            get
            {
                return (footerState);
            }
            set
            {
                footerState = value;
                RaisePropertyChanged("FooterState");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, not the UI thread. The comparison means PropertyChanged
        /// fires only when the minute text changes, about once a minute instead of every tick. The
        /// first tick always sets it, because the field starts null.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Minute precision in 24-hour form: a clock showing 14:05 keeps that text until the
            // tick after 14:06 begins.
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm");

            if (CurrentTimeText != now)
            {
                CurrentTimeText = now;
            }
        }

        /// <summary>
        /// Gets or sets the page used by the Frame control in the view
        /// </summary>
        public Page CurrentPage
        {
            get
            {
                return (currentPage);
            }
            set
            {
                currentPage = value;
                RaisePropertyChanged("CurrentPage");
            }
        }

        public string CurrentTimeText
        {
            get
            {
                return (currentTimeText);
            }
            set
            {
                currentTimeText = value;
                RaisePropertyChanged("CurrentTimeText");
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the status area to the bottom of the main window
        /// </summary>
        public Visibility FooterStatusVisibility
        {
            get
            {
                return (footerStatusVisibility);
            }
            set
            {
                footerStatusVisibility = value;
                RaisePropertyChanged("FooterStatusVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the close button in the main window
        /// </summary>
        public Visibility CloseButtonVisibility
        {
            get
            {
                return (closeButtonVisibility);
            }
            set
            {
                closeButtonVisibility = value;
                RaisePropertyChanged("CloseButtonVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the visibility of the Splitter control.
        /// </summary>
        public Visibility SplitterVisibility
        {
            get
            {
                return (splitterVisibility);
            }
            set
            {
                splitterVisibility = value;
                RaisePropertyChanged("SplitterVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the text to show in the bottom status area
        /// </summary>
        public string FooterStatusMessage
        {
            get
            {
                return (footerStatusMessage);
            }
            set
            {
                footerStatusMessage = value;
                RaisePropertyChanged("FooterStatusMessage");
            }
        }

        /// <summary>
        /// Command used by the close button
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return closeCommand;
            }
        }

        /// <summary>
        /// Command used for the window mouse move event
        /// </summary>
        public ICommand WindowMouseMoveCommand
        {
            get
            {
                return (windowMouseMoveCommand);
            }
        }

        /// <summary>
        /// Command used for the window key down event
        /// </summary>
        public ICommand WindowKeyDownCommand
        {
            get
            {
                return (windowKeyDownCommand);
            }
        }

        /// <summary>
        /// Command used for the frame navigated event
        /// </summary>
        public ICommand FrameNavigatedCommand
        {
            get
            {
                return (frameNavigatedCommand);
            }
        }

        /// <summary>
        /// Command used for the window touch down event
        /// </summary>
        public ICommand WindowTouchDownCommand
        {
            get
            {
                return (windowTouchDownCommand);
            }
        }

        /// <summary>
        /// Gets or sets the firmware type
        /// </summary>
        public FirmwareType FirmwareType
        {
            get
            {
                return (firmwareType);
            }
            set
            {
                firmwareType = value;
                RaisePropertyChanged("FirmwareType");
            }
        }

        /// <summary>
        /// Gets or sets the host name to use in title
        /// </summary>
        public string HostName
        {
            get
            {
                return (hostName);
            }
            set
            {
                hostName = value;
                RaisePropertyChanged("HostName");

                // Visibility follows the value: null or empty collapses the host name, anything
                // else shows it.
                if (string.IsNullOrEmpty(hostName))
                {
                    HostNameVisibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    HostNameVisibility = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Gets or sets the visibilty of the host name 
        /// </summary>
        public Visibility HostNameVisibility
        {
            get
            {
                return (hostNameVisibility);
            }
            set
            {
                hostNameVisibility = value;
                RaisePropertyChanged("HostNameVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the height of the footer area
        /// </summary>
        public int FooterHeight
        {
            get
            {
                return (footerHeight);
            }
            set
            {
                footerHeight = value;
                RaisePropertyChanged("FooterHeight");
            }
        }

        /// <summary>
        /// Gets or sets the height of the header area
        /// </summary>
        public int HeaderHeight
        {
            get
            {
                return (headerHeight);
            }
            set
            {
                headerHeight = value;
                RaisePropertyChanged("HeaderHeight");
            }
        }

        /// <summary>
        /// Called when the window detects a mouse movement. Must do this a few times
        /// until the BootS menu timer thinks input was received.
        /// </summary>
        private void WindowMouseMove(MouseEventArgs e)
        {
            // The first ten moves only count up. The counter is never reset, so from the eleventh
            // move on, every move tries to stop the countdown.
            if (mouseMoveCounter < 10)
            {
                mouseMoveCounter++;
                return;
            }

            StopBootMenuTimer();
        }

        /// <summary>
        /// Called when the windows detects a touch down event
        /// </summary>
        private void WindowTouchDown(System.Windows.Input.TouchEventArgs e)
        {
            // A single touch is enough, unlike mouse movement.
            StopBootMenuTimer();
        }

        /// <summary>
        /// Called when the window detects a keyboard input. Must ignore Alt+F4 which
        /// allows the user to close this main window to get to BIOS settings.
        /// </summary>
        private void WindowKeyDown(KeyEventArgs e)
        {
            Key[] arrowKeys = new Key[] { Key.Left, Key.Up, Key.Right, Key.Down };

            // Runs before the Alt+F4 check, so any key, Alt+F4 included, stops the countdown.
            StopBootMenuTimer();

            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey.
            // Marking it handled ends its routing here.
            if (e.Key == System.Windows.Input.Key.System && e.SystemKey == System.Windows.Input.Key.F4)
            {
                e.Handled = true;
                return;
            }

            // Hack because keyboard doesn't focus on an item at first
            // to support keyboard navigation using the arrow keys.
            if (arrowKeys.Contains(e.Key) && ServiceLocator.Current.GetInstance<MainViewModel>().CurrentPage.GetType() == typeof(BootMenuMain))
            {
                // Only arrow keys on the BootMenuMain page reach this point. The check compares
                // the exact type, so a focused subclass of Button counts as no button. This branch
                // leaves e.Handled false, so the key keeps routing.
                if (Keyboard.FocusedElement.GetType() != typeof(Button))
                {
                    // Searches the main window's visual tree. If the list isn't rendered yet it
                    // returns null and nothing is focused.
                    ItemsControl buttonsList = FindChild<ItemsControl>(Application.Current.MainWindow, "BootMenuItems");

                    if (buttonsList != null && buttonsList.IsEnabled && buttonsList.Items.Count > 0)
                    {
                        // Focus always starts at the first menu entry, whichever arrow was
                        // pressed.
                        object item = buttonsList.Items.GetItemAt(0);

                        // ContainerFromItem returns null until the item's container has been
                        // generated.
                        FrameworkElement itemElement = buttonsList.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                        if (itemElement != null)
                        {
                            // The button must carry the name BootCmd inside the item template.
                            FrameworkElement buttonElement = buttonsList.ItemTemplate.FindName("BootCmd", itemElement) as FrameworkElement;
                            if (buttonElement != null)
                            {
                                // A disabled button can't take focus, so focusing waits until it
                                // becomes enabled. The handler unhooks itself on the first enable,
                                // so it acts once.
                                if (!buttonElement.IsEnabled)
                                {
                                    DependencyPropertyChangedEventHandler deferredFocusHookup = null;
                                    deferredFocusHookup = delegate(object sender, DependencyPropertyChangedEventArgs e2)
                                    {
                                        if (((FrameworkElement)sender).IsEnabled)
                                        {
                                            buttonElement.Focus();
                                            buttonElement.IsEnabledChanged -= deferredFocusHookup;
                                        }
                                    };

                                    buttonElement.IsEnabledChanged += deferredFocusHookup;
                                }
                                else
                                {
                                    buttonElement.Focus();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Arrow keys move focus spatially from the focused element. If that isn't a
                    // UIElement, nothing moves and the key is not marked handled.
                    UIElement uiElement = Keyboard.FocusedElement as UIElement;

                    if (uiElement != null)
                    {
                        TraversalRequest focusDirection = null;

                        switch (e.Key)
                        {
                            case Key.Left:
                                focusDirection = new TraversalRequest(FocusNavigationDirection.Left);
                                break;

                            case Key.Up:
                                focusDirection = new TraversalRequest(FocusNavigationDirection.Up);
                                break;

                            case Key.Right:
                                focusDirection = new TraversalRequest(FocusNavigationDirection.Right);
                                break;

                            case Key.Down:
                                focusDirection = new TraversalRequest(FocusNavigationDirection.Down);
                                break;
                        }

                        // focusDirection is set in every case here, since only the four arrow keys
                        // get this far. Marking the key handled ends its routing.
                        uiElement.MoveFocus(focusDirection);
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Called on every qualifying input, so it checks BootMenuTimerIsRunning first and only
        /// asks to stop while the countdown runs. Any exception from stopping is swallowed, so the
        /// input handlers carry on.
        /// </summary>
        private void StopBootMenuTimer()
        {
            if (((IBootMenuService)ServiceLocator.Current.GetService(typeof(IBootMenuService))).BootMenuTimerIsRunning)
            {
                try
                {
                    ((IBootMenuService)ServiceLocator.Current.GetService(typeof(IBootMenuService))).StopBootMenuTimer();
                }
                catch
                {
                }
            }
        }

        private void FrameNavigated(NavigationEventArgs e)
        {
            Frame frame = e.Navigator as Frame;
            if (frame != null)
            {
                // Removing the newest back entry after each navigation keeps the frame's back
                // stack empty. No earlier page can then be reached by back navigation.
                frame.NavigationService.RemoveBackEntry();
            }
        }

        /// <summary>
        /// Leaves through the runtime service, passing 0 as the exit code.
        /// </summary>
        private void Close()
        {
            ((IRuntimeService)ServiceLocator.Current.GetService(typeof(IRuntimeService))).Exit(0);
        }

        /// <summary>
        /// Recursive function to find a child item within a parent
        /// </summary>
        /// <typeparam name="T">Type of the child to find, descendants from System.Windows.DependencyObject</typeparam>
        private T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            // Depth-first over the visual tree, returning the first match in child order. A null
            // parent yields null.
            if (parent == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // Only children of another type are searched further. A T whose name doesn't match
                // is skipped along with its descendants.
                if (child is T == false)
                {
                    // child element is not the requested element type, so traverse it
                    foundChild = FindChild<T>(child, childName);

                    // found element, stop traversing
                    if (foundChild != null)
                        break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    // When a name is given, a T must also be a FrameworkElement with exactly that
                    // Name.
                    var frameworkElement = child as FrameworkElement;

                    // if the child's name is of the request name
                    if (frameworkElement == null || frameworkElement.Name != childName)
                        continue;

                    foundChild = (T)child;
                    break;
                }
                else
                {
                    // With a null or empty name, the first T found is returned.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }
    }
}
