/*
 * Shoe sticker data: the printed fields plus a Header. Outside Ismp mode the Header is built as
 * "Обувь <gender>. <country>.", with the prefix "Остатки. " when remains marking is on; in Ismp
 * mode it returns the stored header.
 */
namespace BraroLin.DraleRa.EvtaNix.Model.Print {
    class MarkingStickerShoes : MarkingStickerBase {
    public string Barcode { get; set; }

    public string ManufacturerModel { get; set; }

    // Верх
    public string TopPartMaterial { get; set; }

    // Подкладка
    public string ShoesLiningMaterial { get; set; }

    // Подошва
    public string SoleMaterial { get; set; }

    // Размер
    public string Size { get; set; }

    public string Color { get; set; } // Цвет
    public string ConsumerGender { get; set; }

    public string Header {
      get {
        if(_workingMode != Mode.Ismp) {
          return (_markNomenclatureAsRemains ? "Остатки. " : "") + "Обувь "+ ConsumerGender + ". " + ManufacturerCountry + ".";
        } else {
          return _ismpHeader;
        }
      }
      // The setter only stores _ismpHeader, so an assigned value shows only when _workingMode is
      // Mode.Ismp.
      set { _ismpHeader = value; }
    }



  }

}
