// Stand-in of the maker's licence check (BraroLin.Licensing), which is not part of this project.
// It always refuses: no licence file, printer serial or setting passes it.
namespace BraroLin.Licensing
{
    public static class LicenseVerifier
    {
        public static bool CheckLicence(byte[] licenceFile, string printerSerial)
        {
            return false;
        }
    }
}
