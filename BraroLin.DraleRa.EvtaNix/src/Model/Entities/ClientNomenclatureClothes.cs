/*
 * Clothes row of a client product list. It adds product kind, composition, material, age category,
 * model, gender, size, color and standard number to the common columns, each matched by the same
 * Russian header in CSV and Excel.
 */
using Ganss.Excel;
using CsvHelper.Configuration.Attributes;


namespace BraroLin.DraleRa.EvtaNix.Model.Entities {
  class ClientNomenclatureClothes : ClientNomenclatureBase {

    [Name("Вид изделия")]
    [Column("Вид изделия")]
    public string ProductKind { get; set; }

    [Name("Состав сырья")]
    [Column("Состав сырья")]
    public string RawMaterialComposition { get; set; }

    [Name("Вид материала")]
    [Column("Вид материала")]
    public string MaterialKind { get; set; }

    [Name("Возрастная категория потребителя")]
    [Column("Возрастная категория потребителя")]
    public string AgeCategory { get; set; }

    [Name("Модель изделия")]
    [Column("Модель изделия")]
    public string ProductModel { get; set; }

    /// <summary>
    /// Gender, size and color have internal setters, so only code in this assembly can assign them.
    /// </summary>
    [Name("Пол")]
    [Column("Пол")]
    public string ConsumerGender { get; internal set; }

    [Name("Размер")]
    [Column("Размер")]
    public string Size { get; internal set; }

    [Name("Цвет")]
    [Column("Цвет")]
    public string Color { get; internal set; }

    [Name("Номер стандарта")]
    [Column("Номер стандарта")]
    public string StandardNumber { get; set; }

  }
}
