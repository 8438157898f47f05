/*
 * Common columns of a client product list row. Each property names the same header for CsvHelper's
 * Name and for Ganss.Excel's Column, so CSV and Excel files share their headers.
 */
using Ganss.Excel;
using CsvHelper.Configuration.Attributes;


namespace BraroLin.DraleRa.EvtaNix.Model.Entities {
  class ClientNomenclatureBase {

    [Name("GTIN")]
    [Column("GTIN")]
    public string Gtin { get; set; }

    [Name("Наименование товара")]
    [Column("Наименование товара")]
    public string ProductName { get; set; }

    [Name("Страна")]
    [Column("Страна")]
    public string ManufacturerCountry { get; set; }

  }
}
