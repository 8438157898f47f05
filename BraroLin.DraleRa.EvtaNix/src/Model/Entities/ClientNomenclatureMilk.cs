/*
 * Milk row of a client product list. Its headers are the English property names, while the
 * inherited GTIN, name and country headers stay in Russian, so one file has to carry both kinds.
 * Every property here has an internal setter, so only this assembly can assign it. All values,
 * including fat content and IsVetis, are kept as text.
 */
using Ganss.Excel;
using CsvHelper.Configuration.Attributes;

namespace BraroLin.DraleRa.EvtaNix.Model.Entities {
  class ClientNomenclatureMilk : ClientNomenclatureBase {

    [Name("FatContent")]
    [Column("FatContent")]
    public string FatContent { get; internal set; }

    [Name("BabyFoodProduct")]
    [Column("BabyFoodProduct")]
    public string BabyFoodProduct { get; internal set; }

    [Name("Brand")]
    [Column("Brand")]
    public string Brand { get; internal set; }

    [Name("Cis")]
    [Column("Cis")]
    public string Cis { get; internal set; }

    [Name("MilkProductType")]
    [Column("MilkProductType")]
    public string MilkProductType { get; internal set; }

    [Name("RawOrigin")]
    [Column("RawOrigin")]
    public string RawOrigin { get; internal set; }

    [Name("Structure")]
    [Column("Structure")]
    public string Structure { get; internal set; }

    [Name("TnVedCode")]
    [Column("TnVedCode")]
    public string TnVedCode { get; internal set; }

    [Name("TnVedCode10")]
    [Column("TnVedCode10")]
    public string TnVedCode10 { get; internal set; }

    [Name("VetisId")]
    [Column("VetisId")]
    public string VetisId { get; internal set; }

    [Name("VolumeWeight")]
    [Column("VolumeWeight")]
    public string VolumeWeight { get; internal set; }

    [Name("IsVetis")]
    [Column("IsVetis")]
    public string IsVetis { get; internal set; }

  }
}
