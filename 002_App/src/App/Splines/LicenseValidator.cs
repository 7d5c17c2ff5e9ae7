/*
 * Turns a Base64 license string into a license result for one numeric product id, returning a
 * non-empty string when the license is accepted and "" otherwise. The id selects a TripleDES key
 * and two expected text prefixes, and the decrypted text is matched against the newer prefix
 * first, then the older one. The key found after the prefix goes to LicenseCheck.License with this
 * machine's hardware identifier. When that returns "", an FtpTransfer Exists query on a path built
 * from the id and hardware identifier decides instead. The LicenseKey setters of SimplexSolver,
 * License3DViewer and LicenseOptimizeCurves call this.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using License;

namespace App.Splines
{
	internal class LicenseValidator
	{
		internal const string PrimaryKeyA = "<license-key-1a>";
		internal const string PrimaryKeyB = "<license-key-1b>";
		internal const string SecondaryKeyA = "<license-key-2a>";
		internal const string SecondaryKeyB = "<license-key-2b>";
		internal const string TertiaryKeyA = "<license-key-3a>";
		internal const string TertiaryKeyB = "<license-key-3b>";
		internal const string QuaternaryKeyA = "<license-key-4a>";
		internal const string QuaternaryKeyB = "<license-key-4b>";
		internal const string QuinaryKeyA = "<license-key-5a>";
		internal const string QuinaryKeyB = "<license-key-5b>";
		internal const string SenaryKeyA = "<license-key-6a>";
		internal const string SenaryKeyB = "<license-key-6b>";
		internal const string SeptenaryKeyA = "<license-key-7a>";
		internal const string SeptenaryKeyB = "<license-key-7b>";
		internal const string OctonaryKeyA = "<license-key-8a>";
		internal const string OctonaryKeyB = "<license-key-8b>";
		internal const string NonaryKeyA = "<license-key-9a>";
		internal const string NonaryKeyB = "<license-key-9b>";
		internal const string PasswordSeedA = "<password-seed-a>";
		internal const string PasswordSeedB = "<password-seed-b>";
		internal const string PasswordSeedC = "<password-seed-c>";
		internal const string PasswordSeedD = "<password-seed-d>";
		internal const string PasswordSeedE = "<password-seed-e>";
		internal const string PasswordSeedF = "<password-seed-f>";
		internal const string PasswordSeedG = "<password-seed-g>";
		internal const string PasswordSeedH = "<password-seed-h>";
		internal const string PasswordSeedI = "<password-seed-i>";

		/// <summary>
		/// MyId picks the product, 1 to 9; LicRead is the Base64 license text; LicDefined receives
		/// the prefixed key on the paths that reach LicenseCheck, so callers can reuse it for later
		/// checks.
		/// </summary>
		internal static string DecryptAndValidate(int MyId, string LicRead, ref string LicDefined)
		{
			try
			{
				byte[] key;
				string strDesKey, strOldMyKey;
					// Each case first returns a fixed answer when LicRead exactly equals one
					// stored value, skipping decryption, and otherwise fixes the key, the
					// new-format prefix and the old-format prefix.
					switch (MyId)
					{
						case 1:
							if (LicRead == Messages.H()) return Messages.h();
							key = Encoding.ASCII.GetBytes(Messages.I());
							strDesKey = Messages.i();
							strOldMyKey = Messages.H();
							break;
						case 2:
							if (LicRead == Messages.J()) return Messages.j();
							key = Encoding.ASCII.GetBytes(Messages.K());
							strDesKey = Messages.k();
							strOldMyKey = Messages.J();
							break;
						case 3:
							if (LicRead == Messages.L()) return Messages.l();
							key = Encoding.ASCII.GetBytes(Messages.M());
							strDesKey = Messages.m();
							strOldMyKey = Messages.L();
							break;
						case 4:
							if (LicRead == Messages.N()) return Messages.n();
							key = Encoding.ASCII.GetBytes(Messages.O());
							strDesKey = Messages.o();
							strOldMyKey = Messages.N();
							break;
						case 5:
							if (LicRead == Messages.P()) return Messages.p();
							key = Encoding.ASCII.GetBytes(Messages.Q());
							strDesKey = Messages.q();
							strOldMyKey = Messages.P();
							break;
						case 6:
							if (LicRead == Messages.R()) return Messages.r();
							key = Encoding.ASCII.GetBytes(Messages.S());
							strDesKey = Messages.s();
							strOldMyKey = Messages.R();
							break;
						case 7:
							if (LicRead == Messages.T()) return Messages.t();
							key = Encoding.ASCII.GetBytes(Messages.U());
							strDesKey = Messages.u();
							strOldMyKey = Messages.T();
							break;
						case 8:
							if (LicRead == Messages.u()) return Messages.V();
							key = Encoding.ASCII.GetBytes(Messages.v());
							strDesKey = Messages.T();
							strOldMyKey = Messages.u();
							break;
						case 9:
							if (LicRead == Messages.W()) return Messages.w();
							key = Encoding.ASCII.GetBytes(Messages.X());
							strDesKey = Messages.x();
							strOldMyKey = Messages.W();
							break;


						default:
							// An unknown id throws, which the outer catch logs before "" is
							// returned.
							throw new Exception("bLic");

					};



				byte[] iv = Encoding.ASCII.GetBytes(Messages.y());
				// Text that is not valid Base64 throws here and ends in the outer catch with "".
				byte[] ByteLic = Convert.FromBase64String(LicRead);
				byte[] byteLicence = new byte[0];
				TripleDES des = CryptoConfig.CreateFromName("TripleDES") as TripleDES;
				des.IV = iv;
				des.Key = key;
				des.Mode = System.Security.Cryptography.CipherMode.CBC;
				// Zero padding on decrypt leaves any trailing zero bytes in the output, so the
				// recovered text may end in NUL characters.
				des.Padding = System.Security.Cryptography.PaddingMode.Zeros;
				ICryptoTransform ct = des.CreateDecryptor();
				byteLicence = ct.TransformFinalBlock(ByteLic, 0, ByteLic.Length);
				// New-format licenses: the text after the prefix, minus its last two characters,
				// becomes the key; prefix P and text "PABCD12" give key "ABCD".
				if(Encoding.ASCII.GetString(byteLicence).StartsWith(strDesKey))
				{
					string strHardwareKey = Security.HardwareIdentifier.GetIdentifier(MyId);
					try
					{
						string MyKey = Encoding.ASCII.GetString(byteLicence).Substring(strDesKey.Length, Encoding.ASCII.GetString(byteLicence).Length - strDesKey.Length);
						// Fewer than two characters after the prefix makes Remove throw, and the
						// inner catch sends control to the return of "" below.
						MyKey = MyKey.Remove(MyKey.Length - 2);
						LicDefined = Messages.Z() + MyKey;

						License.LicenseCheck MyLicenseCheck = new License.LicenseCheck();
						string str = MyLicenseCheck.License(MyId, LicDefined, strHardwareKey.ToString());
						// "" from LicenseCheck means not licensed there; only then is the FTP path
						// consulted, and a hit returns the prefixed hardware identifier.
						if(str == "")
						{
							FtpTransfer MyFtp = new FtpTransfer(Messages.aA(), Messages.aa(), Messages.aB());
							if(MyFtp.Exists(Messages.ab() + MyId.ToString() + Messages.aC() + strHardwareKey.ToString()) == true)
								return Messages.Z() + strHardwareKey.ToString();
						}
						else
							return str;
					}
					catch (Exception)
					{
					}
					// Reached when neither LicenseCheck nor the FTP lookup accepted a new-format
					// license.
					return "";
				}
				// Old-format text goes through the hardware and LicenseCheck tests only while a
				// debugger is attached; otherwise the else-if branch below handles it.
				if (Debugger.IsAttached)
				{
					string strHardwareKey = Security.HardwareIdentifier.GetIdentifier(MyId);
					if(Encoding.ASCII.GetString(byteLicence).StartsWith(strOldMyKey))
					{
						// The whole text after the old prefix must equal the hardware identifier,
						// ignoring case, to take this branch.
						if (String.Compare(strHardwareKey, Encoding.ASCII.GetString(byteLicence).Substring(strOldMyKey.Length, Encoding.ASCII.GetString(byteLicence).Length - strOldMyKey.Length), true) == 0)
						{
							try
							{
								string MyKey = Encoding.ASCII.GetString(byteLicence).Substring(strOldMyKey.Length, Encoding.ASCII.GetString(byteLicence).Length - strOldMyKey.Length);
								MyKey = MyKey.Remove(MyKey.Length - 2);
								
								LicDefined = Messages.ac() + MyKey;  
								License.LicenseCheck MyLicenseCheck = new License.LicenseCheck();
								string str = MyLicenseCheck.License(MyId, LicDefined, strHardwareKey.ToString());
								if(str == "")
								{
									FtpTransfer MyFtp = new FtpTransfer(Messages.aA(), Messages.aa(), Messages.aB());
									if(MyFtp.Exists(Messages.aD() + MyId.ToString() + Messages.aC() + strHardwareKey.ToString() + Messages.aC() + strHardwareKey.ToString()) == true)                                 
										return Messages.ac() + strHardwareKey.ToString();
								}
								else
									return str;
							} 
							catch (Exception)
							{
							}
						}
						else
						{
							// Here the FTP path carries the extracted key as well as the hardware
							// identifier.
							try
							{
								string MyKey = Encoding.ASCII.GetString(byteLicence).Substring(strDesKey.Length, Encoding.ASCII.GetString(byteLicence).Length - strDesKey.Length);
								MyKey = MyKey.Remove(MyKey.Length - 2);

								LicDefined = Messages.ac() + MyKey; 
								License.LicenseCheck MyLicenseCheck = new License.LicenseCheck();
								string str = MyLicenseCheck.License(MyId, LicDefined, strHardwareKey.ToString());
								if(str == "")
								{
									FtpTransfer MyFtp = new FtpTransfer(Messages.aA(), Messages.aa(), Messages.aB());
									if(MyFtp.Exists(Messages.aD() + MyId.ToString() + Messages.aC() + MyKey + Messages.aC() + strHardwareKey.ToString()) == true)                                 
										return Messages.Z() + strHardwareKey.ToString();
								}
								else
									return str;
							} 
							catch (Exception)
							{
							}
						}    
					}
				}
				else if (Encoding.ASCII.GetString(byteLicence).StartsWith(strOldMyKey)) 
				{
					// Without a debugger, old-format text is accepted with no hardware or
					// LicenseCheck test: the key after the prefix, minus two characters, is
					// returned behind Messages.ac(), and LicDefined stays unchanged.
					try 
					{
						string MyKey = Encoding.ASCII.GetString(byteLicence).Substring(strOldMyKey.Length, Encoding.ASCII.GetString(byteLicence).Length - strOldMyKey.Length);
						MyKey = MyKey.Remove(MyKey.Length - 2);
						return Messages.ac() + MyKey;
					}
					catch (Exception)
					{}
				}
			} 
			catch (Exception oops)
			{
				// Any failure, such as a bad id, bad Base64 or a failed decrypt, is written to the
				// console, and the method falls through to "".
				System.Console.WriteLine(@"Catch - Decryption: "+oops);
			}

			return @"";
		}

	}



}
