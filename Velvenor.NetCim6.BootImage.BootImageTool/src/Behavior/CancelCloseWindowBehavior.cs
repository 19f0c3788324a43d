using System.Windows;
using System.Windows.Interactivity;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Behavior
{
    class CancelCloseWindowBehavior : Behavior<Window>
    {
        /// <summary>
        /// Can the window close.
        /// (Shall we cancel the closing method or not)
        /// </summary>
        public bool CanClose
        {
            get { return (bool)GetValue(CanCloseProperty); }
            set { SetValue(CanCloseProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CanClose.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CanCloseProperty =
            DependencyProperty.Register(
                "CanClose",
                typeof(bool),
                typeof(CancelCloseWindowBehavior),
                new FrameworkPropertyMetadata(false));

        protected override void OnAttached()
        {
            // Any close, including Close() from code, is cancelled unless CanClose is true. With
            // the default of false, the window stays open until CanClose is set or bound true.
            AssociatedObject.Closing += (sender, args) => { args.Cancel = !CanClose; };
        }
    }
}
