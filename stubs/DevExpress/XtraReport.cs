// Plain stand-in of the DevExpress report renderer, which no registry here serves: only the
// XtraReport members that the marking screen calls. Loading a layout, rendering and printing do
// nothing; the data handed to the report is kept.
namespace DevExpress.XtraReports.UI
{
    public class XtraReport
    {
        public object DataSource { get; set; }

        public void LoadLayout(string fileName) { }

        public void CreateDocument() { }

        public void Print(string printerName) { }
    }
}
