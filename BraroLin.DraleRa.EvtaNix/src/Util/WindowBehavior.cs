/*
 * Lets bound code close the window it is attached to: on attach it publishes Close through the
 * CloseAction dependency property, and invoking it sets DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace BraroLin.DraleRa.EvtaNix.Util
{
    internal class WindowBehavior : Behavior<Window>
    {
        public Action<bool> CloseAction
        {
            get { return (Action<bool>)GetValue(CloseActionProperty); }
            set { SetValue(CloseActionProperty, value); }
        }

        public static readonly DependencyProperty CloseActionProperty = DependencyProperty.Register("CloseAction", typeof(Action<bool>), typeof(WindowBehavior), new PropertyMetadata(null));
        private void Close(bool dialogResult)
        {
            // Setting DialogResult closes a window opened with ShowDialog; WPF throws for a window
            // not shown as a dialog.
            AssociatedObject.DialogResult = dialogResult;
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            CloseAction = Close;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
        }
    }
}
