using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using HardwareValidation;
using Xunit;
//==========================================================================================================================================
namespace Tests
{
	/// <summary>
	/// The licence check from outside: no test makes a licence with the key of the code, so every
	/// file here must be refused.
	/// </summary>
	public class HardwareValidationTests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "hwval-tests-" + Guid.NewGuid().ToString("N"));

		public HardwareValidationTests() { Directory.CreateDirectory(dir); }

		public void Dispose()
		{
			try { Directory.Delete(dir, true); } catch (Exception) { }
		}

		//---------------------------------------------------------------------------
		private static void AssertRefused(Validation validation, LicenseInfo.LicenseInfoStatus status, LicenseInfo.LicenseWarnLevel warnLevel)
		{
			LicenseInfo info = validation.GetLicenseInfo("en");
			Assert.Equal(status, info.Status);
			Assert.Equal(warnLevel, info.WarnLevel);
			Assert.False(info.IsValid);
			Assert.False(info.HardwareFound);
			Assert.False(validation.Check());
		}

		/// <summary>
		/// A licence as the reader expects it (XML with the end marker) for every program and this
		/// machine's network addresses.
		/// </summary>
		private static string LicenseXmlForThisMachine()
		{
			var license = new License();
			license.Programs.Add("GuideMaster");
			license.MacAddresses.AddRange(NetworkInterface.GetAllNetworkInterfaces()
				.Select(n => n.GetPhysicalAddress().ToString()).Where(s => s.Length == 12));
			license.MacAddresses.Add("TABLET0815");
			Assert.True(license.CreateXml());
			return license.LicenseAsXML + "\n";
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// A missing file, a licence for this machine that is not encrypted with the licence key (in
		/// plain text or under another key) and damaged files (empty, one or two blocks of random
		/// bytes, also those whose decrypted text is shorter than the old format's keyword) are
		/// refused without an exception.
		/// </summary>
		[Fact]
		public void Licence_MissingForeignOrBrokenFileIsRefused()
		{
			var validation = new Validation("GuideMaster");
			Assert.False(validation.SetLicenseFromFile(Path.Combine(dir, "missing.alredor")));
			AssertRefused(validation, LicenseInfo.LicenseInfoStatus.NotAvailable, LicenseInfo.LicenseWarnLevel.Warn);
			Assert.Equal(Validation.GetLoc("License_NotAvailable", "en"), validation.GetLicenseInfo("en").Validity);

			byte[] plain = Encoding.UTF8.GetBytes(LicenseXmlForThisMachine());
			string plainFile = Path.Combine(dir, "plain.alredor");
			File.WriteAllBytes(plainFile, plain);
			string foreignFile = Path.Combine(dir, "foreign.alredor");
			using (Aes aes = Aes.Create())
			{
				aes.Key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
				aes.IV = new byte[16];
				File.WriteAllBytes(foreignFile, aes.IV.Concat(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).ToArray());
			}
			validation = new Validation("*");
			validation.AddHardwareId("TABLET0815");
			Assert.False(validation.SetLicenseFromFile(plainFile));
			Assert.False(validation.SetLicenseFromFile(foreignFile));

			string file = Path.Combine(dir, "broken.alredor");
			File.WriteAllBytes(file, new byte[0]);
			Assert.False(validation.SetLicenseFromFile(file));
			// with this seed, pass 76 decrypts to a text shorter than the keyword
			var random = new Random(4711);
			for (int i = 0; i < 200; i++)
			{
				byte[] data = new byte[16 + 16 * (1 + i % 2)];
				random.NextBytes(data);
				File.WriteAllBytes(file, data);
				Assert.False(validation.SetLicenseFromFile(file));
			}
			AssertRefused(validation, LicenseInfo.LicenseInfoStatus.NotAvailable, LicenseInfo.LicenseWarnLevel.Warn);
		}

		//---------------------------------------------------------------------------
		[Fact]
		public void Licence_UnreadableFileIsAccessDenied()
		{
			// a folder in place of the file cannot be opened for reading
			var validation = new Validation("*");
			Assert.False(validation.SetLicenseFromFile(dir));
			AssertRefused(validation, LicenseInfo.LicenseInfoStatus.AccessDenied, LicenseInfo.LicenseWarnLevel.Error);
			Assert.Equal(Validation.GetLoc("License_AccessDenied", "en"), validation.GetLicenseInfo("en").Validity);
		}

		//---------------------------------------------------------------------------
		[Fact]
		public void HardwareIds_AreNormalisedOnAddAndRemove()
		{
			var validation = new Validation("GuideMaster");
			Assert.False(validation.AddHardwareId(""));
			Assert.True(validation.AddHardwareId("ab:cd-ef 12"));
			Assert.True(validation.AddHardwareId("ABCDEF12"));
			Assert.True(validation.RemHardwareId("AB-CD-EF-12"));
			// added twice, stored once
			Assert.False(validation.RemHardwareId("abcdef12"));
			Assert.False(validation.RemHardwareId(null));
			// a hardware id alone is no licence
			validation.AddHardwareId("TABLET0815");
			Assert.False(validation.IntCheck());
		}

		//---------------------------------------------------------------------------
		[Fact]
		public void StatusTexts_NameStatusDateAndDays()
		{
			var date = new DateTime(2027, 3, 5);
			string validUntil = Validation.GetLicenseStatusText(LicenseInfo.LicenseInfoStatus.ValidUntil, date, "en");
			Assert.Equal(Validation.GetLoc("License_ValidUntil", "en") + " " + date.ToString("D", new CultureInfo("en")), validUntil);
			Assert.Equal(Validation.GetLoc("License_Permanent", "en"), Validation.GetLicenseStatusText(LicenseInfo.LicenseInfoStatus.Permanent, date, "en"));
			Assert.Equal("?", Validation.GetLicenseStatusText((LicenseInfo.LicenseInfoStatus)99, date, "en"));
			foreach (LicenseInfo.LicenseInfoStatus status in Enum.GetValues(typeof(LicenseInfo.LicenseInfoStatus)))
			{
				Assert.DoesNotContain("#####", Validation.GetLicenseStatusText(status, date, "de"));
			}

			string warn = LicenseInfo.GetExpireWarnText("GuideMaster", 12);
			string alert = LicenseInfo.GetExpireAlertText("GuideMaster", 3);
			Assert.Contains("GuideMaster", warn);
			Assert.Contains("12", warn);
			Assert.Contains("3", alert);
			Assert.DoesNotContain("%", warn + alert);
		}
	}
}
