/*
 * Excel row holding a marking code read from column 1; setting the code also derives its GTIN,
 * barcode and serial number.
 */
using Ganss.Excel;
using BraroLin.DraleRa.EvtaNix.Util;

namespace BraroLin.DraleRa.EvtaNix.Model.Entities {
  class MarkingCode {

    private string _code;

    [Column(1)]
    public string Code { get { return _code; } private set {
      _code = value;
      // If parsing fails, these three keep their earlier values, which are null on a new object.
      // Barcode is the GTIN with leading zeros trimmed, so 0460123 becomes 460123.
      if(GS1.TryParse(_code, out GS1 gs1)) {
        Gtin = gs1[AI.Gtin];
        Barcode = Gtin?.TrimStart('0');
        SerialNumber = gs1[AI.SerialNumber];
      }
    } }

    public string Barcode { get; private set; }
    public string Gtin { get; private set; }
    public string SerialNumber { get; private set; }

    public MarkingCode() { }

    public MarkingCode(string code) {
      Code = code;
    }

  }
}
