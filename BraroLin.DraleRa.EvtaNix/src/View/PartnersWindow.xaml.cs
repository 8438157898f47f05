/*
 * Code-behind for the partners window. It adds, updates and removes partners through
 * PartnersService. Each action reports a service failure in a message box. Each then refills the
 * Partners collection from the service, so the grid shows the stored list whether the action
 * succeeded or not.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model.Documents;
using BraroLin.DraleRa.EvtaNix.Util;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Логика взаимодействия для PartnersWindow.xaml
    /// </summary>
    public partial class PartnersWindow : Window
    {
        public PartnersWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by whoever opens the window: Partners, Regions and a NewPartner with an empty Address.
        /// </summary>
        private PartnersModel Model => (PartnersModel)DataContext;

        /// <summary>
        /// The address is stored as in PartnersService.UpdatePartner: camelCase JSON in FullAddress
        /// and its display text in Address. TypeId 0 is a legal entity, any other an entrepreneur.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            string serviceError;
            bool result;
            try
            {
                var newPartner = Model.NewPartner;
                // The selected region is copied into the address before serialization so that it
                // is part of the stored JSON.
                newPartner.Address.OrganizationRegion = Model.SelectedRegion;
                var serializerSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
                // Every add gets a fresh GUID string as its PartnerId, so pressing Add twice
                // stores two partners with the same fields.
                result = PartnersService.SavePartner(new Partner
                {
                    PartnerId = Guid.NewGuid().ToString(),
                    Inn = newPartner.Inn,
                    Kpp = newPartner.Kpp,
                    Name = newPartner.Name,
                    SurName = newPartner.SurName,
                    SecondName = newPartner.SecondName,
                    Phone = newPartner.Phone,
                    Email = newPartner.Email,
                    EdoId = newPartner.EdoId,
                    TypeId = Model.IsIp ? 1 : 0,
                    FullAddress = JsonConvert.SerializeObject(newPartner.Address, serializerSettings),
                    Address = newPartner.Address.FullAddress
                }, out serviceError);
            }
            catch (Exception ex)
            {
                // Exceptions, such as a null Address, are turned into an ordinary failure, so the
                // message and the reload still happen.
                result = false;
                serviceError = ex.Message;
            }
            ShowResultAndReload(result, serviceError, "Ошибка добавления контрагента");
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            // Commits the grid's pending cell edit into the bound DTO first. Without this,
            // UpdatePartner would read SelectedPartner before the last typed value reached it.
            PartnersDG.CommitEdit(DataGridEditingUnit.Row, true);
            // Unlike Add, update and remove have no try, so an exception from the service leaves
            // this handler and the list is not reloaded.
            var result = PartnersService.UpdatePartner(Model.SelectedPartner, out var serviceError);
            ShowResultAndReload(result, serviceError, "Ошибка изменения контрагента");
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            var result = PartnersService.RemovePartner(Model.SelectedPartner, out var serviceError);
            ShowResultAndReload(result, serviceError, "Ошибка удаления контрагента");
        }

        private void ShowResultAndReload(bool result, string serviceError, string caption)
        {
            if (!result)
            {
                Utils.ShowErrorMessage(serviceError, caption);
            }
            // The collection is cleared and refilled in place rather than replaced, so the grid
            // stays bound to the same ObservableCollection. Unsaved grid edits are lost on every
            // reload, including after a failure. The reload's own error output is ignored.
            Model.Partners.Clear();
            foreach (var partner in PartnersService.GetPartnersDto(out _))
            {
                Model.Partners.Add(partner);
            }
        }
    }
}
