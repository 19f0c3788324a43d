/*
 * Brings whichever focusable descendant of a ScrollViewer receives keyboard focus into view. On
 * attach it waits for Loaded, then walks the visual tree once and hooks every focusable
 * FrameworkElement's GotFocus to one shared handler; detaching unhooks Loaded and walks the tree
 * again to remove that handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Velvenor.NetCim6.OsdHandler.Behavior
{
    internal class ScrollToFocusedItemBehavior : Behavior<ScrollViewer>
    {
        #region Overrides

        protected override void OnAttached()
        {
            base.OnAttached();

            // Hooking is deferred to Loaded because the viewer's template and content are not
            // reliably in the visual tree before then.
            this.AssociatedObject.Loaded += this.AssociatedObject_Loaded;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();                        

            this.AssociatedObject.Loaded -= this.AssociatedObject_Loaded;

            foreach (DependencyObject descendant in this.AssociatedObject.GetVisualDescendants<DependencyObject>())
            {
                FrameworkElement control = descendant as FrameworkElement;

                if (control != null && control.Focusable)
                {
                    control.GotFocus -= this.Control_GotFocus;
                }
            }
        }

        #endregion

        #region Event Handlers

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Only elements present at this moment are hooked; elements added to the tree later
            // get no GotFocus handler.
            foreach (DependencyObject descendant in this.AssociatedObject.GetVisualDescendants())
            {
                FrameworkElement control = descendant as FrameworkElement;

                if (control != null && control.Focusable)
                {
                    control.GotFocus += this.Control_GotFocus;
                }
            }
        }

        private void Control_GotFocus(object sender, RoutedEventArgs e)
        {
            FrameworkElement control = sender as FrameworkElement;

            if (control != null)
            {
                // BringIntoView raises RequestBringIntoView, which the enclosing ScrollViewer
                // handles by scrolling the element into its viewport.
                control.BringIntoView();
            }
        }

        #endregion
               
    }
}
