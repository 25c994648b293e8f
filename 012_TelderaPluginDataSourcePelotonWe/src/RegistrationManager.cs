/*
 * Ties plugin registration to this machine. It builds a record from disk serials and the current
 * UTC time, encrypts it with an embedded RSA public key to form the machine code, and accepts a
 * registration code only if it checks out as a DSA signature over that machine code. On success,
 * the code and the record are packed with length prefixes, DES-encrypted and split in two: one
 * half goes to a data-store user-data entry and the other to a current-user registry value.
 * Unregistering joins the halves, deletes them and shows an unregister code taken from them;
 * IsLocked returns false in every case.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Teldera.UI.Controls;
using Teldera.DataStore;
using System.Management;
using Teldera.Utility;
using System.IO;
using Microsoft.Win32;
using log4net;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
	public class RegistrationManager
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(RegistrationManager));
		/// <summary>
		/// Holds the half of the registration data that is kept in user data.
		/// </summary>
		private readonly DataStoreManager dataStoreManager;

		public RegistrationManager(DataStoreManager dataStoreManager)
		{
			this.dataStoreManager = dataStoreManager;
		}

		/// <summary>
		/// Hashes data with SHA-1 and checks the signature against the embedded DSA public key; any
		/// exception during verification gives false, so a malformed code is rejected instead of
		/// thrown.
		/// </summary>
		public static bool VerifySignature(byte[] data, byte[] signature)
		{
			DSACryptoServiceProvider dsaKey = new DSACryptoServiceProvider();
			dsaKey.FromXmlString(@"<DSAKeyValue><P>/tlpCTc3maZhWx+g4aZ/7DZOTTW5bI75ip7FPXUaXSSFtAvyeH1q9hVCZqZhCgawUh+m7YwV8k36/kY9z7C+n8MGXJxqpncDAFxeN5ZBM0IWSr3QhaD3R7iSqmrD16kEGRSfsC5FVTY7uO0BPIjrXRKpyYbUfCh0ts9jNKsmumE=</P><Q>lP5oyngPA7ZtoJANC7Mky+BSat8=</Q><G>TPDiAMc/WsEXm/D45UTcMY7PAYfvcftrKRQ3lJ5hdNXm/1DTbs7lhVh92aJ0SUKeiZ/1lBFC8PPlDqOXs4F9+Ll/H4Y7qItxJSb23GM5h0VZ2Oz5EBzt4c3Cr1IVXBSSKIjv3vpdHUkPeIbZCk2qIau4CJQRZ8JEQe24N8ZdlaQ=</G><Y>CDiabj/mCCUdRRnFRU6sLLQ3ljnntiDpup0rRtQuY5e0LfomDrpkd8aEDyVWVTu+7cxZRA3bd8aUr3Bk9Ib3yVeD6TPL4k3WsCxNTxgRfWzq4Xt5cE0bx2CH2ty6E/LqZiRG12A5hPdKXKg5/p7Ofi4655FyUaSkM4Q0TMl7NOc=</Y></DSAKeyValue>");

			byte[] hash = SHA1.Create().ComputeHash(data);
			bool success = false;
			try
			{
				success = dsaKey.VerifySignature(hash, signature);
			}
			catch (Exception)
			{
			}
			return success;
		}

		/// <summary>
		/// Inverse of EncryptData with the same key and IV; closing the CryptoStream flushes the
		/// last block and strips padding, and MemoryStream.ToArray still works after Close.
		/// </summary>
		private static byte[] DecryptData(byte[] inputData)
		{
			DES des = DES.Create();
			string hexKey = @"0123456789ABCDEF";
			string hexIV = @"FEDCBA9876543210";
			// Each pair of hex characters becomes one byte, so 16 characters give the 8 bytes DES
			// needs for key and IV.
			byte[] key = new byte[(hexKey.Length / 2)];
			byte[] iv = new byte[(hexIV.Length / 2)];
			for (int index = 0; index < key.Length; index++)
			{
				key[index] = Convert.ToByte(hexKey.Substring(2 * index, 2), 16);
			}
			for (int index = 0; index < iv.Length; index++)
			{
				iv[index] = Convert.ToByte(hexIV.Substring(2 * index, 2), 16);
			}

			des.Key = key;
			des.IV = iv;

			MemoryStream memStream = new MemoryStream();
			CryptoStream cryptStream = new CryptoStream(memStream, des.CreateDecryptor(), CryptoStreamMode.Write);
			cryptStream.Write(inputData, 0, inputData.Length);
			cryptStream.Close();
			memStream.Close();

			return memStream.ToArray();
		}

		/// <summary>
		/// With the DES defaults (CBC, PKCS7 padding), output is padded up to a multiple of 8
		/// bytes; for example, 20 input bytes give 24.
		/// </summary>
		private static byte[] EncryptData(byte[] inputData)
		{
			DES des = DES.Create();
			string hexKey = @"0123456789ABCDEF";
			string hexIV = @"FEDCBA9876543210";
			byte[] key = new byte[(hexKey.Length / 2)];
			byte[] iv = new byte[(hexIV.Length / 2)];
			for (int i = 0; i < key.Length; i++)
			{
				key[i] = Convert.ToByte(hexKey.Substring(2 * i, 2), 16);
			}
			for (int i = 0; i < iv.Length; i++)
			{
				iv[i] = Convert.ToByte(hexIV.Substring(2 * i, 2), 16);
			}

			des.Key = key;
			des.IV = iv;

			MemoryStream memStream = new MemoryStream();
			CryptoStream cryptStream = new CryptoStream(memStream, des.CreateEncryptor(), CryptoStreamMode.Write);
			cryptStream.Write(inputData, 0, inputData.Length);
			cryptStream.Close();
			memStream.Close();

			return memStream.ToArray();
		}

		/// <summary>
		/// false selects PKCS#1 v1.5 padding instead of OAEP; the whole input must fit in one RSA
		/// block for this key, or Encrypt throws.
		/// </summary>
		private static byte[] EncodeRSA(byte[] data)
		{
			RSACryptoServiceProvider P1 = new RSACryptoServiceProvider();
			P1.FromXmlString(@"<RSAKeyValue><Modulus>tNDjFtbWLX3r3anjN+48j5mxPn5hGKqVFO9Nud0sSicHiSSMxpMtZUc9CFWLaPOKjGQhkFhA/9sDhiLaRTh2TW50dPf1IBlinYNi4/hMebrbtmDqFpK1kdcrc8LNlLoDHEe53TrbvojZ+IuRR8u/GkICWnZ0Tjmr8+ZUvSrG99k=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
			return P1.Encrypt(data, false);
		}

		/// <summary>
		/// Joins the serial of the first physical medium WMI returns with the volume serial of
		/// drive C. Each lookup swallows its own failure and leaves its part empty, so the result
		/// may hold only one part or be empty.
		/// </summary>
		private static string DiskSerial()
		{
			string name = string.Empty;
			try
			{
				ManagementClass VolClass = new ManagementClass("Win32_PhysicalMedia");
				ManagementObjectCollection VolCollection = VolClass.GetInstances();
				foreach (ManagementObject Obj in VolCollection)
				{
					if (StringUtility.IsNullOrEmpty(name))
					{
						name = Obj.Properties["SerialNumber"].Value.ToString();
						break;
					}
				}
			}
			catch (Exception)
			{
			}

			string volumeSerial = string.Empty;
			try
			{
				ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""c:""");
				disk.Get();
				volumeSerial = disk["VolumeSerialNumber"].ToString();
				disk.Dispose();
			}
			catch (Exception)
			{
			}
			return name + volumeSerial;
		}

		/// <summary>
		/// The sortable "s" format followed by the tick count, as ASCII bytes, so every call
		/// carries a distinct timestamp.
		/// </summary>
		private static byte[] GetDateBytes(DateTime dateTime)
		{
			return new ASCIIEncoding().GetBytes(string.Format("{0:s}{1}", dateTime, dateTime.Ticks));
		}

		/// <summary>
		/// Returns data1 followed by data2; neither argument may be null.
		/// </summary>
		private static byte[] Combine(byte[] data1, byte[] data2)
		{
			byte[] registrationData = new byte[data1.Length + data2.Length];
			for (int i = 0; i < data1.Length; i++)
			{
				registrationData[i] = data1[i];
			}
			for (int i = 0; i < data2.Length; i++)
			{
				registrationData[data1.Length + i] = data2[i];
			}
			return registrationData;
		}

		public bool RegisterPlugin(IWin32Window owner)
		{
			byte[] infoBytes = new ASCIIEncoding().GetBytes(DiskSerial());
			if (infoBytes == null || infoBytes.Length == 0)
			{
				MessageBox.Show(owner,
					"An error occurred while registering the plugin," +
					"\nunable to access the hard drive information of the machine.",
					"Register", MessageBoxButtons.OK, MessageBoxIcon.Error);

				return false;
			}

			byte[] dateBytes = GetDateBytes(DateTime.UtcNow);
			// Layout: a length prefix for the disk info, the disk info, then the date bytes; the
			// prefix lets a reader split the disk info from the date text.
			byte[] registrationData = Combine(ArrayUtility.ConvertToByteArray(infoBytes.Length), Combine(infoBytes, dateBytes));

			// Encrypts using the public key.
			byte[] encryptedRegData = EncodeRSA(registrationData);

			byte[] registrationCodeBytes = null;
			RegisterDialog registerDialog = null;
			// Two attempts: a wrong code on the first pass shows an error and reopens the dialog,
			// and a wrong code on the second returns false; Cancel returns false at any point.
			for (int i = 2; i > 0; i--)
			{
				registerDialog = new RegisterDialog();
				// encryptedRegData is computed once before the loop, so both attempts show the
				// same machine code, while a new call to RegisterPlugin yields a new one.
				registerDialog.MachineCodeTextBox.Text = StringUtility.ConvertToHexString(encryptedRegData);

				if (registerDialog.ShowDialog(owner) != DialogResult.OK)
				{
					return false;
				}

				// The dialog enables Register only for text that parses as hex, so this parse is
				// expected to succeed.
				registrationCodeBytes = StringUtility.ParseHexString(registerDialog.RegistrationCodeTextBox.Text);

				if (VerifySignature(encryptedRegData, registrationCodeBytes) == true)
				{
					break;
				}
				MessageBox.Show(owner,
					"Registration failed.\n\n" +
					"The registration code is not correct.",
					"Register", MessageBoxButtons.OK, MessageBoxIcon.Error);
				if (i <= 1)
				{
					return false;
				}
			}

			// The unencrypted registrationData is stored here, not the RSA form shown as the
			// machine code.
			bool result = RegisterPlugin(registrationData, registrationCodeBytes);
			if (result == true)
			{
				MessageBox.Show(owner, "The registration was successful.", "Registration");
			}
			return result;
		}

		public bool UnregisterPlugin(IWin32Window owner)
		{
			if (MessageBox.Show(owner,
					"Do you want to unregister this plugin?",
					"Unregistration",
					MessageBoxButtons.OKCancel) == DialogResult.Cancel)
			{
				return false;
			}
			bool success = true;

			byte[] userRegistrationData = GetUserRegistrationData();
			if (userRegistrationData != null)
			{
				byte[] decryptedRegData = DecryptData(userRegistrationData);
				// After decryption the data is a 4-byte length, the DES-encrypted registration
				// code of that length, then the registration data; the offset of 4 assumes
				// ConvertToByteArray writes an int as four bytes.
				byte[] userRegData = new byte[ArrayUtility.ConvertToInt32(decryptedRegData)];
				for (int i = 0; i < userRegData.Length; i++)
				{
					userRegData[i] = decryptedRegData[4 + i];
				}
				// The stored data is deleted before the unregister code is shown, so closing that
				// dialog cannot restore it.
				if (UnregisterUserData() == true)
				{
					UnregisterDialog unregisterDialog = new UnregisterDialog();
					unregisterDialog.UnregistrationCodeTextBox.Text = StringUtility.ConvertToHexString(userRegData);
					unregisterDialog.ShowDialog(owner);
				}
				else
				{
					success = false;
				}
			}
			else
			{
				success = false;
			}
			if (success == false)
			{
				MessageBox.Show(owner,
					"An error occurred while unregistering the plugin.",
					"Unregistration",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return success;

		}

		public bool IsLocked()
		{
			// CheckLock returns false unconditionally, so stored registration data has no effect
			// on this result.
			return CheckLock();
		}

		private bool UnregisterUserData()
		{
			return DeleteRegistrationData();
		}

		private bool RegisterPlugin(byte[] registrationData, byte[] registrationInfo)
		{
			// The registration code is encrypted on its own first, then prefixed with its
			// encrypted length and the whole block is encrypted again.
			byte[] infoData = EncryptData(registrationInfo);
			byte[] infoLength = ArrayUtility.ConvertToByteArray(infoData.Length);
			byte[] dataReady = EncryptData(Combine(infoLength, Combine(infoData, registrationData)));
			return WriteRegistrationData(dataReady);
		}

		private bool WriteRegistrationData(byte[] data)
		{
			// The first half, rounded down, goes to the data store and the rest to the registry;
			// for example, 40 bytes split 20 and 20, and 41 would split 20 and 21.
			byte[] databaseData = new byte[data.Length / 2];
			byte[] registryData = new byte[data.Length - databaseData.Length];
			for (int i = 0; i < data.Length; i++)
			{
				if (i < databaseData.Length)
				{
					databaseData[i] = data[i];
				}
				else
				{
					registryData[i - databaseData.Length] = data[i];
				}
			}

			try
			{
				dataStoreManager.UserData.SetUserData("PelotonWellView-RegistrationData", StringUtility.ConvertToHexString(databaseData));
				// CreateSubKey opens the key if it exists and creates it otherwise.
				RegistryKey rootKey = Registry.CurrentUser.CreateSubKey(@"Software\Teldera Inc.");
				RegistryKey libKey = rootKey.CreateSubKey("Offshore");
				libKey.SetValue("OLRegData", StringUtility.ConvertToHexString(registryData));
			}
			catch (Exception ex)
			{
				log.Error("Unable to write registration data.", ex);
				return false;
			}

			return true;
		}

		private byte[] GetUserRegistrationData()
		{
			byte[] databaseData = null;
			byte[] registryData = null;

			try
			{
				// The registry half is read first; if that throws, databaseData stays null and the
				// method returns null.
				registryData = StringUtility.ParseHexString((string)Registry.CurrentUser.CreateSubKey(@"Software\Teldera Inc.").CreateSubKey("Offshore").GetValue("OLRegData", null));
				databaseData = StringUtility.ParseHexString((string)dataStoreManager.UserData.GetUserData("PelotonWellView-RegistrationData"));
			}
			catch (Exception)
			{
			}

			if (databaseData == null)
			{
				return null;
			}

			// Rebuilds the buffer as the data-store half followed by the registry half, the
			// reverse of WriteRegistrationData.
			int userRegistrationDataLenghth = databaseData.Length + registryData.Length;
			byte[] userRegistrationData = new byte[userRegistrationDataLenghth];
			for (int i = 0; i < userRegistrationData.Length; i++)
			{
				if (i < databaseData.Length)
				{
					userRegistrationData[i] = databaseData[i];
				}
				else
				{
					userRegistrationData[i] = registryData[i - databaseData.Length];
				}
			}
			return userRegistrationData;
		}

		private bool DeleteRegistrationData()
		{
			try
			{
				// The data-store half is deleted first; if the registry deletion then fails, that
				// half is already gone and false is returned.
				dataStoreManager.UserData.DeleteUserData("PelotonWellView-RegistrationData");
				RegistryKey rootKey = Registry.CurrentUser.CreateSubKey(@"Software\Teldera Inc.");
				RegistryKey libKey = rootKey.CreateSubKey("Offshore");
				libKey.DeleteValue("OLRegData");
			}
			catch (Exception ex)
			{
				log.Error("Unable to delete registration data.", ex);
				return false;
			}

			return true;
		}

		private bool CheckLock()
		{
			return false;
		}
	}
}
