/*
 * Encrypts the text in stringTxt and writes the result to storeResult, taking its settings from
 * one of two sources. With pmManager set, it reads the algorithm, primary key and loop keys from
 * the PlayerPref_Encryption_Component on the scene object "PlaymakerPlayerPrefsManager". Otherwise
 * it uses the inherited password, salt, vector and option fields, and copies them into static
 * fields of that component before encrypting. The Encrypt_ methods read the static data and
 * fsmpassword fields that OnEnter fills, so OnEnter must set them first. After each run the keys
 * are wiped, and OnUpdate either finishes or runs OnEnter again.
 */
using System.Security.Cryptography;
using UnityEngine;
using System.Text; //UTF8 encoder
using System; // Byte Type


namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("PlayerPrefs Encryption")]
	[Tooltip("Builds an Encrypted String from other Strings.")]
	public class BuildEncryptedString : PM_EncryptionBaseAction
	{
		[RequiredField]
		[Tooltip("Strings to encrypt.")]
		public FsmString stringTxt;
		/// <summary>
		/// Static, so every instance of this action shares the same plaintext, key and output
		/// fields.
		/// </summary>
		private static string data;
		private static string fsmpassword;

		private string datax;

		private static string encrypted;

		/// <summary>
		/// Copied from the manager's encryptionSelect. Values 2 to 7 pick an algorithm, 1 only logs
		/// an error, and any other value encrypts nothing.
		/// </summary>
		private int encryptionSelectSwitch;

		[Tooltip("Store the final String in a variable.")]
		[UIHint (UIHint.Variable)]
		[RequiredField]
		public FsmString storeResult;

		[Tooltip("Repeat every frame while the state is active.")]
		public bool everyFrame;

		private string result;
		
		/// <summary>
		/// Caesar-style key used only by the SimpleGibberish option outside manager mode; values
		/// outside 2..31 are reported.
		/// </summary>
		public FsmInt simpleKey;

		[Tooltip("Store the generated password field into a string.")]
		[UIHint (UIHint.Variable)]
		public FsmString storePasswordResult;

		[Tooltip("Store the generated salt field into a string.")]
		[UIHint (UIHint.Variable)]
		public FsmString storeSaltResult;

		[Tooltip("Store the generated vector field into a string.")]
		[UIHint (UIHint.Variable)]
		public FsmString storeVectorResult;
		
		[UIHint (UIHint.Variable)]
		public FsmInt StoreProfile;

		
		/// <summary>
		/// Number of extra encryption passes, each keyed by one entry of looparray. In manager mode
		/// it comes from encryptionLoopSelect.
		/// </summary>
		int loopNum;
		string[] looparray;

		System.Diagnostics.Stopwatch stopwatch;
		long ticks;

		/// <summary>
		/// Defaults to manager mode, so a fresh action reads its settings from the scene object.
		/// </summary>
		public override void Reset()
		{
			stringTxt = null;
			storeResult = null;
			everyFrame = false;
			pmManager = true;
			data = null;
			encrypted = null;
			encryptionSelectSwitch = 0;
			storePasswordResult = null;
			storeSaltResult = null;
			storeVectorResult = null;
			salt = null;
			vector = null;

			looparray = null;

		}//End reset

		public override void OnEnter()
		{
			GameObject playerPreferencesERobject = GameObject.Find("PlaymakerPlayerPrefsManager");
			if(playerPreferencesERobject == null)
			{
				Debug.LogError("PlaymakerPlayerPrefsManager is missing from the scene!");
				// The manager's settings can't be read, so the action finishes without encrypting.
				if(pmManager)
				{
					// Without the manager object, manager mode ends here, before
					// GameObject.GetComponent is ever called on the null reference.
					Finish();
					return;
				}
			}
			
			// Each of these three outputs is written only when a variable was assigned to it.
			if(storePasswordResult != null)
			{
				storePasswordResult.Value = password.Value;
			}
			
			if(storeSaltResult != null)
			{
				storeSaltResult.Value = salt.Value;
			}

			if(storeVectorResult !=null)
			{
				storeVectorResult.Value = vector.Value;
			}
			
			data = stringTxt.Value;

			if(pmManager)
			{ 
				encryptionSelectSwitch = playerPreferencesERobject.GetComponent<PlayerPref_Encryption_Component>().encryptionSelect;
				fsmpassword = playerPreferencesERobject.GetComponent<PlayerPref_Encryption_Component>().primaryKey;
				loopNum = playerPreferencesERobject.GetComponent<PlayerPref_Encryption_Component>().encryptionLoopSelect;
				
				looparray = new string[loopNum];
				// Copies only the first loopNum loop keys. Array.Copy throws if the manager's
				// LoopKey array holds fewer than loopNum entries.
				Array.Copy(playerPreferencesERobject.GetComponent<PlayerPref_Encryption_Component>().LoopKey, looparray, loopNum);
				// Called only after the settings and keys have been copied into this action.
				playerPreferencesERobject.GetComponent<PlayerPref_Encryption_Component>().PM_manager_action();

				switch(encryptionSelectSwitch)
				{
					case 7:
					XOREncrypt();
					break;
					
					case 6:
					// Unlike SimpleEncrypt_Action, this does not set caesarKey before encrypting.
					SimpleEncrypt();
					break;

					case 5:
					Encrypt_TripleDES();
					break;
					
					case 4:
					Encrypt_RC2();
					break;
					
					case 3:
					Encrypt_Rijndael();
					break;
					
					case 2:
					Encrypt_AES();
					break;

					case 1:
					Debug.LogError("Md5 selected in PlaymakerPlayerPrefsManager. Please uncheck to use this action.");
					break;
				}
			}
			else
			{
				fsmpassword = password.Value;
				// These static component fields are set before any Encrypt_ call, so the
				// encryption runs with this action's salt and vector.
				PlayerPref_Encryption_Component.saltKeyStat = salt.Value;
				PlayerPref_Encryption_Component.vectorKeyStat = vector.Value;
				PlayerPref_Encryption_Component.hashLevelselect = "SHA256";
				
				encrypted = null; // Reset the string for GC/Mono
			
				// RC2 and Rijndael always get 128 bits. TripleDES gets 128 or 192. The remaining
				// options take 128, 192 or 256 bits from StrengthProfile.
				if(encryptionOption == encryptionOptions.RC2 || encryptionOption == encryptionOptions.Rijndael) 
				{ 
					PlayerPref_Encryption_Component.keysizeBitsSelect = 128;
				}
				else if(encryptionOption == encryptionOptions.TripleDES)
				{
					switch(StrengthProfileTDES)
					{
						case strengthProfileTDES.bits128:
						PlayerPref_Encryption_Component.keysizeBitsSelect = 128;
						break;
						
						case strengthProfileTDES.bits192:
						PlayerPref_Encryption_Component.keysizeBitsSelect = 192;
						break;
					}
				}
				else
				{
					switch(StrengthProfile)
					{
						case strengthProfile.bits128:
						PlayerPref_Encryption_Component.keysizeBitsSelect = 128;
						break;
						
						case strengthProfile.bits192:
						PlayerPref_Encryption_Component.keysizeBitsSelect = 192;
						break;
						
						case strengthProfile.bits256:
						PlayerPref_Encryption_Component.keysizeBitsSelect = 256;
						break;
					}
				}
				
				// Reports the chosen key size, for example 192 for TripleDES with bits192.
				StoreProfile.Value = PlayerPref_Encryption_Component.keysizeBitsSelect;
				
				if(encryptionOption == encryptionOptions.AES)
				{
					Encrypt_AES();
				}
				else if(encryptionOption == encryptionOptions.Rijndael)
				{
					Encrypt_Rijndael();
				}
				else if(encryptionOption == encryptionOptions.RC2)
				{
					Encrypt_RC2();
				}
				else if(encryptionOption == encryptionOptions.TripleDES)
				{
					Encrypt_TripleDES();
				}
				else if(encryptionOption == encryptionOptions.XOR)
				{
					XOREncrypt();
				}
				else if(encryptionOption == encryptionOptions.SimpleGibberish)
				{
					// Out-of-range keys, such as 1 or 32, are only logged, and
					// SimpleEncrypt_Action still runs with them.
					if(2 > simpleKey.Value || simpleKey.Value > 31)
					{
						Debug.LogError("Password key is too short or too long! Please change it.");
					}
					
					SimpleEncrypt_Action();
				}
			}





			// The action clears its keys after each run, and without everyFrame it finishes at once.
			// Loop keys are overwritten with "clear" before the array is dropped.
			encrypted = null;

			// Each loop key is overwritten with "clear" before the array is dropped. The static
			// password, salt and vector fields are then emptied and nulled.
			for (int i = 0; i < loopNum; i++)
			{
				looparray[i] = "clear";
			}

			looparray = null;
			encrypted = string.Empty;
			fsmpassword = string.Empty;
			encrypted = null; // Reset the string for GC/Mono
			fsmpassword = null; // Reset the string for GC/Mono
			PlayerPref_Encryption_Component.saltKeyStat = string.Empty;
			PlayerPref_Encryption_Component.vectorKeyStat = string.Empty;
			PlayerPref_Encryption_Component.saltKeyStat = null;
			PlayerPref_Encryption_Component.vectorKeyStat = null;
			if(!everyFrame)
			{
				Finish();
			}//End if(!everyFrame) 
		}//End	
		
		public override void OnUpdate()
		{
			// OnEnter has already wiped the keys, but they are wiped again here before the action
			// finishes.
			if(!everyFrame)
				{
					encrypted = null;

					for (int i = 0; i < loopNum; i++)
					{
						looparray[i] = "clear";
					}

					looparray = null;
					encrypted = string.Empty;
					fsmpassword = string.Empty;
					encrypted = null; // Reset the string for GC/Mono
					fsmpassword = null; // Reset the string for GC/Mono
					PlayerPref_Encryption_Component.saltKeyStat = string.Empty;
					PlayerPref_Encryption_Component.vectorKeyStat = string.Empty;
					PlayerPref_Encryption_Component.saltKeyStat = null;
					PlayerPref_Encryption_Component.vectorKeyStat = null;

					Finish();
				}
				else
				{
					// With everyFrame the string is encrypted again each frame.
					OnEnter();
				}
		}

		/// <summary>
		/// Chains the passes. For example, with loopNum 2 the text is encrypted with the primary
		/// key, then with looparray[0], then with looparray[1], and each pass takes the previous
		/// output. fsmpassword ends up holding the last loop key until OnEnter clears it.
		/// </summary>
		public void Encrypt_AES()
		{
			if(loopNum > 0)
			{
				string tempString = Power.Encyption.Security.Cryptography.Encrypt<AesManaged>(data, fsmpassword);
				for (int i = 0; i < loopNum; i++)
				{
					fsmpassword = looparray[i];
					tempString = Power.Encyption.Security.Cryptography.Encrypt<AesManaged>(tempString, fsmpassword);
				}

				storeResult.Value = tempString;
			}
			else
			{
				// Single pass with the primary key. Unlike the other Encrypt_ methods, this one
				// keeps the result in a local rather than the static encrypted field.
				string _encrypted = Power.Encyption.Security.Cryptography.Encrypt<AesManaged>(data, fsmpassword);
				storeResult.Value = _encrypted;
			}
		}//End

		/// <summary>
		/// Same chaining as Encrypt_AES, but with RijndaelManaged.
		/// </summary>
		public void Encrypt_Rijndael()
		{
			if(loopNum > 0)
			{
				string tempString = Power.Encyption.Security.Cryptography.Encrypt<RijndaelManaged>(data, fsmpassword);
				for (int i = 0; i < loopNum; i++)
				{
					fsmpassword = looparray[i];
					tempString =  Power.Encyption.Security.Cryptography.Encrypt<RijndaelManaged>(tempString, fsmpassword);
				}

				storeResult.Value = tempString;
			}
			else
			{
				encrypted =  Power.Encyption.Security.Cryptography.Encrypt<RijndaelManaged>(data, fsmpassword);
				storeResult.Value = encrypted;
			}
		}//End

		
		/// <summary>
		/// Same chaining as Encrypt_AES, but with RC2CryptoServiceProvider.
		/// </summary>
		public void Encrypt_RC2()
		{
			if(loopNum > 0)
			{
				string tempString =  Power.Encyption.Security.Cryptography.Encrypt<RC2CryptoServiceProvider>(data, fsmpassword);
				for (int i = 0; i < loopNum; i++)
				{
					fsmpassword = looparray[i];
					tempString =  Power.Encyption.Security.Cryptography.Encrypt<RC2CryptoServiceProvider>(tempString, fsmpassword);
				}

				storeResult.Value = tempString;
			}
			else
			{
				encrypted =  Power.Encyption.Security.Cryptography.Encrypt<RC2CryptoServiceProvider>(data, fsmpassword);
				storeResult.Value = encrypted;
			}
		}//End

		
		/// <summary>
		/// Same chaining as Encrypt_AES, but with TripleDESCryptoServiceProvider.
		/// </summary>
		public void Encrypt_TripleDES()
		{
			if(loopNum > 0)
			{
				string tempString =  Power.Encyption.Security.Cryptography.Encrypt<TripleDESCryptoServiceProvider>(data, fsmpassword);
				for (int i = 0; i < loopNum; i++)
				{
					fsmpassword = looparray[i];
					tempString =  Power.Encyption.Security.Cryptography.Encrypt<TripleDESCryptoServiceProvider>(tempString, fsmpassword);
				}

				storeResult.Value = tempString;
			}
			else
			{
				encrypted =  Power.Encyption.Security.Cryptography.Encrypt<TripleDESCryptoServiceProvider>(data, fsmpassword);
				storeResult.Value = encrypted;
			}
		}//End

		public void SimpleEncrypt()
		{
			string theEncryptedString = Simple.Encyption.Security.SimpleEncryption.EncryptSetString(data);
			storeResult.Value = theEncryptedString;
		}

		public void SimpleEncrypt_Action()
		{
			// Sets the shared static caesarKey on the component before encrypting, so the key
			// applies to every later user of that field.
			PlayerPref_Encryption_Component.caesarKey = simpleKey.Value;

			string theEncryptedString = Simple.Encyption.Security.SimpleEncryption.EncryptSetString(data);
			storeResult.Value = theEncryptedString;
		}

		public void XOREncrypt()
		{
			// Makes one XOR pass with the primary key. Loop keys are not applied here.
			string theEncryptedString = Simple.Encyption.Security.SimpleEncryption.XorEncrypt(data, fsmpassword);
			storeResult.Value = theEncryptedString;
		}





	}//End Class
}//End namespace
