/*
 * Tires row of a client product list. It adds brand, model, customs codes, size and load data,
 * speed category, season, frame construction and sealing types, and owner and vendor product ids.
 * Headers are the English property names, while the inherited columns keep Russian headers, so one
 * file carries both kinds. All setters are public.
 */
using Ganss.Excel;
using CsvHelper.Configuration.Attributes;

namespace BraroLin.DraleRa.EvtaNix.Model.Entities {
  class ClientNomenclatureTires : ClientNomenclatureBase {

    [Name("Brand")]
    [Column("Brand")]
    public string Brand { get; set; }

    [Name("ProductModel")]
    [Column("ProductModel")]
    public string ProductModel { get; set; }

    [Name("Tnvad2Code")]
    [Column("Tnvad2Code")]
    public string Tnvad2Code { get; set; }

    [Name("Tnvad4Code")]
    [Column("Tnvad4Code")]
    public string Tnvad4Code { get; set; }

    /// <summary>
    /// Width, ratio, rim diameter, load index and speed category are kept as text; nothing here
    /// parses or checks them as numbers.
    /// </summary>
    [Name("TireWidth")]
    [Column("TireWidth")]
    public string TireWidth { get; set; }

    [Name("TireHeightWidthRatio")]
    [Column("TireHeightWidthRatio")]
    public string TireHeightWidthRatio { get; set; }

    [Name("FrameConstructionType")]
    [Column("FrameConstructionType")]
    public string FrameConstructionType { get; set; }

    [Name("RimDiameter")]
    [Column("RimDiameter")]
    public string RimDiameter { get; set; }

    [Name("TireLoadIndex")]
    [Column("TireLoadIndex")]
    public string TireLoadIndex { get; set; }

    [Name("SpeedCategory")]
    [Column("SpeedCategory")]
    public string SpeedCategory { get; set; }

    [Name("Seasonality")]
    [Column("Seasonality")]
    public string Seasonality { get; set; }

    [Name("FrameSealingType")]
    [Column("FrameSealingType")]
    public string FrameSealingType { get; set; }

    [Name("ProductIdOwner")]
    [Column("ProductIdOwner")]
    public string ProductIdOwner { get; set; }

    [Name("ProductIdVendor")]
    [Column("ProductIdVendor")]
    public string ProductIdVendor { get; set; }

  }
}
