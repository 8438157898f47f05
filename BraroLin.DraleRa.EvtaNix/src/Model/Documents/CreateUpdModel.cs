/*
 * Holds the form state for building an UPD document. It has source lists for products, partners,
 * marking codes, shift numbers and parameter choices, each paired with the item currently
 * selected, plus the entered header fields such as order number, date, EDO ids, document name and
 * number, and signer. There is no logic and no constructor, so every collection stays null until a
 * caller assigns it. Marking codes are kept in two lists, AviableUpdMarkingCodes and
 * UpdMarkingCodes, each with its own selection, with AviableCodesFilter alongside.
 */
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Filters;
using BraroLin.DraleRa.EvtaNix.Util;
using System;
using System.Collections.ObjectModel;

namespace BraroLin.DraleRa.EvtaNix.Model.Documents {
    public class CreateUpdModel {

        public int CategoryId { get; set; }
        public ObservableCollection<ProductDto> Products { get; set; }
        public ProductDto SelectedProduct { get; set; }
        public ObservableCollection<PartnerDto> Senders { get; set; }
        public ObservableCollection<PartnerDto> Recipients { get; set; }
        public ObservableCollection<PartnerDto> Sellers { get; set; }
        public ObservableCollection<PartnerDto> Buyers { get; set; }
        public ObservableCollection<Code> AviableUpdMarkingCodes { get; set; }

        /// <summary>
        /// Номер смены (для текущей даты): показывает все УПД, которые еще можно включить в отчет( с расчетом на ui слой).
        /// </summary>
        public ObservableCollection<ShiftNumberWrapper> ShiftNumbers { get; set; }
        public ShiftNumberWrapper SelectedShiftNumber { get; set; }

        public ObservableCollection<Code> UpdMarkingCodes { get; set; }
        public Code SelectedAviableUpdMarkingCode { get; set; }
        public Code SelectedUpdMarkingCode { get; set; }
        /// <summary>
        /// This is the chosen partner for each role; nothing in this class checks that it belongs
        /// to the matching list above.
        /// </summary>
        public PartnerDto Sender { get; set; }
        public PartnerDto Recipient { get; set; }
        public PartnerDto Seller { get; set; }
        public PartnerDto Buyer { get; set; }
        public string OrderNumber { get; set; }
        public DateTime CreatedOn { get; set; }
        public string SenderEdoId { get; set; }
        public string RecipientEdoId { get; set; }
        public MarkingCodeFilter AviableCodesFilter { get; set; }
        public ObservableCollection<MarkingParameterDto> CodeTypes { get; set; }
        public MarkingParameterDto SelectedCodeType { get; set; }
        public ObservableCollection<UpdParameterDto> Uoms { get; set; }
        public UpdParameterDto SelectedUom { get; set; }
        public ObservableCollection<UpdParameterDto> Taxes { get; set; }
        public UpdParameterDto SelectedTax { get; set; }
        /// <summary>
        /// Price and quantity are doubles, so fractional quantities are allowed and any totals
        /// built from them are subject to binary rounding.
        /// </summary>
        public double UnitPrice { get; set; }
        public double UnitsQuantity { get; set; }
        public ObservableCollection<UpdPositionDto> UpdPositions { get; set; }
        public UpdPositionDto SelectedUpdPosition { get; set; }
        public ObservableCollection<UpdParameterDto> Scopes { get; set; }
        public UpdParameterDto SelectedScope { get; set; }
        public ObservableCollection<UpdParameterDto> SignerStatuses { get; set; }
        public UpdParameterDto SelectedSignerStatus { get; set; }
        public string DocumentName { get; set; }
        public string DocumentNumber { get; set; }
        public SignerDto Signer { get; set; }
        public bool IsVolumeReport { get; set; }

    }
    /// <summary>
    /// Pairs a shift number with its request number; DisplayName shows only the shift number, so
    /// two entries with the same shift but different requests look identical in a list.
    /// </summary>
    public class ShiftNumberWrapper : IDisplayable {
        public string ShiftNumber { get; set; }
        public string RequestNumber { get; set; }
        public string DisplayName => ShiftNumber;
    }
}
