/*
 * Turns a list of scanned marking codes into printable SSCC sticker objects, choosing the sticker
 * kind from the runtime type of the first entry in _crptNomenclatures. Each code is wrapped in a
 * MarkingCode and then left-joined by GTIN against the nomenclatures, which supply the product
 * details. Shipment data such as sender, recipient, order, lot and quantity comes from the shared
 * SSCCParameters, and dates come from ProductCreatedOn, ProductExpireDate and the clock. The
 * result is a deferred LINQ query, so those view-model values are read when the caller enumerates
 * it, not when the method returns. An empty or unrecognised nomenclature list throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using log4net;
using Newtonsoft.Json;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.Model.Entities;
using BraroLin.DraleRa.EvtaNix.Model.Print;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;

namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    public partial class DemoMilkViewModel : DependencyObject, INotifyPropertyChanged
    {

        /// <summary>
        /// Создание стикеров SSCC для выбранных кодов маркировки
        /// </summary>
        private IEnumerable<MarkingStickerBase> CreateSSCCStickersByCrpt( List<Code> codeList)
        {
            // Stays null only until a branch below assigns it; the final else throws, so the
            // method never returns null.
            IEnumerable<MarkingStickerBase> ssccStickers = null;
            // Each scanned code is wrapped in MarkingCode so the join below can match on its Gtin
            // and the stickers can take code, GTIN and serial from it.
            var markingCodeList = new List<MarkingCode>();
            // This loop runs at once, unlike the queries below, so every code is wrapped on each
            // call even if the stickers are never enumerated; a null codeList throws
            // NullReferenceException here.
            foreach (var code in codeList)
            {
                markingCodeList.Add(new MarkingCode(code.MarkingCode));
            }

            // The Quantity written here goes into the shared SSCCParameters and stays there after
            // this call, so later stickers and other readers see Multiplier too, not only these
            // stickers.
            if (MarkingMode == 2)
            {
                SSCCParameters.Quantity = Multiplier;
            }

            // The branches are tested in order and the first matching type wins; an empty list
            // gives null from FirstOrDefault, which matches no branch and reaches the throw.
            if (_crptNomenclatures.FirstOrDefault() is CrptNomenclatureShoes)
            {
                // Cast is lazy, so if a later nomenclature has another type the
                // InvalidCastException surfaces when the stickers are enumerated, not here.
                var typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureShoes>();

                // The join into a group, followed by DefaultIfEmpty, forms a left outer join. For
                // example, codes A (GTIN G1) and B (GTIN G2) with two nomenclatures for G1 and
                // none for G2 give three stickers: two for A, and one for B with every n?-field
                // null.
                ssccStickers =
                    from mk in markingCodeList
                    join n in typedNomenclatures on mk.Gtin equals n.Gtin into nomenclatures
                    from n in nomenclatures.DefaultIfEmpty()
                    select new MarkingStickerShoes
                    {
                        // Code, GTIN and serial come from the scanned code, so an unmatched code
                        // still prints them; this is the only branch that also copies Barcode, and
                        // both Header and ProductName take the nomenclature Name.
                        MarkingCode = mk.Code,
                        Gtin = mk.Gtin,
                        SerialNumber = mk.SerialNumber,
                        Barcode = mk.Barcode,
                        Header = n?.Name,
                        Color = n?.Color,
                        ManufacturerCountry = n?.Country,
                        ManufacturerModel = n?.Model,
                        ProductName = n?.Name,
                        ShoesLiningMaterial = n?.MaterialLining,
                        Size = n?.ProductSize,
                        TopPartMaterial = n?.MaterialUpper,
                        SoleMaterial = n?.MaterialDown,
                        ShiftNumber = ShiftNumber,
                        Sender = SSCCParameters.SelectedSender,
                        Recipient = SSCCParameters.SelectedRecipient,
                        OrderId = SSCCParameters.OrderId,
                        Lot = SSCCParameters.Lot,
                        Quantity = SSCCParameters.Quantity
                    };
            }

            else if (_crptNomenclatures.FirstOrDefault() is CrptNomenclatureClothes)
            {
                // Reached only when the first nomenclature is clothing; every other entry must be
                // clothing too or enumeration fails on the cast.
                var typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureClothes>();

                // As with shoes, a GTIN listed twice in the nomenclatures yields two stickers for
                // the same code.
                ssccStickers =
                    from mk in markingCodeList
                    join n in typedNomenclatures on mk.Gtin equals n.Gtin into nomenclatures
                    from n in nomenclatures.DefaultIfEmpty()
                    select new MarkingStickerClothes()
                    {
                        // Nomenclature names are remapped onto the sticker: Structure becomes
                        // RawMaterialComposition, ConsumerAge becomes AgeCategory and Gender
                        // becomes ConsumerGender.
                        MarkingCode = mk.Code,
                        Gtin = mk.Gtin,
                        SerialNumber = mk.SerialNumber,
                        ProductName = n?.Name,
                        Header = n?.Name,
                        Size = n?.Size,
                        Color = n?.Color,
                        ConsumerGender = n?.Gender,
                        ManufacturerCountry = n?.Country,
                        ProductKind = n?.ProductKind,
                        RawMaterialComposition = n?.Structure,
                        AgeCategory = n?.ConsumerAge,
                        StandardNumber = n?.StandardNumber,
                        ShiftNumber = ShiftNumber,
                        Sender = SSCCParameters.SelectedSender,
                        Recipient = SSCCParameters.SelectedRecipient,
                        OrderId = SSCCParameters.OrderId,
                        Lot = SSCCParameters.Lot,
                        Quantity = SSCCParameters.Quantity
                    };
            }
            else if (_crptNomenclatures.FirstOrDefault() is CrptNomenclatureTires)
            {
                // Tire nomenclatures supply dimensional data such as width, ratio, rim diameter,
                // load index and speed category, all of which are null on unmatched codes.
                var typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureTires>();

                // The query is built but not run; SSCCParameters and ShiftNumber are read per
                // sticker when the caller iterates.
                ssccStickers =
                    from mk in markingCodeList
                    join n in typedNomenclatures on mk.Gtin equals n.Gtin into nomenclatures
                    from n in nomenclatures.DefaultIfEmpty()
                    select new MarkingStickerTires()
                    {
                        // In n?.TnVedCode.ToString() the null-conditional stops the whole chain,
                        // so an unmatched code gets a null string instead of ToString being called
                        // on null.
                        MarkingCode = mk.Code,
                        Gtin = mk.Gtin,
                        SerialNumber = mk.SerialNumber,
                        ProductName = n?.Name,
                        Header = n?.FullName,
                        ManufacturerCountry = n?.Country,
                        Brand = n?.Brand,
                        ProductModel = n?.Model,
                        Tnvad2Code = n?.TnVedCode.ToString(),
                        Tnvad4Code = n?.TnVedCode.ToString(),
                        TireWidth = n?.TireSectionWidth,
                        TireHeightWidthRatio = n?.HeightWidthRatio,
                        FrameConstructionType = n?.FrameConstructionType,
                        RimDiameter = n?.RimDiameter,
                        TireLoadIndex = n?.TireLoadIndex,
                        SpeedCategory = n?.SpeedCategory,
                        Seasonality = n?.Seasonality,
                        FrameSealingType = n?.FrameSealingType,
                        ShiftNumber = ShiftNumber,
                        Sender = SSCCParameters.SelectedSender,
                        Recipient = SSCCParameters.SelectedRecipient,
                        OrderId = SSCCParameters.OrderId,
                        Lot = SSCCParameters.Lot,
                        Quantity = SSCCParameters.Quantity
                    };
            }
            else if (_crptNomenclatures.FirstOrDefault() is CrptNomenclatureMilk)
            {
                // Milk is the only branch that calls GetMainStikerField and fills nutrition and
                // storage fields.
                var typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureMilk>();
                // DateTime.Now, ProductCreatedOn and ProductExpireDate are read once per sticker
                // at enumeration; "dd.MM.yy" writes two-digit day, month and year separated by
                // dots.
                ssccStickers =
                    from mk in markingCodeList
                    join n in typedNomenclatures on mk.Gtin equals n.Gtin into nomenclatures
                    from n in nomenclatures.DefaultIfEmpty()
                    select new MarkingStickerMilk()
                    {
                        // The join matches on the scanned code's own GTIN, but the sticker's Gtin
                        // comes from SelectedAviableProduct. VolumeWeight 500 prints "500 г",
                        // while an unmatched code prints " г" because a null interpolates as
                        // empty. The shift is read from _shiftNumber, where other branches read
                        // ShiftNumber.
                        MarkingCode = mk.Code,
                        Gtin = SelectedAviableProduct.Gtin,
                        PackageType = n?.PackageType,
                        ProductName = n?.Name,
                        Header = n?.FullName,
                        ManufacturerCountry = n?.Country,
                        BabyFoodProduct = n?.BabyFoodProduct,
                        Brand = n?.Brand,
                        Cis = n?.Cis,
                        FatContent = n?.Fat,
                        Fats = n?.Fats,
                        Proteins = n?.Proteins,
                        Calories = n?.Calories,
                        Carbohydrates = n?.Carbohydrates,
                        MilkProductType = n?.MilkProductType,
                        RawOrigin = n?.RawOrigin,
                        Structure = n?.Structure,
                        TnVedCode = n?.TnVedCode.ToString(),
                        TnVedCode10 = n?.TnVedCode10,
                        VetisId = n?.VetisId,
                        VolumeWeight = $"{n?.VolumeWeight} г",
                        ProductCreatedOn = ProductCreatedOn.ToString("dd.MM.yy"),
                        MarkingDate = DateTime.Now.ToString("dd.MM.yy"),
                        ExpireDate = ProductExpireDate.ToString("dd.MM.yy"),
                        Gost = n?.Gost,
                        Country = "Страна производства Россия",
                        ShiftNumber = _shiftNumber,
                        StoragePeriod = n?.StoragePeriod,
                        StorageMaxTemp = n?.StorageMaxTemp,
                        StorageMinTemp = n?.StorageMinTemp,
                        StorageMaxWetness = n?.StorageMaxWetness,
                        StorageMinWetness = n?.StorageMinWetness,
                        AlterStorageConditions = n?.AlterStorageConditions,
                        Sender = SSCCParameters.SelectedSender,
                        Recipient = SSCCParameters.SelectedRecipient,
                        OrderId = SSCCParameters.OrderId,
                        Lot = SSCCParameters.Lot,
                        Quantity = SSCCParameters.Quantity,
                        MainInfo = GetMainStikerField(),
                    };

            }
            else if (_crptNomenclatures.FirstOrDefault() is CrptNomenclatureWater)
            {
                // Water stickers carry the shipment-document fields from SSCCParameters:
                // DocNumber, DocDate, ArrivalDate, PalletQuantity and SSCCQuantity.
                var typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureWater>();
                // The nomenclature match adds only Country and BabyFoodProduct here, so an
                // unmatched code loses little.
                ssccStickers =
                    from mk in markingCodeList
                    join n in typedNomenclatures on mk.Gtin equals n.Gtin into nomenclatures
                    from n in nomenclatures.DefaultIfEmpty()
                    select new MarkingStickerWater()
                    {
                        // GTIN and name come from SelectedAviableProduct rather than the code or
                        // nomenclature, so every sticker in the batch shows the same product name
                        // even when its code matched no nomenclature.
                        MarkingCode = mk.Code,
                        Gtin = SelectedAviableProduct.Gtin,
                        ProductName = SelectedAviableProduct.Name,
                        ManufacturerCountry = n?.Country,
                        BabyFoodProduct = n?.BabyFoodProduct,
                        MarkingDate = DateTime.Now.ToString("dd.MM.yy"),
                        ExpireDate = ProductExpireDate.ToString("dd.MM.yy"),
                        ShiftNumber = ShiftNumber,
                        Sender = SSCCParameters.SelectedSender,
                        Recipient = SSCCParameters.SelectedRecipient,
                        OrderId = SSCCParameters.OrderId,
                        Lot = SSCCParameters.Lot,
                        Quantity = SSCCParameters.Quantity,
                        DocNumber = SSCCParameters.DocNumber,
                        DocDate = SSCCParameters.DocDate.ToString("dd.MM.yy"),
                        ArrivalDate = SSCCParameters.ArrivalDate.ToString("dd.MM.yy"),
                        PalletQuantity = SSCCParameters.PalletQuantity,
                        ProductCreatedOn = ProductCreatedOn.ToString("dd.MM.yy"),
                        SSCCQuantity = SSCCParameters.SSCCQuantity,
                    };
            }
            else if (_crptNomenclatures.FirstOrDefault() is CrptNomenclatureBeer)
            {
                // Each beer nomenclature must match the first entry's type, or enumeration throws
                // on the cast.
                var typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureBeer>();
                // The beer rows are projected into MarkingStickerWater objects, but without the
                // document or pallet fields that the water branch fills.
                ssccStickers =
                    from mk in markingCodeList
                    join n in typedNomenclatures on mk.Gtin equals n.Gtin into nomenclatures
                    from n in nomenclatures.DefaultIfEmpty()
                    select new MarkingStickerWater()
                    {
                        // ProductName comes from the nomenclature here, so an unmatched code
                        // prints no name even though Gtin is still taken from
                        // SelectedAviableProduct.
                        MarkingCode = mk.Code,
                        Gtin = SelectedAviableProduct.Gtin,
                        ProductName = n?.Name,
                        ManufacturerCountry = n?.Country,
                        MarkingDate = DateTime.Now.ToString("dd.MM.yy"),
                        ExpireDate = ProductExpireDate.ToString("dd.MM.yy"),
                        ShiftNumber = ShiftNumber,
                        Sender = SSCCParameters.SelectedSender,
                        Recipient = SSCCParameters.SelectedRecipient,
                        OrderId = SSCCParameters.OrderId,
                        Lot = SSCCParameters.Lot,
                        Quantity = SSCCParameters.Quantity
                    };

            }
            else if (_crptNomenclatures.FirstOrDefault() is CrptNomenclaturePerfum)
            {
                // Perfume nomenclatures feed name, full name, brand, country and the commodity
                // code.
                var typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclaturePerfum>();
                // Left outer join as above: unmatched codes still produce stickers with only code,
                // GTIN and serial filled.
                ssccStickers =
                    from mk in markingCodeList
                    join n in typedNomenclatures on mk.Gtin equals n.Gtin into nomenclatures
                    from n in nomenclatures.DefaultIfEmpty()
                    select new MarkingStickerPerfum()
                    {
                        // As in the shoes, clothes and tires branches, GTIN and serial come from
                        // the scanned code itself; no shipment, shift or date fields are set.
                        MarkingCode = mk.Code,
                        Gtin = mk.Gtin,
                        SerialNumber = mk.SerialNumber,
                        ProductName = n?.Name,
                        Header = n?.FullName,
                        ManufacturerCountry = n?.Country,
                        Brand = n?.Brand,
                        Tnvad2Code = n?.TnVedCode.ToString(),
                        Tnvad4Code = n?.TnVedCode.ToString()
                    };
            }
            else if (_crptNomenclatures.FirstOrDefault() is CrptNomenclatureBio)
            {
                // Bio nomenclatures contribute only Country; everything else comes from the
                // selected product, SSCCParameters or the dates.
                var typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureBio>();
                // Same deferred left join; DocDate and ArrivalDate are formatted from
                // SSCCParameters at enumeration, not now.
                ssccStickers =
                    from mk in markingCodeList
                    join n in typedNomenclatures on mk.Gtin equals n.Gtin into nomenclatures
                    from n in nomenclatures.DefaultIfEmpty()
                    select new MarkingStickerBio()
                    {
                        // Name and GTIN come from SelectedAviableProduct, so the printed product
                        // stays fixed for the batch whatever GTIN each code carries.
                        MarkingCode = mk.Code,
                        Gtin = SelectedAviableProduct.Gtin,
                        ProductName = SelectedAviableProduct.Name,
                        ManufacturerCountry = n?.Country,
                        MarkingDate = DateTime.Now.ToString("dd.MM.yy"),
                        ExpireDate = ProductExpireDate.ToString("dd.MM.yy"),
                        ShiftNumber = ShiftNumber,
                        Sender = SSCCParameters.SelectedSender,
                        Recipient = SSCCParameters.SelectedRecipient,
                        OrderId = SSCCParameters.OrderId,
                        Lot = SSCCParameters.Lot,
                        Quantity = SSCCParameters.Quantity,
                        DocNumber = SSCCParameters.DocNumber,
                        DocDate = SSCCParameters.DocDate.ToString("dd.MM.yy"),
                        ArrivalDate = SSCCParameters.ArrivalDate.ToString("dd.MM.yy"),
                        PalletQuantity = SSCCParameters.PalletQuantity,
                        ProductCreatedOn = ProductCreatedOn.ToString("dd.MM.yy"),
                        SSCCQuantity = SSCCParameters.SSCCQuantity,
                    };

            }
            else if (_crptNomenclatures.FirstOrDefault() is CrptNomenclatureAntiseptic)
            {
                // Antiseptic entries are handled like bio entries, with the same field sources.
                var typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureAntiseptic>();
                // A duplicate GTIN among antiseptic nomenclatures still multiplies stickers for
                // the codes that match it.
                ssccStickers =
                    from mk in markingCodeList
                    join n in typedNomenclatures on mk.Gtin equals n.Gtin into nomenclatures
                    from n in nomenclatures.DefaultIfEmpty()
                    select new MarkingStickerAntiseptic()
                    {
                        // Country is the only nomenclature field used; the shipment and document
                        // fields come from SSCCParameters as read when the caller iterates.
                        MarkingCode = mk.Code,
                        Gtin = SelectedAviableProduct.Gtin,
                        ProductName = SelectedAviableProduct.Name,
                        ManufacturerCountry = n?.Country,
                        MarkingDate = DateTime.Now.ToString("dd.MM.yy"),
                        ExpireDate = ProductExpireDate.ToString("dd.MM.yy"),
                        ShiftNumber = ShiftNumber,
                        Sender = SSCCParameters.SelectedSender,
                        Recipient = SSCCParameters.SelectedRecipient,
                        OrderId = SSCCParameters.OrderId,
                        Lot = SSCCParameters.Lot,
                        Quantity = SSCCParameters.Quantity,
                        DocNumber = SSCCParameters.DocNumber,
                        DocDate = SSCCParameters.DocDate.ToString("dd.MM.yy"),
                        ArrivalDate = SSCCParameters.ArrivalDate.ToString("dd.MM.yy"),
                        PalletQuantity = SSCCParameters.PalletQuantity,
                        ProductCreatedOn = ProductCreatedOn.ToString("dd.MM.yy"),
                        SSCCQuantity = SSCCParameters.SSCCQuantity,
                    };
            }
            else
            {
                // The message embeds the first nomenclature's ToString text; for an empty list
                // that slot is empty.
                throw new Exception($"Категория товаров {_crptNomenclatures.FirstOrDefault()} не поддерживается");
            }

            // The returned sequence is lazy: each enumeration rebuilds new sticker objects,
            // rereads SSCCParameters and the clock, and calls GetMainStikerField again for milk.
            return ssccStickers;
        }
    }
}
