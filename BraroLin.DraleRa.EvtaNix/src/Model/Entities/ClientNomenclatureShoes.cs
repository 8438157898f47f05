/*
 * Shoes row of a client product list. It adds barcode, model, gender, size, color, upper, lining
 * and sole materials, the manufacturer ИНН, the ТНВЭД(2) and ТНВЭД(4) codes and the brand, each
 * matched by the same Russian header in CSV and Excel.
 */
using Ganss.Excel;
using CsvHelper.Configuration.Attributes;

namespace BraroLin.DraleRa.EvtaNix.Model.Entities {
    class ClientNomenclatureShoes : ClientNomenclatureBase {
    /// <summary>
    /// Barcode is filled from the column headed EAN, not from one named Barcode.
    /// </summary>
    [Name("EAN")]
    [Column("EAN")]
    public string Barcode { get; set; }

    [Name("Модель производителя")]
    [Column("Модель производителя")]
    public string ManufacturerModel { get; set; }

    /// <summary>
    ///   Пол потребителя: мужской, женский, детский_для_мальчиков, детский_для_ девочек, унисекс
    /// </summary>
    [Name("Пол")]
    [Column("Пол")]
    public string ConsumerGender { get; internal set; }

    // Размер
    [Name("Размер")]
    [Column("Размер")]
    public string Size { get; internal set; }

    // Цвет
    [Name("Цвет")]
    [Column("Цвет")]
    public string Color { get; internal set; }

    // Верх
    [Name("Верх")]
    [Column("Верх")]
    public string TopPartMaterial { get; set; }

    // Подкладка
    [Name("Подкладка")]
    [Column("Подкладка")]
    public string ShoesLiningMaterial { get; set; }

    // Подошва
    [Name("Подошва")]
    [Column("Подошва")]
    public string SoleMaterial { get; set; }

    // ИНН
    [Name("ИНН")]
    [Column("ИНН")]
    public string ManufacturerItn { get; set; }

    // ТНВЭД(2)
    [Name("ТНВЭД(2)")]
    [Column("ТНВЭД(2)")]
    public string Tnvad2Code { get; set; }

    // ТНВЭД(4)
    [Name("ТНВЭД(4)")]
    [Column("ТНВЭД(4)")]
    public string Tnvad4Code { get; set; }

    // Товарный знак (бренд)
    [Name("Товарный знак (бренд)")]
    [Column("Товарный знак (бренд)")]
    public string Brand { get; set; }


  }
}
