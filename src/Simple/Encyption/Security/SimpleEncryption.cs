using System;
using System.Text;

namespace Simple.Encyption.Security
{
	/// <summary>
	/// The simple ciphers of the PlayerPrefs actions: a Caesar cipher that appends gibberish, keyed
	/// by PlayerPref_Encryption_Component.caesarKey, and XOR with a password.
	/// </summary>
	public static class SimpleEncryption
	{
		private const string gibberish = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
		private const int gibberishLength = 8;

		// Printable characters are shifted by the key, then gibberish is appended.
		public static string EncryptSetString(string text)
		{
			StringBuilder result = new StringBuilder(Shift(text, PlayerPref_Encryption_Component.caesarKey));
			for (int i = 0; i < gibberishLength; i++)
			{
				result.Append(gibberish[Random.Shared.Next(gibberish.Length)]);
			}
			return result.ToString();
		}

		public static string EncryptGetString(string text)
		{
			return Shift(text.Substring(0, text.Length - gibberishLength), -PlayerPref_Encryption_Component.caesarKey);
		}

		// Applying it twice with the same key gives the text back.
		public static string XorEncrypt(string text, string key)
		{
			char[] chars = text.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				chars[i] = (char)(chars[i] ^ key[i % key.Length]);
			}
			return new string(chars);
		}

		private static string Shift(string text, int key)
		{
			char[] chars = text.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (chars[i] >= ' ' && chars[i] <= '~')
				{
					chars[i] = (char)(' ' + ((chars[i] - ' ' + key) % 95 + 95) % 95);
				}
			}
			return new string(chars);
		}
	}
}
