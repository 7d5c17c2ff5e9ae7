/*
 * Gates the product with id 7 the same way as the 3D viewer: success from LicenseCheck or from a
 * license string set through LicenseKey is cached in static fields shared by all instances.
 */
using System;

namespace License
{

	public class LicenseOptimizeCurves
	{
        private static readonly int LicenseCodeId = 7;
        private static bool Init = false;
        private static string Key = "";
        private static string licenseKey = "";
		LicenseCheck License = new LicenseCheck();

        public bool EnsureLicensed()
        {
            if (!Init)
            {
                Key = License.License(LicenseCodeId, licenseKey, Security.HardwareIdentifier.GetIdentifier(LicenseCodeId));
                // A failure is not cached, so each later call asks LicenseCheck again.
                if (Key == "") return false;
                Init = true;
                return true;
            }
            else return true;
        }

        public string LicenseKey
        {
            get
            {
                EnsureLicensed();
                return Key;
            }
            set
            {
                if (value == "")
                {
                    Key = "";
                    Init = false;
                }
                else
                {
                    // On success licenseKey also receives the extracted key for later checks; a
                    // rejected value leaves the cache as it was.
                    String s = App.Splines.LicenseValidator.DecryptAndValidate(LicenseCodeId, value, ref licenseKey);
                    if (s != "")
                    {
                        Key = s;
                        Init = true;
                    }
                }
            }
        }

	}

}
