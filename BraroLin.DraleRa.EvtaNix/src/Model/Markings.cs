/*
 * Plain data holders for marking operations, with no logic. They cover partner choices for two
 * parameter sets; an SSCC parameter set with partners, order, lot, counts, serial start and
 * document dates; and a transport-code order keyed by GTIN with production and expiry dates.
 */
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using System;
using System.Collections.Generic;

namespace BraroLin.DraleRa.EvtaNix.Model
{
    public class GroupMarkingParameters
    {
        public int Status { get; set; }
    }

    public class MKMarkingParameters
    {
        public List<Partner> Partners { get; set; }

        public Partner SelectedProducer { get; set; }

        public Partner SelectedOwner { get; set; }
    }

    public class SSCCMarkingParameters
    {
        public List<Partner> Senders { get; set; }

        // отправитель
        public Partner SelectedSender { get; set; }

        // получатель
        public Partner SelectedRecipient { get; set; }


        public Partner SelectedProducer { get; set; }

        public Partner SelectedOwner { get; set; }

        public string OrderId { get; set; }

        public string Lot { get; set; }

        public int Quantity { get; set; }

        public string SSCCQuantity { get; set; }

        public int StartSerial { get; set; }

        public int Count { get; set; }

        public int Repeat { get; set; }

        public string DocNumber { get; set; }

        /// <summary>
        /// Nothing here validates values: DateTime properties read DateTime.MinValue, ints read
        /// zero and lists stay null until a caller sets them.
        /// </summary>
        public DateTime DocDate { get; set; }

        public DateTime ArrivalDate { get; set; }

        public int PalletQuantity { get; set; }
    }

    public class TransportCodesOrder
    {
        public string Gtin { get; set; }

        public DateTime ProductionDate { get; set; }

        public DateTime ExpireDate { get; set; }

        public string BatchNumber { get; set; }

        public int Count { get; set; }

        public int StartSerial { get; set; }
    }
}
