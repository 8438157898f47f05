/*
 * Turns a list of stored marking codes into printable sticker objects. Each code is parsed and
 * paired with product nomenclature data from _crptNomenclatures. The runtime type of the first
 * nomenclature picks the product category, and the whole collection is then cast to that type, so
 * it is expected to hold a single category. Every category runs the same left outer join on GTIN
 * and differs only in the sticker class it builds and the fields it copies. The result is a
 * deferred LINQ query, so stickers are built, and view-model state such as dates, shift number,
 * price and selected producer is read, only when the caller enumerates it.
 */
using Microsoft.Win32;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Model.Entities;
using BraroLin.DraleRa.EvtaNix.Model.Print;
using BraroLin.DraleRa.CrptConnector;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    public partial class DemoMilkViewModel : DependencyObject, INotifyPropertyChanged
    {
		/// <summary>
		/// Yields one sticker per pairing of a code with a matching nomenclature. A code whose GTIN
		/// matches nothing still yields exactly one sticker, carrying only the fields taken from
		/// the code, and a code matching two nomenclatures yields two stickers. An empty codeList
		/// gives an empty sequence when the category is supported. An empty or unsupported
		/// nomenclature collection throws instead.
		/// </summary>
		private IEnumerable<MarkingStickerBase> CreateStickersByCrpt(List<DataBase.Model.Entities.Code> codeList)
		{
			// Each supported branch assigns this, and the final else throws, so the method never
			// returns null.
			IEnumerable<MarkingStickerBase> stickers = null;
			List<MarkingCode> markingCodeList = new List<MarkingCode>();
			// Parsing happens eagerly, before the category check, so any exception from the
			// MarkingCode constructor surfaces at call time rather than later during enumeration.
			foreach (DataBase.Model.Entities.Code code in codeList)
			{
				markingCodeList.Add(new MarkingCode(code.MarkingCode));
			}
			// Only the first element decides the category. On an empty collection this is null, no
			// type test below matches, and control reaches the throwing else.
			CrptNomenclatureBase crptNomenclatureBase = _crptNomenclatures.FirstOrDefault();
			// Each branch repeats one pattern: typed cast, group join on Gtin, then flattening
			// with DefaultIfEmpty. Only the sticker type and the copied fields change.
			if (crptNomenclatureBase is CrptNomenclatureShoes)
			{
				// Cast is deferred, so an element of another nomenclature type raises
				// InvalidCastException only when the returned stickers are enumerated, not here.
				IEnumerable<CrptNomenclatureShoes> typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureShoes>();
				// The group join collects into j every nomenclature whose Gtin equals the code's
				// Gtin, possibly none. Codes keep their input order.
				var codesWithNomenclatures = from mk in markingCodeList
					join n in typedNomenclatures on mk.Gtin equals n.Gtin into j
					select new { MarkingCodeItem = mk, Nomenclatures = j };
				// DefaultIfEmpty turns an empty group into a single null, so this SelectMany acts
				// as a left outer join. Example: codes A and B with a nomenclature only for A's
				// GTIN give a sticker for A with product data and a sticker for B whose product
				// fields are all null.
				stickers = Enumerable.Cast<MarkingStickerBase>(from mk in Enumerable.SelectMany(codesWithNomenclatures, grouping => grouping.Nomenclatures.DefaultIfEmpty(), (mk, n) => new
					{
						mk,
						n
					})
					select new MarkingStickerShoes
					{
						// Code, Gtin, SerialNumber and Barcode come from the parsed code, so they
						// are filled even when n is null. Every mk.n?. field below becomes null in
						// that case.
						MarkingCode = mk.mk.MarkingCodeItem.Code,
						Gtin = mk.mk.MarkingCodeItem.Gtin,
						SerialNumber = mk.mk.MarkingCodeItem.SerialNumber,
						Barcode = mk.mk.MarkingCodeItem.Barcode,
						Header = mk.n?.Name,
						Color = mk.n?.Color,
						ManufacturerCountry = mk.n?.Country,
						ManufacturerModel = mk.n?.Model,
						ProductName = mk.n?.Name,
						ShoesLiningMaterial = mk.n?.MaterialLining,
						Size = mk.n?.ProductSize,
						TopPartMaterial = mk.n?.MaterialUpper,
						SoleMaterial = mk.n?.MaterialDown
					});
			}
			else if (crptNomenclatureBase is CrptNomenclatureClothes)
			{
				// Clothes branch: the same GTIN left join as above, producing
				// MarkingStickerClothes.
				IEnumerable<CrptNomenclatureClothes> typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureClothes>();
				var codesWithNomenclatures = from mk in markingCodeList
					join n in typedNomenclatures on mk.Gtin equals n.Gtin into j
					select new { MarkingCodeItem = mk, Nomenclatures = j };
				stickers = Enumerable.Cast<MarkingStickerBase>(from mk in Enumerable.SelectMany(codesWithNomenclatures, grouping => grouping.Nomenclatures.DefaultIfEmpty(), (mk, n) => new
					{
						mk,
						n
					})
					select new MarkingStickerClothes
					{
						// Header and ProductName both take the nomenclature Name here, whereas
						// most other categories fill Header from FullName.
						MarkingCode = mk.mk.MarkingCodeItem.Code,
						Gtin = mk.mk.MarkingCodeItem.Gtin,
						SerialNumber = mk.mk.MarkingCodeItem.SerialNumber,
						ProductName = mk.n?.Name,
						Header = mk.n?.Name,
						Size = mk.n?.Size,
						Color = mk.n?.Color,
						ConsumerGender = mk.n?.Gender,
						ManufacturerCountry = mk.n?.Country,
						ProductKind = mk.n?.ProductKind,
						RawMaterialComposition = mk.n?.Structure,
						AgeCategory = mk.n?.ConsumerAge,
						StandardNumber = mk.n?.StandardNumber
					});
			}
			else if (crptNomenclatureBase is CrptNomenclatureTires)
			{
				// Tires branch: the same GTIN left join, producing MarkingStickerTires.
				IEnumerable<CrptNomenclatureTires> typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureTires>();
				var codesWithNomenclatures = from mk in markingCodeList
					join n in typedNomenclatures on mk.Gtin equals n.Gtin into j
					select new { MarkingCodeItem = mk, Nomenclatures = j };
				stickers = Enumerable.Cast<MarkingStickerBase>(from mk in Enumerable.SelectMany(codesWithNomenclatures, grouping => grouping.Nomenclatures.DefaultIfEmpty(), (mk, n) => new
					{
						mk,
						n
					})
					select new MarkingStickerTires
					{
						// Tnvad2Code and Tnvad4Code both receive the whole TnVedCode text. With no
						// matching nomenclature, the null-conditional chain stops before ToString,
						// so both stay null instead of throwing.
						MarkingCode = mk.mk.MarkingCodeItem.Code,
						Gtin = mk.mk.MarkingCodeItem.Gtin,
						SerialNumber = mk.mk.MarkingCodeItem.SerialNumber,
						ProductName = mk.n?.Name,
						Header = mk.n?.FullName,
						ManufacturerCountry = mk.n?.Country,
						Brand = mk.n?.Brand,
						ProductModel = mk.n?.Model,
						Tnvad2Code = mk.n?.TnVedCode.ToString(),
						Tnvad4Code = mk.n?.TnVedCode.ToString(),
						TireWidth = mk.n?.TireSectionWidth,
						TireHeightWidthRatio = mk.n?.HeightWidthRatio,
						FrameConstructionType = mk.n?.FrameConstructionType,
						RimDiameter = mk.n?.RimDiameter,
						TireLoadIndex = mk.n?.TireLoadIndex,
						SpeedCategory = mk.n?.SpeedCategory,
						Seasonality = mk.n?.Seasonality,
						FrameSealingType = mk.n?.FrameSealingType
					});
			}
			else if (crptNomenclatureBase is CrptNomenclatureMilk)
			{
				// Milk branch: the same GTIN left join, but the sticker also draws on view-model
				// state, not just nomenclature data.
				IEnumerable<CrptNomenclatureMilk> typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureMilk>();
				var codesWithNomenclatures = from mk in markingCodeList
					join n in typedNomenclatures on mk.Gtin equals n.Gtin into j
					select new { MarkingCodeItem = mk, Nomenclatures = j };
				stickers = Enumerable.Cast<MarkingStickerBase>(from mk in Enumerable.SelectMany(codesWithNomenclatures, grouping => grouping.Nomenclatures.DefaultIfEmpty(), (mk, n) => new
					{
						mk,
						n
					})
					select new MarkingStickerMilk
					{
						// VolumeWeight appends a gram suffix. When n is null, null concatenated
						// with the suffix gives the suffix alone rather than null, and Multiplier
						// falls back to 0. The dates use day.month.two-digit-year format, and
						// MarkingDate reads DateTime.Now separately for each sticker at
						// enumeration time. This branch reads the _shiftNumber field and _price,
						// and it calls GetMainStikerField once per sticker.
						MarkingCode = mk.mk.MarkingCodeItem.Code,
						Gtin = mk.mk.MarkingCodeItem.Gtin,
						SerialNumber = mk.mk.MarkingCodeItem.SerialNumber,
						PackageType = mk.n?.PackageType,
						ProductName = mk.n?.Name,
						Header = mk.n?.FullName,
						ManufacturerCountry = mk.n?.Country,
						BabyFoodProduct = mk.n?.BabyFoodProduct,
						Brand = mk.n?.Brand,
						Cis = mk.n?.Cis,
						FatContent = mk.n?.Fat,
						Fats = mk.n?.Fats,
						Proteins = mk.n?.Proteins,
						Calories = mk.n?.Calories,
						Carbohydrates = mk.n?.Carbohydrates,
						MilkProductType = mk.n?.MilkProductType,
						RawOrigin = mk.n?.RawOrigin,
						Structure = mk.n?.Structure,
						TnVedCode = mk.n?.TnVedCode.ToString(),
						TnVedCode10 = mk.n?.TnVedCode10,
						VetisId = mk.n?.VetisId,
						VolumeWeight = mk.n?.VolumeWeight + " г",
						BarcodeWeight = mk.n?.BarcodeWeight,
						ProductCreatedOn = ProductCreatedOn.ToString("dd.MM.yy"),
						MarkingDate = DateTime.Now.ToString("dd.MM.yy"),
						ExpireDate = ProductExpireDate.ToString("dd.MM.yy"),
						Gost = mk.n?.Gost,
						Country = "Страна производства Россия",
						ShiftNumber = _shiftNumber,
						Multiplier = mk.n?.Multiplier ?? 0,
						StoragePeriod = mk.n?.StoragePeriod,
						StorageMaxTemp = mk.n?.StorageMaxTemp,
						StorageMinTemp = mk.n?.StorageMinTemp,
						StorageMaxWetness = mk.n?.StorageMaxWetness,
						StorageMinWetness = mk.n?.StorageMinWetness,
						AlterStorageConditions = mk.n?.AlterStorageConditions,
						Producer = MKParameters.SelectedProducer,
						Owner = MKParameters.SelectedOwner,
						Price = _price,
						MainInfo = GetMainStikerField()
					});
			}
			else if (crptNomenclatureBase is CrptNomenclatureWater)
			{
				// Water branch: the same GTIN left join, producing MarkingStickerWater.
				IEnumerable<CrptNomenclatureWater> typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureWater>();
				var codesWithNomenclatures = from mk in markingCodeList
					join n in typedNomenclatures on mk.Gtin equals n.Gtin into j
					select new { MarkingCodeItem = mk, Nomenclatures = j };
				stickers = Enumerable.Cast<MarkingStickerBase>(from mk in Enumerable.SelectMany(codesWithNomenclatures, grouping => grouping.Nomenclatures.DefaultIfEmpty(), (mk, n) => new
					{
						mk,
						n
					})
					select new MarkingStickerWater
					{
						// Like milk, this mixes nomenclature fields with view-model state. Here
						// the volume suffix is a litre mark, shift comes from the ShiftNumber
						// property rather than the field, and CompanyInfo is read from
						// Settings.Instance at enumeration time. Storage, price and nutrition
						// fields are not set.
						MarkingCode = mk.mk.MarkingCodeItem.Code,
						Gtin = mk.mk.MarkingCodeItem.Gtin,
						SerialNumber = mk.mk.MarkingCodeItem.SerialNumber,
						PackageType = mk.n?.PackageType,
						ProductName = mk.n?.Name,
						Header = mk.n?.FullName,
						ManufacturerCountry = mk.n?.Country,
						BabyFoodProduct = mk.n?.BabyFoodProduct,
						Brand = mk.n?.Brand,
						Cis = mk.n?.Cis,
						Gost = mk.n?.Gost,
						Structure = mk.n?.Structure,
						TnVedCode = mk.n?.TnVedCode.ToString(),
						TnVedCode10 = mk.n?.TnVedCode10,
						VolumeWeight = mk.n?.VolumeWeight + "Л",
						ProductCreatedOn = ProductCreatedOn.ToString("dd.MM.yy"),
						MarkingDate = DateTime.Now.ToString("dd.MM.yy"),
						ExpireDate = ProductExpireDate.ToString("dd.MM.yy"),
						CompanyInfo = Settings.Instance.CompanyInfo,
						Country = "Страна производства Россия",
						Multiplier = mk.n?.Multiplier ?? 0,
						ShiftNumber = ShiftNumber,
						Producer = MKParameters.SelectedProducer,
						Owner = MKParameters.SelectedOwner,
						MainInfo = GetMainStikerField()
					});
			}
			else if (crptNomenclatureBase is CrptNomenclaturePerfum)
			{
				// Perfume branch: the same GTIN left join, producing MarkingStickerPerfum.
				IEnumerable<CrptNomenclaturePerfum> typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclaturePerfum>();
				var codesWithNomenclatures = from mk in markingCodeList
					join n in typedNomenclatures on mk.Gtin equals n.Gtin into j
					select new { MarkingCodeItem = mk, Nomenclatures = j };
				stickers = Enumerable.Cast<MarkingStickerBase>(from mk in Enumerable.SelectMany(codesWithNomenclatures, grouping => grouping.Nomenclatures.DefaultIfEmpty(), (mk, n) => new
					{
						mk,
						n
					})
					select new MarkingStickerPerfum
					{
						// Only identity, name, country, brand and TN VED fields are filled. Both
						// Tnvad fields receive the same TnVedCode text.
						MarkingCode = mk.mk.MarkingCodeItem.Code,
						Gtin = mk.mk.MarkingCodeItem.Gtin,
						SerialNumber = mk.mk.MarkingCodeItem.SerialNumber,
						ProductName = mk.n?.Name,
						Header = mk.n?.FullName,
						ManufacturerCountry = mk.n?.Country,
						Brand = mk.n?.Brand,
						Tnvad2Code = mk.n?.TnVedCode.ToString(),
						Tnvad4Code = mk.n?.TnVedCode.ToString()
					});
			}
			else if (crptNomenclatureBase is CrptNomenclatureBeer)
			{
				// Beer branch: the same GTIN left join, producing MarkingStickerBeer.
				IEnumerable<CrptNomenclatureBeer> typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureBeer>();
				var codesWithNomenclatures = from mk in markingCodeList
					join n in typedNomenclatures on mk.Gtin equals n.Gtin into j
					select new { MarkingCodeItem = mk, Nomenclatures = j };
				stickers = Enumerable.Cast<MarkingStickerBase>(from mk in Enumerable.SelectMany(codesWithNomenclatures, grouping => grouping.Nomenclatures.DefaultIfEmpty(), (mk, n) => new
					{
						mk,
						n
					})
					select new MarkingStickerBeer
					{
						// Uses the litre suffix on VolumeWeight, the same dates and Multiplier
						// fallback as water, and adds ConsumerPackageVolume and
						// VolumeFractionEthylAlcohol from the nomenclature. No MainInfo or
						// CompanyInfo is set.
						MarkingCode = mk.mk.MarkingCodeItem.Code,
						Gtin = mk.mk.MarkingCodeItem.Gtin,
						SerialNumber = mk.mk.MarkingCodeItem.SerialNumber,
						PackageType = mk.n?.PackageType,
						ProductName = mk.n?.Name,
						Header = mk.n?.FullName,
						ManufacturerCountry = mk.n?.Country,
						Brand = mk.n?.Brand,
						Cis = mk.n?.Cis,
						Gost = mk.n?.Gost,
						Structure = mk.n?.Structure,
						TnVedCode = mk.n?.TnVedCode.ToString(),
						TnVedCode10 = mk.n?.TnVedCode10,
						VolumeWeight = mk.n?.VolumeWeight + "Л",
						ProductCreatedOn = ProductCreatedOn.ToString("dd.MM.yy"),
						MarkingDate = DateTime.Now.ToString("dd.MM.yy"),
						ExpireDate = ProductExpireDate.ToString("dd.MM.yy"),
						Multiplier = mk.n?.Multiplier ?? 0,
						ShiftNumber = ShiftNumber,
						ConsumerPackageVolume = mk.n?.ConsumerPackageVolume,
						Producer = MKParameters.SelectedProducer,
						Owner = MKParameters.SelectedOwner,
						VolumeFractionEthylAlcohol = mk.n?.VolumeFractionEthylAlcohol
					});
			}
			else if (crptNomenclatureBase is CrptNomenclatureWheelchairs)
			{
				// Wheelchairs branch: the same GTIN left join, producing
				// MarkingStickerWheelchairs.
				IEnumerable<CrptNomenclatureWheelchairs> typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureWheelchairs>();
				var codesWithNomenclatures = from mk in markingCodeList
					join n in typedNomenclatures on mk.Gtin equals n.Gtin into j
					select new { MarkingCodeItem = mk, Nomenclatures = j };
				stickers = Enumerable.Cast<MarkingStickerBase>(from mk in Enumerable.SelectMany(codesWithNomenclatures, grouping => grouping.Nomenclatures.DefaultIfEmpty(), (mk, n) => new
					{
						mk,
						n
					})
					select new MarkingStickerWheelchairs
					{
						// TnVedCode10 is filled from the same TnVedCode value as TnVedCode, so
						// both carry identical text or both are null.
						MarkingCode = mk.mk.MarkingCodeItem.Code,
						Gtin = mk.mk.MarkingCodeItem.Gtin,
						SerialNumber = mk.mk.MarkingCodeItem.SerialNumber,
						ProductName = mk.n?.Name,
						Header = mk.n?.FullName,
						ManufacturerCountry = mk.n?.Country,
						Brand = mk.n?.Brand,
						TnVedCode = mk.n?.TnVedCode.ToString(),
						TnVedCode10 = mk.n?.TnVedCode.ToString()
					});
			}
			else if (crptNomenclatureBase is CrptNomenclatureBio)
			{
				// Bio branch: the same GTIN left join, producing MarkingStickerBio.
				IEnumerable<CrptNomenclatureBio> typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureBio>();
				var codesWithNomenclatures = from mk in markingCodeList
					join n in typedNomenclatures on mk.Gtin equals n.Gtin into j
					select new { MarkingCodeItem = mk, Nomenclatures = j };
				stickers = Enumerable.Cast<MarkingStickerBase>(from mk in Enumerable.SelectMany(codesWithNomenclatures, grouping => grouping.Nomenclatures.DefaultIfEmpty(), (mk, n) => new
					{
						mk,
						n
					})
					select new MarkingStickerBio
					{
						// Same field set as the wheelchairs sticker, with TnVedCode10 again copied
						// from TnVedCode.
						MarkingCode = mk.mk.MarkingCodeItem.Code,
						Gtin = mk.mk.MarkingCodeItem.Gtin,
						SerialNumber = mk.mk.MarkingCodeItem.SerialNumber,
						ProductName = mk.n?.Name,
						Header = mk.n?.FullName,
						ManufacturerCountry = mk.n?.Country,
						Brand = mk.n?.Brand,
						TnVedCode = mk.n?.TnVedCode.ToString(),
						TnVedCode10 = mk.n?.TnVedCode.ToString()
					});
			}
			else if (crptNomenclatureBase is CrptNomenclatureAntiseptic)
			{
				// Antiseptic branch: the same GTIN left join, producing MarkingStickerAntiseptic.
				IEnumerable<CrptNomenclatureAntiseptic> typedNomenclatures = _crptNomenclatures.Cast<CrptNomenclatureAntiseptic>();
				var codesWithNomenclatures = from mk in markingCodeList
					join n in typedNomenclatures on mk.Gtin equals n.Gtin into j
					select new { MarkingCodeItem = mk, Nomenclatures = j };
				stickers = Enumerable.Cast<MarkingStickerBase>(from mk in Enumerable.SelectMany(codesWithNomenclatures, grouping => grouping.Nomenclatures.DefaultIfEmpty(), (mk, n) => new
					{
						mk,
						n
					})
					select new MarkingStickerAntiseptic
					{
						// Same field set as the wheelchairs and bio stickers, with TnVedCode10
						// copied from TnVedCode.
						MarkingCode = mk.mk.MarkingCodeItem.Code,
						Gtin = mk.mk.MarkingCodeItem.Gtin,
						SerialNumber = mk.mk.MarkingCodeItem.SerialNumber,
						ProductName = mk.n?.Name,
						Header = mk.n?.FullName,
						ManufacturerCountry = mk.n?.Country,
						Brand = mk.n?.Brand,
						TnVedCode = mk.n?.TnVedCode.ToString(),
						TnVedCode10 = mk.n?.TnVedCode.ToString()
					});
			}
			else
			{
				// The message interpolates the first nomenclature's ToString text. For an empty
				// collection FirstOrDefault gives null, which interpolates as nothing.
				throw new Exception($"Категория товаров {_crptNomenclatures.FirstOrDefault()} не поддерживается");
			}
			// The query is returned unevaluated. Enumerating it twice builds new sticker objects
			// each time and re-reads DateTime.Now, Settings and the view-model fields, so callers
			// that need stable stickers should materialize it once.
			return stickers;
		}
	}
}
