/*
 * State for a partners screen, with no logic: a region list and its selection, the partner being
 * entered, a partner list and its selection, a Mode string and an IsIp flag.
 */
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using System.Collections.ObjectModel;

namespace BraroLin.DraleRa.EvtaNix.Model.Documents {

  public class PartnersModel {
    public ObservableCollection<Region> Regions { get; set; }
    public Region SelectedRegion { get; set; }
    public PartnerDto NewPartner { get; set; }
    public ObservableCollection<PartnerDto> Partners { get; set; }
    public PartnerDto SelectedPartner { get; set; }

    public string Mode { get; set; }
    public bool IsIp { get; set; }

  }
}
