using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto
{
    public class OrganizationAddressDto
    {
        public OrganizationAddressDto()
        {
        }

        /// <summary>
        /// Built on every read and never stored; the empty setter discards assigned or deserialized
        /// values. Without OrganizationRegion its part is empty. Building and Settlement are
        /// not part of the text.
        /// </summary>
        public string FullAddress
        {
            get
            {
                return Index + ", " + OrganizationRegion?.Name + ",  " + District + ", " + Town + ", " + Street + ",  " + House + ",  " + Appartment;
            }
            set { }
        }
        public string House { get; set; }
        public string Index { get; set; }
        public string Street { get; set; }
        public string Appartment { get; set; }
        public Region OrganizationRegion { get; set; }
        public string District { get; set; }
        public string Building { get; set; }
        public string Town { get; set; }
        public string Settlement { get; set; }
    }
}
