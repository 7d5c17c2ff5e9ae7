/*
 * Decides whether a product id is licensed on this machine, returning a non-empty license string
 * if so and "" if not. It first tries three optional license managers created by reflection.
 * Unless a debugger is attached, it then encrypts the machine's hardware identifier with the id's
 * TripleDES key and compares it with a value stored in the Windows registry, falling back to
 * TrialManager's trial status. Any accepted license resets the trial. The static HardwareKey and
 * StoredLicense fields are overwritten by each call, so all instances see the latest values.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using System.Reflection;

namespace License
{
	/// <summary>
	/// Summary description for LicenseCheck.
	/// </summary>
	public class LicenseCheck
	{
        /// <summary>
        /// Each manager is null when its type could not be created, and null managers are skipped
        /// in License.
        /// </summary>
        ILicenseManager MyUMLLicense;
        ILicenseManager MyMatlabLicense;
        ILicenseManager MyLocalLicense;

        Assembly GetUMLLicense()
        {

			try
			{
                return null;
				
            }
			catch (Exception errorMessage)
            {
                string error = errorMessage.Message;
			}
			return null;

        }

        ILicenseManager UMLLicense()
        {

            try
            {
				Assembly NewClass = GetUMLLicense();
				// Builds the named type from the assembly GetUMLLicense returns; all three
				// factories load from that same assembly, and any failure yields null.
				if (NewClass != null) return (ILicenseManager)NewClass.CreateInstance("BelveVikUML.BelveVikUMLOptionManager");
				else return  null;
            }
            catch (Exception errorMessage)
            {
                string error = errorMessage.Message;
            }
            return null;
        }

        ILicenseManager MatLicense()
        {
            try
            {
                Assembly NewClass = GetUMLLicense();
                if (NewClass != null) return (ILicenseManager)NewClass.CreateInstance("ViBrate.BelveVikViBROption");
                return null;
            }
            catch (Exception errorMessage)
            {
                string error = errorMessage.Message;
            }
            return null;
        }
		
        ILicenseManager LocalLicense()
        {
            try
            {
				Assembly NewClass = GetUMLLicense();
				if (NewClass != null) return (ILicenseManager)NewClass.CreateInstance("Encryption.BelveVikLocalLicManager");
				else return  null;
            }
            catch (Exception errorMessage)
            {
                string error = errorMessage.Message;
            }
            return null;
        }

        /// <summary>
        /// The factories run once per instance, so each new LicenseCheck repeats the assembly
        /// lookup.
        /// </summary>
        public LicenseCheck()
        {
            MyUMLLicense = UMLLicense();
            MyMatlabLicense = MatLicense();
            MyLocalLicense = LocalLicense();
        }

		public static string HardwareKey;
		public static string StoredLicense;

        /// <summary>
        /// LicenseString and the HardwareKey parameter go only to the optional managers; the
        /// parameter hides the static field of the same name, which is therefore written with its
        /// class name.
        /// </summary>
        public string License(int licenseId, string LicenseString, string HardwareKey)
        {
            // Managers are tried in a fixed order, local, UML, then the third; the first non-empty
            // answer wins and resets the trial.
            if(MyLocalLicense != null)
            {
                string VerifyStr = MyLocalLicense.CheckLicense(licenseId, LicenseString, HardwareKey);
                if (VerifyStr != "")
                {
                    App.Splines.TrialManager MyShared = new App.Splines.TrialManager(licenseId);
                    MyShared.ResetTrial();
                    return VerifyStr;
                }
            }
            if(MyUMLLicense != null)
            {
                string VerifyStr = MyUMLLicense.CheckLicense(licenseId, LicenseString, HardwareKey);
                if (VerifyStr != "")
                {
					App.Splines.TrialManager MyShared = new App.Splines.TrialManager(licenseId);
                    MyShared.ResetTrial();
                    return VerifyStr;
                }
            }
            if (MyMatlabLicense != null)
            {
                string VerifyStr = MyMatlabLicense.CheckLicense(licenseId, LicenseString, HardwareKey);
                if (VerifyStr != "")
                {
					App.Splines.TrialManager MyShared = new App.Splines.TrialManager(licenseId);
                    MyShared.ResetTrial();
                    return VerifyStr;
                }
            }
			
			// With a debugger attached, every id except 9 is refused here, before the registry or
			// the trial is looked at.
			if (Debugger.IsAttached && licenseId != 9)
            {
                return "";
            }

			LicenseCheck.HardwareKey = Security.HardwareIdentifier.GetIdentifier(licenseId);
			byte[] key;
			// These keys match the per-id keys in LicenseValidator; an id outside 1 to 9 returns
			// "".
			switch (licenseId)
			{
				case 1:
					key = System.Text.Encoding.ASCII.GetBytes(Messages.I());
					break;
				case 2:
					key = System.Text.Encoding.ASCII.GetBytes(Messages.K());
					break;
				case 3:
					key = System.Text.Encoding.ASCII.GetBytes(Messages.M());
					break;
				case 4:
					key = System.Text.Encoding.ASCII.GetBytes(Messages.O());
					break;
				case 5:
					key = System.Text.Encoding.ASCII.GetBytes(Messages.Q());
					break;
				case 6:
					key = System.Text.Encoding.ASCII.GetBytes(Messages.S());
					break;
				case 7:
					key = System.Text.Encoding.ASCII.GetBytes(Messages.U());
					break;
				case 8:
					key = System.Text.Encoding.ASCII.GetBytes(Messages.v());
					break;
				case 9:
					key = System.Text.Encoding.ASCII.GetBytes(Messages.X());
					break;

				default:
					return "";
			};
			byte[] iv = System.Text.Encoding.ASCII.GetBytes(Messages.y());         
			byte[] ByteTryout = System.Text.Encoding.ASCII.GetBytes(LicenseCheck.HardwareKey);
			byte[] byteLicence = new byte[0];
			TripleDES des = CryptoConfig.CreateFromName("TripleDES") as TripleDES;

			des.IV = iv;
			des.Key = key;
			des.Mode = System.Security.Cryptography.CipherMode.CBC;
			des.Padding = System.Security.Cryptography.PaddingMode.Zeros;
			ICryptoTransform ct = des.CreateEncryptor();

			// The encrypted hardware identifier, as Base64, is the value a registered machine must
			// have stored.
			byteLicence = ct.TransformFinalBlock(ByteTryout, 0, ByteTryout.Length);

			if (Microsoft.Win32.Registry.GetValue(Messages.af(), Messages.aG() + licenseId.ToString(), Messages.aG() + licenseId.ToString() + Messages.ag()) != null)
			{
				StoredLicense = (String)Microsoft.Win32.Registry.GetValue(Messages.af(), Messages.aG() + licenseId.ToString(), Messages.aG() + licenseId.ToString() + Messages.ag());

				// Compared ignoring case; a match resets the trial and returns the stored value
				// behind Messages.aH().
				if (String.Compare(StoredLicense, Convert.ToBase64String(byteLicence),true) == 0)
				{
					App.Splines.TrialManager MyShared = new App.Splines.TrialManager(licenseId);
					MyShared.ResetTrial();
					return Messages.aH() + StoredLicense;
				}
				else
				{
					// A mismatch, like a missing value below, leaves the decision to the trial
					// status, where "" means refused.
					App.Splines.TrialManager MyShared = new App.Splines.TrialManager(licenseId);
					string VersionLicenseString = MyShared.CheckTrialStatus();
					if(VersionLicenseString != "") return VersionLicenseString;

					return "";
				}
			}
			else
			{
				App.Splines.TrialManager MyShared = new App.Splines.TrialManager(licenseId);
				string VersionLicenseString = MyShared.CheckTrialStatus();
				if(VersionLicenseString != "") return VersionLicenseString;

				return "";
			}
        }
    }
}
