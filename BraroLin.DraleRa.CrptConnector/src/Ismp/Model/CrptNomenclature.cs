/*
 * Models product cards returned by the nomenclature lookup. CrptNomenclatureBase holds the fields
 * every card shares, and there is one subclass named for each CrptProductCategory value except
 * All, adding that category's attributes. ProductsResponse<T> takes these as T, so the chosen
 * subclass decides which JSON fields are kept. Only ConsumerPackageVolume pins its JSON name;
 * every other property takes its key from the serializer's naming settings.
 */
#region

using System;
using Newtonsoft.Json;

#endregion

namespace BraroLin.DraleRa.CrptConnector.Ismp.Model
{
    /// <summary>
    /// Adds only Level and Multiplier to the base, the same pair that CrptNomenclatureWheelchairs
    /// adds.
    /// </summary>
    public class CrptNomenclatureAntiseptic : CrptNomenclatureBase {
        public string Level       { get; set; }
        public int    Multiplier  { get; set; }
    }

    /// <summary>
    /// Declares the same six extra fields as CrptNomenclaturePerfum: level, multiplier, OKPD2
    /// group, Cis, volume or weight and standard.
    /// </summary>
    public class CrptNomenclatureBeer : CrptNomenclatureBase
    {
        public string Level       { get; set; }
        public int    Multiplier  { get; set; }
        public string Okpd2Group  { get; set; }
        public string Cis         { get; set; }
        public string VolumeWeight { get; set; }
        public string Gost         { get; set; }
    }

    /// <summary>
    /// Adds level, multiplier and three string attributes about raw material control, storage and
    /// unit volume or weight.
    /// </summary>
    public class CrptNomenclatureBio : CrptNomenclatureBase
    {
        public string Level                 { get; set; }
        public int    Multiplier { get; set; }
        public string RawMaterialVetControl { get; set; }
        public string StrorageConditions    { get; set; }
        public string UnitVolumeWeight      { get; set; }
    }

    /// <summary>
    /// Same extra fields as CrptNomenclatureBeer, all strings except the integer Multiplier.
    /// </summary>
    public class CrptNomenclaturePerfum : CrptNomenclatureBase
    {
        public string Level        { get; set; }
        public int    Multiplier {get;set;}
        public string Okpd2Group   { get; set; }
        public string Cis          { get; set; }
        public string VolumeWeight { get; set; }
        public string Gost         { get; set; }
    }


    /// <summary>
    /// Redeclares IsSet as a bool, which hides the base IsSet. Code reading through a
    /// CrptNomenclatureBase reference sees the base property, not this one.
    /// </summary>
    public class CrptNomenclatureWater : CrptNomenclatureBase
    {


        public string Fat     { get; set; }
        public bool IsSet     { get; set; }
        public string Level { get; set; }
        public int    Multiplier {get;set;}
        public string Okpd2Group { get; set; }
        public string BabyFoodProduct { get; set; }
        public string Cis { get; set; }
        public string VolumeWeight { get; set; }
        public string Gost { get; set; }
    }


    /// <summary>
    /// Extends the base with only Level and Multiplier.
    /// </summary>
    public class CrptNomenclatureWheelchairs : CrptNomenclatureBase
    {
        public string Level      { get; set; }
        public int    Multiplier {get;set;}
    }


    /// <summary>
    /// The widest card: nutrition, storage limits and veterinary fields are all strings, so no
    /// numeric parsing or range checks happen here. IsSet is redeclared and hides the base one.
    /// </summary>
    public class CrptNomenclatureMilk : CrptNomenclatureBase
    {
        public string Fat                   { get; set; }
        public bool   IsSet                 { get; set; }
        public string Level                 { get; set; }
        public int    Multiplier            { get; set; }
        public string Okpd2Group            { get; set; }
        public string BabyFoodProduct       { get; set; }
        public string Cis                   { get; set; }
        public string MilkProductType       { get; set; }
        public string RawOrigin             { get; set; }
        public string VetisId               { get; set; }
        public string VolumeWeight          { get; set; }
        public string IsVetis               { get; set; }
        public string Proteins              { get; set; }
        public string Carbohydrates         { get; set; }
        public string Fats                  { get; set; }
        public string Calories              { get; set; }
        public string Gost                  { get; set; }
        public string VeterinaryControl     { get; set; }
        public string StoragePeriod         { get; set; }
        public string StorageMinTemp        { get; set; }
        public string StorageMaxTemp        { get; set; }
        public string StorageMinWetness     { get; set; }
        public string StorageMaxWetness     { get; set; }
        public string AlterStorageConditions{ get; set; }
        public string BarcodeWeight         { get; set; }
    }

