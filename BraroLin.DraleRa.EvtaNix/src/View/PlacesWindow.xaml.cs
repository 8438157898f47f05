/*
 * Code-behind for the activity-places window. Add saves the model's NewPlace and Remove deletes
 * its SelectedPlace through PartnersService. Both then show any service error and refill the
 * model's Places list from the database.
 */
using System.Windows;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model.Documents;
using BraroLin.DraleRa.EvtaNix.Util;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Логика взаимодействия для PlacesWindow.xaml
    /// </summary>
    public partial class PlacesWindow : Window
    {
        public PlacesWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by whoever opens the window, with Places filled from PartnersService.GetActivityPlaces.
        /// </summary>
        private PlacesModel Model => (PlacesModel)DataContext;

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            var result = PartnersService.SavePlace(Model.NewPlace, out var serviceError);
            ShowResultAndReload(result, serviceError, "Ошибка добавления места деятельности");
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            var result = PartnersService.RemovePlace(Model.SelectedPlace, out var serviceError);
            ShowResultAndReload(result, serviceError, "Ошибка удаления места деятельности");
        }

        /// <summary>
        /// Runs after success and failure alike, so the list is reloaded from the database either
        /// way; the reload's own error output is discarded.
        /// </summary>
        private void ShowResultAndReload(bool result, string serviceError, string caption)
        {
            if (!result)
            {
                Utils.ShowErrorMessage(serviceError, caption);
            }
            // The existing collection is emptied and refilled rather than replaced, so anything
            // holding a reference to Places sees the current items.
            Model.Places.Clear();
            foreach (var place in PartnersService.GetActivityPlaces(out _))
            {
                Model.Places.Add(place);
            }
        }
    }
}
