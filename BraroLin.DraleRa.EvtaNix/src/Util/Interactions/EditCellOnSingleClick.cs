/*
 * Puts a DataGrid into edit mode as soon as one of its rows receives keyboard focus, so a single
 * click on a cell starts editing. A focus handler is added to each row as it loads and removed as
 * it unloads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace BraroLin.DraleRa.EvtaNix.Util.Interactions
{
    public class EditCellOnSingleClick : Behavior<DataGrid>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.LoadingRow += this.OnLoadingRow;
            this.AssociatedObject.UnloadingRow += this.OnUnloading;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.LoadingRow -= this.OnLoadingRow;
            this.AssociatedObject.UnloadingRow -= this.OnUnloading;
        }

        private void OnLoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.GotFocus += this.OnGotFocus;
        }

        /// <summary>
        /// Removing the handler on unload stops a reused row container from gaining a second
        /// subscription when it loads again.
        /// </summary>
        private void OnUnloading(object sender, DataGridRowEventArgs e)
        {
            e.Row.GotFocus -= this.OnGotFocus;
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles up from the focused cell, and BeginEdit starts editing the grid's
            // current cell.
            this.AssociatedObject.BeginEdit(e);
        }
    }
}