    /// <summary>
    /// Adds model, size, materials, type description, short name and seasonality, with no Level or
    /// Multiplier.
    /// </summary>
    public class CrptNomenclatureShoes : CrptNomenclatureBase
    {
        #region Properties

        public string Model            { get; set; }
        public string ProductSize      { get; set; }
        public string MaterialUpper    { get; set; }
        public string MaterialLining   { get; set; }
        public string ProductTypeDesc  { get; set; }
        public string MaterialDown     { get; set; }
        public string ShortName        { get; set; }
        public string Seasonality      { get; set; }

        #endregion
    }

    /// <summary>
    /// Fields common to every category. DeclarationDate and CertificateDate are non-nullable, so a
    /// card without them holds DateTime.MinValue, and InnerUnitCount defaults to 0. IsVarQuantity
    /// is a string, while the other flags are bools.
    /// </summary>
    public class CrptNomenclatureBase
    {
        #region Properties

        public string   Id                      { get; set; }
        public string   GoodStatus              { get; set; }
        public string   Name                    { get; set; }
        public string   Gtin                    { get; set; }
        public string   Brand                   { get; set; }
        public string   PackageType             { get; set; }
        public int      InnerUnitCount          { get; set; }
        public string   Inn                     { get; set; }
        public string   ProductGroupId          { get; set; }
        public string   ProductGroup            { get; set; }
        public bool     GoodSignedFlag          { get; set; }
        public bool     IsSet                   { get; set; }
        public bool     GoodMarkFlag            { get; set; }
        public bool     GoodTurnFlag            { get; set; }
        public bool     IsKit                   { get; set; }
        public bool     IsTechGtin              { get; set; }
        public string   Explain                 { get; set; }
        public string   StandardNumber          { get; set; }
        public string   Country                 { get; set; }
        public string   Color                   { get; set; }
        public string   FullName                { get; set; }
        public string   TnVedCode10             { get; set; }
        public string   Structure               { get; set; }
        public string   TnVedCode               { get; set; }
        public string   TradeGtin               { get; set; }
        public string   IsVarQuantity           { get; set; }
        public string   DeclNumber              { get; set; }
        /// <summary>
        /// The only pinned key in this file, "consumerPackageVolume"; every other name follows the
        /// serializer's settings.
        /// </summary>
        [JsonProperty("consumerPackageVolume")]
        public string   ConsumerPackageVolume   { get; set; }
        public string   VolumeFractionEthylAlcohol { get; set; }
        public string   DeclarationNumber       { get; set; } 
        public string   CertificateNumber       { get; set; }
        public DateTime DeclarationDate         { get; set; }
        public DateTime CertificateDate         { get; set; }


        #endregion
    }

    /// <summary>
    /// Adds kind, size, gender and consumer age, all as strings.
    /// </summary>
    public class CrptNomenclatureClothes : CrptNomenclatureBase
    {
        #region Properties

        public string ProductKind { get; set; }
        public string Size        { get; set; }
        public string Gender      { get; set; }
        public string ConsumerAge { get; set; }

        #endregion
    }

    /// <summary>
    /// Redeclares IsSet as a string, which hides the base bool IsSet. A read through a base
    /// reference gets the bool, not this string.
    /// </summary>
    public class CrptNomenclatureTires : CrptNomenclatureBase
    {
        #region Properties

        public string Model              { get; set; }
        public string IsSet              { get; set; }
        public string TireSectionWidth   { get; set; }
        public string FrameSealingType   { get; set; }
        public string SpeedCategory      { get; set; }
        public string Okpd2Group         { get; set; }
        public string FrameConstructionType { get; set; }
        public string HeightWidthRatio   { get; set; }
        public string Seasonality        { get; set; }
        public string TireLoadIndex      { get; set; }
        public string RimDiameter        { get; set; }

        #endregion
    }
}
