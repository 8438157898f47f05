/*
 * State for an activity places screen: a place list, the selected place, a NewPlace for entry and
 * a Mode string. The constructor leaves the list empty and gives NewPlace empty, not null, values
 * for FiasId, Name, Address and Kpp.
 */
using System.Linq;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using System.Collections.ObjectModel;

namespace BraroLin.DraleRa.EvtaNix.Model.Documents {

  public class PlacesModel {
    public ObservableCollection<ActivityPlace> Places { get; set; }
    public ActivityPlace SelectedPlace { get; set; }
    public ActivityPlace NewPlace { get; set; }
    public string Mode { get; set; }

    public PlacesModel() {
      Places = new ObservableCollection<ActivityPlace>();
      if(Places.Count > 0) {
        SelectedPlace = Places.FirstOrDefault();
      }
      NewPlace = new ActivityPlace() { FiasId = "", Name = "", Address = "", Kpp = "" };
    }

  }
}
