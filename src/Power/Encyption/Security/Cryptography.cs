using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace Power.Encyption.Security
{
	/// <summary>
	/// Symmetric encryption of PlayerPrefs strings into Base64 text. The key is derived from the
	/// password and PlayerPref_Encryption_Component.saltKeyStat with the hash in hashLevelselect
	/// (SHA256 when it is empty), keysizeBitsSelect bits long; the IV is vectorKeyStat cut to the
	/// algorithm's block size.
	/// </summary>
	public static class Cryptography
	{
		private const int iterations = 1000;

		public static string Encrypt<T>(string value, string password) where T : SymmetricAlgorithm, new()
		{
			return Convert.ToBase64String(Transform<T>(Encoding.UTF8.GetBytes(value), password, true));
		}

		// Compresses the value before it is encrypted; Decrypt inflates it again.
		public static string Encryptz<T>(string value, string password) where T : SymmetricAlgorithm, new()
		{
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			MemoryStream packed = new MemoryStream();
			using (GZipStream zip = new GZipStream(packed, CompressionMode.Compress))
			{
				zip.Write(bytes, 0, bytes.Length);
			}
			return Convert.ToBase64String(Transform<T>(packed.ToArray(), password, true));
		}

		// Reads both outputs: UTF-8 text never starts with the GZip header that Encryptz leaves.
		public static string Decrypt<T>(string value, string password) where T : SymmetricAlgorithm, new()
		{
			byte[] bytes = Transform<T>(Convert.FromBase64String(value), password, false);
			if (bytes.Length > 1 && bytes[0] == 0x1f && bytes[1] == 0x8b)
			{
				MemoryStream plain = new MemoryStream();
				using (GZipStream zip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
				{
					zip.CopyTo(plain);
				}
				bytes = plain.ToArray();
			}
			return Encoding.UTF8.GetString(bytes);
		}

		private static byte[] Transform<T>(byte[] input, string password, bool encrypt) where T : SymmetricAlgorithm, new()
		{
			string hash = string.IsNullOrEmpty(PlayerPref_Encryption_Component.hashLevelselect) ? "SHA256" : PlayerPref_Encryption_Component.hashLevelselect;
			using (T algorithm = new T())
			{
				algorithm.Key = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password),
					Encoding.UTF8.GetBytes(PlayerPref_Encryption_Component.saltKeyStat), iterations,
					new HashAlgorithmName(hash), PlayerPref_Encryption_Component.keysizeBitsSelect / 8);

				byte[] vector = new byte[algorithm.BlockSize / 8];
				Array.Copy(Encoding.UTF8.GetBytes(PlayerPref_Encryption_Component.vectorKeyStat), vector, vector.Length);
				algorithm.IV = vector;

				ICryptoTransform transform = encrypt ? algorithm.CreateEncryptor() : algorithm.CreateDecryptor();
				return transform.TransformFinalBlock(input, 0, input.Length);
			}
		}
	}
}
