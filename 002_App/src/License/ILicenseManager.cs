/*
 * Declares a license check that takes a product code, a license string and a hardware key and
 * returns a string result.
 */
namespace License;

public interface ILicenseManager
{
    string CheckLicense(int productCode, string LicenseString, string HardwareKey);
}
