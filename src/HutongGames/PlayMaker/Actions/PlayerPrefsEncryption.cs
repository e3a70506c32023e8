/*
 * Encrypts a set of PlayerPrefs entries from a PlayMaker state. For each key, the matching int,
 * float or string value is turned into text, encrypted, written back into the values array and
 * saved with PlayerPrefs.SetString under that key. OnEnter takes its settings either from the
 * PlaymakerPlayerPrefsManager scene object's PlayerPref_Encryption_Component or from the action's
 * own fields, and writes shared static settings on that component. It then dispatches to
 * Encrypt_Run, XOREncrypt or SimpleEncrypt; Encrypt_Run picks its cipher by encryptPath, which
 * OnEnter sets first. After each run the key material is cleared, and OnUpdate either finishes or
 * reruns OnEnter every frame.
 */
using System;
using UnityEngine;
using System.Security.Cryptography;
using System.Linq;
using Power.Encyption.Security;
using Simple.Encyption.Security;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// Holds the inspector settings shared by encryption actions: the cipher choice, key-size
	/// profiles, the password, salt and vector strings, and the parallel key and value arrays that
	/// the derived action indexes by the same position.
	/// </summary>
	public abstract class PM_EncryptionBaseAction : FsmStateAction
	{

		/// <summary>
		/// When true, the cipher, primary key and loop keys come from the scene's manager
		/// component, and encryptionOption, the strength profiles and simpleKey are not used to
		/// encrypt.
		/// </summary>
		[RequiredField]
		[Tooltip("Use Playmaker PlayerPrefs Manager settings")]
		public bool pmManager;

		[Tooltip("Select type of encryption")]
		public encryptionOptions encryptionOption;

		[Tooltip("Auto encryption setup. bits128 is faster and bits256 is slower but the encryption is 'better'.")]
		public strengthProfile StrengthProfile;

		[Tooltip("Auto encryption setup. bits128 or bits192 available only.")]
		public strengthProfileTDES StrengthProfileTDES;

		[Tooltip("Auto encryption setup. bits128 available only.")]
		public strengthProfile128 StrengthProfile128;

		[UIHint(UIHint.FsmString)]
		[Tooltip("Password -  When auto generated, limited to 32 characters. When manually inputted, unlimited until you crash.Case sensitive key.")]
		public FsmString password;
		[UIHint(UIHint.FsmString)]
		[Tooltip("Salt -  16 or 24 or 32 characters.Case sensitive key.")]
		public FsmString salt;
		[UIHint(UIHint.FsmString)]
		[Tooltip("Vector -  16 or 24 or 32 characters.Case sensitive key.")]
		public FsmString vector;

		[Tooltip("Measure time to complete action. Tool for large data encrypting - Result in console")]
		public bool timeDebug;

		[RequiredField]
		[Tooltip("What type of variable?")]
		public variableOptions VariableOptions;

		/// <summary>
		/// Each keys[j] names a PlayerPrefs entry. The derived action reads valuesString, valuesInt
		/// or valuesFloat at the same index j, so the chosen array needs at least keys.Length
		/// entries, and values receives the ciphertext at j.
		/// </summary>
		[Tooltip("Case sensitive key.")]
		public FsmString[] keys;

		public FsmString[] values;

		public FsmInt[] valuesInt;

		public FsmFloat[] valuesFloat;

		public FsmString[] valuesString;

		public FsmString[] variables;

		/// <summary>
		/// Selects which array supplies the plaintext: Float and Int values are turned into text
		/// with Convert.ToString, and String values are used as they are.
		/// </summary>
		public enum variableOptions
		{
			Float,
			Int,
			String,
		};

		public enum encryptionOptions
		{
			AES,
			Rijndael,
			RC2,
			TripleDES,
			XOR,
			SimpleGibberish,
		};


		public enum strengthProfile
		{
			bits128,
			bits192,
			bits256,
		};

		public enum strengthProfile128
		{
			bits128,
		};

		public enum strengthProfileTDES
		{
			bits128,
			bits192,
		};

	}



	[ActionCategory("PlayerPrefs Encryption")]
	[Tooltip("Builds an Encrypted PlayerPref String or Int or Float.")]
	public class PlayerPrefsEncryption : PM_EncryptionBaseAction
	{

		[Tooltip("Strings to encrypt.")]
		public FsmString stringTxt;
		
		/// <summary>
		/// Static, so shared by every instance of this action; each encrypt loop sets data again
		/// for every key before using it.
		/// </summary>
		private static string data;
		private static int dataInt;
		private static float dataFloat;

		/// <summary>
		/// Static primary key for the current run, set in OnEnter and nulled again at its end.
		/// </summary>
		private static string fsmpassword;
		private string datax;
		private static string encrypted;

		private int encryptionSelectSwitch;

		[UIHint(UIHint.Variable)]
		[Tooltip("Store the final String in a variable.")]
		public FsmString storeResult;

		[Tooltip("Repeat every frame while the state is active.")]
		public bool everyFrame;

		private string result;

		public FsmInt simpleKey;

		[UIHint(UIHint.Variable)]
		[Tooltip("Store the generated password field into a string.")]
		public FsmString storePasswordResult;

		[UIHint(UIHint.Variable)]
		[Tooltip("Store the generated salt field into a string.")]
		public FsmString storeSaltResult;

		[UIHint(UIHint.Variable)]
		[Tooltip("Store the generated vector field into a string.")]
		public FsmString storeVectorResult;

		[UIHint(UIHint.Variable)]
		public FsmInt StoreProfile;

		/// <summary>
		/// The number of extra encryption passes and their keys, both taken from the manager;
		/// without the manager loopNum stays 0, which selects the single Encryptz path in
		/// Encrypt_Run.
		/// </summary>
		private int loopNum;
		private string[] looparray;

		private System.Diagnostics.Stopwatch stopwatch;
		private long ticks;
		private int encryptPath;//pass encryption type to be checked when loop is running

		/// <summary>
		/// Counters for the key/value length check in OnEnter, set back to 0 after each check so
		/// that a rerun starts from zero.
		/// </summary>
		private int a;
		private int b;
		private int c;
		private int d;

		private string fsmTemppassword;

		/// <summary>
		/// Restores the inspector defaults, with manager mode on and one-element key and value
		/// arrays. It also clears the static data and encrypted fields, which affects every
		/// instance.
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

			keys = new FsmString[1];
			values = new FsmString[1];
			valuesInt = new FsmInt[1];
			valuesFloat = new FsmFloat[1];

			encryptPath = 0;

		}
		
		public override void OnEnter()
		{

			// Without the manager, the manager branch can't read its settings, so the action
			// finishes without encrypting; with its own settings it only logs.
			GameObject I = GameObject.Find("PlaymakerPlayerPrefsManager");		
			if (I == null)
			{
				Debug.LogError("PlaymakerPlayerPrefsManager is missing from the scene!");
				if (pmManager == true)
				{
					Finish();
					return;
				}
			}	

			// The static settings are blanked before either branch writes them, so both branches
			// start from empty values.
			PlayerPref_Encryption_Component.hashLevelselect = string.Empty;
			PlayerPref_Encryption_Component.saltKeyStat = string.Empty;
			PlayerPref_Encryption_Component.vectorKeyStat = string.Empty;

			// These copy the action's own password, salt and vector fields even in manager mode;
			// the manager's keys are not stored here.
			if (storePasswordResult != null)
			{
				storePasswordResult.Value = password.Value;
			}
			if (storeSaltResult != null)
			{
				storeSaltResult.Value = salt.Value;
			}
			if (storeVectorResult != null)
			{
				storeVectorResult.Value = vector.Value;
			}

			if (pmManager == true)
			{
				// encryptionSelect drives the dispatch below: 2 to 5 map to encryptPath 1 to 4, 6
				// calls SimpleEncrypt, 7 calls XOREncrypt, 1 only logs an error, and any other
				// value encrypts nothing.
				encryptionSelectSwitch = I.GetComponent<PlayerPref_Encryption_Component>().encryptionSelect;
				fsmpassword = I.GetComponent<PlayerPref_Encryption_Component>().primaryKey;

				loopNum = I.GetComponent<PlayerPref_Encryption_Component>().encryptionLoopSelect;

				looparray = new string[loopNum];
		
				// LoopKey must hold at least loopNum entries, otherwise Array.Copy throws. Because
				// this is a separate array, the cleanup can overwrite looparray entries without
				// changing the manager's LoopKey array.
				Array.Copy(I.GetComponent<PlayerPref_Encryption_Component>().LoopKey, looparray, loopNum);	
				I.GetComponent<PlayerPref_Encryption_Component>().PM_manager_action();
			}
			else
			{
				fsmpassword = password.Value;
				PlayerPref_Encryption_Component.saltKeyStat = salt.Value;
				PlayerPref_Encryption_Component.vectorKeyStat = vector.Value;
				encrypted = string.Empty;

				// With no loop passes, Encrypt_Run takes the single Encryptz branch.
				loopNum = 0;
				PlayerPref_Encryption_Component.hashLevelselect = "SHA256";

				// RC2 and Rijndael are fixed at 128 bits, and TripleDES uses its own two-value
				// profile. AES, XOR and SimpleGibberish use StrengthProfile: for example, AES with
				// bits256 gives 256, which StoreProfile then receives.
				if (encryptionOption == encryptionOptions.RC2 || encryptionOption == encryptionOptions.Rijndael)
				{
					PlayerPref_Encryption_Component.keysizeBitsSelect = 128;
				}
				else if (encryptionOption == encryptionOptions.TripleDES)
				{
					switch (StrengthProfileTDES)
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

					switch (StrengthProfile)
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
				StoreProfile.Value = PlayerPref_Encryption_Component.keysizeBitsSelect;

				if (storePasswordResult != null)
				{
					storePasswordResult.Value = password.Value;
				}
				if (storeSaltResult != null)
				{
					storeSaltResult.Value = salt.Value;
				}
				if (storeVectorResult != null)
				{
					storeVectorResult.Value = vector.Value;
				}
			}

			// Dispatch runs only after the settings are written, because the encrypt methods read
			// fsmpassword, loopNum and looparray set above.
			if (pmManager == true)
			{
				if (encryptionSelectSwitch == 1)
				{
					Debug.LogError("Md5 selected in PlaymakerPlayerPrefsManager. Please uncheck to use this action.");

				}
				else if (encryptionSelectSwitch == 2)
				{
					encryptPath = 1;
					Encrypt_Run();
				}
				else if (encryptionSelectSwitch == 3)
				{
					encryptPath = 2;
					Encrypt_Run();
				}
				else if (encryptionSelectSwitch == 4)
				{
					encryptPath = 3;
					Encrypt_Run();
				}
				else if (encryptionSelectSwitch == 5)
				{
					encryptPath = 4;
					Encrypt_Run();
				}
				else if (encryptionSelectSwitch == 7)
				{
					XOREncrypt();
				}
				else if (encryptionSelectSwitch == 6)
				{
					SimpleEncrypt();
				}

			}
			else
			{
				// encryptionSelectSwitch is assigned only in manager mode, so here it holds what
				// an earlier manager run left, or 0 after Reset.
				if (encryptionSelectSwitch == 1)
				{
					Debug.LogError("Md5 selected in PlaymakerPlayerPrefsManager. Please uncheck to use this action.");
				}
				else
				{

					if (encryptionOption == encryptionOptions.AES)
					{


						encryptPath = 1;
						Encrypt_Run();
						
					}
					else if (encryptionOption == encryptionOptions.Rijndael)
					{
						encryptPath = 2;
						Encrypt_Run();
						
						
					}
					else if (encryptionOption == encryptionOptions.RC2)
					{
						encryptPath = 3;
						Encrypt_Run();
						
					}
					else if (encryptionOption == encryptionOptions.TripleDES)
					{
						encryptPath = 4;
						Encrypt_Run();
						
					}

					
					else if (encryptionOption == encryptionOptions.XOR)
					{
						XOREncrypt();
						
					}
					else if (encryptionOption == encryptionOptions.SimpleGibberish || encryptionSelectSwitch == 6)
					{

						// The range check only logs: with simpleKey 1 or 32 the error appears and
						// SimpleEncrypt still runs with that key.
						if (2 > simpleKey.Value || simpleKey.Value > 31)
						{
							Debug.LogError("Password key is too short or too long! Please change it.");
						}

						SimpleEncrypt();
					}

				}
			}

			// a ends up equal to keys.Length; b, c and d likewise equal the length of values,
			// valuesInt or valuesFloat, so each case compares two array lengths, e.g. 3 keys and 4
			// values logs the error.
			for (int i = 0; i < keys.Length; i++)
			{
				a++;
			}

			// test keys and values are the same
			switch (VariableOptions)
			{
			case variableOptions.String:
				
				for (int i = 0; i < values.Length; i++)
				{
					b++;
				}

				if ( b > a)
				{
					Debug.LogError("You have less keys than values. Not good!");
				}
				
				break;
				
				case variableOptions.Int:
				
				for (int i = 0; i < valuesInt.Length; i++)
				{
					c++;
				}
				
				if ( c > a)
				{
					Debug.LogError("You have less keys than values. Not good!");
				}
				break;
				
				case variableOptions.Float:
				
				for (int i = 0; i < valuesFloat.Length; i++)
				{
					d++;
				}
				
				if ( d > a)
				{
					Debug.LogError("You have less keys than values. Not good!");
				}
				break;
				
			}

			a = 0;
			b = 0;
			c = 0;
			d = 0;

			// Key material is cleared from the static and instance fields after each run; with
			// everyFrame off the action then finishes, with it on OnUpdate encrypts again.
			encrypted = null;
			for (int i = 0; i < loopNum; i++)
			{
				looparray[i] = "clear";
			}
			looparray = null;
			encrypted = string.Empty;
			fsmpassword = string.Empty;
			fsmTemppassword = string.Empty;

			encrypted = null;
			fsmpassword = null;
			fsmTemppassword = null;

			PlayerPref_Encryption_Component.saltKeyStat = string.Empty;
			PlayerPref_Encryption_Component.vectorKeyStat = string.Empty;

			PlayerPref_Encryption_Component.saltKeyStat = null;
			PlayerPref_Encryption_Component.vectorKeyStat = null;

			if (everyFrame == false)
			{
				Finish();
			}

		}

		/// <summary>
		/// With everyFrame on, each frame repeats all of OnEnter, including the GameObject.Find
		/// lookup, the settings setup and the writing of every key. With it off, the key material
		/// is cleared once more and the action finishes.
		/// </summary>
		public override void OnUpdate()
		{

			if (everyFrame == false)
			{

				encrypted = null;
				for (int i = 0; i < loopNum; i++)
				{
					looparray[i] = "clear";
				}
				looparray = null;
				encrypted = string.Empty;
				fsmpassword = string.Empty;
				fsmTemppassword = string.Empty;

				encrypted = null;
				fsmpassword = null;
				fsmTemppassword = null;

				PlayerPref_Encryption_Component.saltKeyStat = string.Empty;
				PlayerPref_Encryption_Component.vectorKeyStat = string.Empty;

				PlayerPref_Encryption_Component.saltKeyStat = null;
				PlayerPref_Encryption_Component.vectorKeyStat = null;

				encrypted = string.Empty;

				Finish();
			}
			else
			{
				OnEnter();
			}

		}

		/// <summary>
		/// Encrypts each key's value with the cipher chosen by encryptPath, which must be 1 to 4
		/// before the call, using fsmpassword as the first key. The selected value array and values
		/// need an entry for every index of keys, otherwise indexing throws.
		/// </summary>
		public void Encrypt_Run()
		{

			for (int j = 0; j < keys.Length; j++)
			{

				// Whichever way this test goes, the switch below replaces data for each of the
				// three variable options.
				if (!keys[j].IsNone || !keys[j].Value.Equals(string.Empty))
				{
					data = string.Empty;
				}
				
				switch (VariableOptions)
				{
				case variableOptions.String:
					
					data = valuesString[j].Value;
					
					break;
					
				case variableOptions.Int:
					
					dataInt = valuesInt[j].Value;
					data = Convert.ToString(dataInt);
					
					break;
					
				case variableOptions.Float:
					
					dataFloat = valuesFloat[j].Value;
					// Convert.ToString uses the current culture, so 1.5f becomes "1,5" where the
					// comma is the decimal separator.
					data = Convert.ToString(dataFloat);
					
					break;
				}


				// With loop keys, the value gets one pass with the primary key and then one pass
				// per loop key over the previous ciphertext. For example, loopNum 2 gives
				// Encrypt(Encrypt(Encrypt(data, primary), k0), k1).
				if (loopNum > 0)
				{
				
					switch (encryptPath)
					{
					case 1:
						encrypted = Cryptography.Encrypt<AesManaged>(data, fsmpassword);
						break;
					case 2:
						encrypted = Cryptography.Encrypt<RijndaelManaged>(data, fsmpassword);
						break;
					case 3:
						encrypted = Cryptography.Encrypt<RC2CryptoServiceProvider>(data, fsmpassword);
						break;
					case 4:
						encrypted = Cryptography.Encrypt<TripleDESCryptoServiceProvider>(data, fsmpassword);
						break;
					}

				
				
					for (int loop = 0; loop < loopNum; loop++)
					{
					
						fsmTemppassword = looparray[loop];
					
						switch (encryptPath)
						{
						case 1:
							encrypted = Cryptography.Encrypt<AesManaged>(encrypted, fsmTemppassword);
							break;
						case 2:
							encrypted = Cryptography.Encrypt<RijndaelManaged>(encrypted, fsmTemppassword);
							break;
						case 3:
							encrypted = Cryptography.Encrypt<RC2CryptoServiceProvider>(encrypted, fsmTemppassword);
							break;
						case 4:
							encrypted = Cryptography.Encrypt<TripleDESCryptoServiceProvider>(encrypted, fsmTemppassword);
							break;
						}
					}

					values[j].Value = encrypted;

				
					// The ciphertext is written to values[j] first; PlayerPrefs then stores it
					// under keys[j], also when values[j] is None.
					PlayerPrefs.SetString(keys[j].Value, encrypted);
				}
				else
				{

					// Without loop keys, a single Encryptz pass with the primary key is made; the
					// write to values[j] after the switch repeats the one inside each case.
					switch (encryptPath)
					{
					case 1:
						encrypted = Cryptography.Encryptz<AesManaged>(data, fsmpassword);
						values[j].Value = encrypted;
						break;
					case 2:
						encrypted = Cryptography.Encryptz<RijndaelManaged>(data, fsmpassword);
						values[j].Value = encrypted;
						break;
					case 3:
						encrypted = Cryptography.Encryptz<RC2CryptoServiceProvider>(data, fsmpassword);
						values[j].Value = encrypted;
						break;
					case 4:
						encrypted = Cryptography.Encryptz<TripleDESCryptoServiceProvider>(data, fsmpassword);
						values[j].Value = encrypted;
						break;
					}

					
					values[j].Value = encrypted;
					
					
					PlayerPrefs.SetString(keys[j].Value, encrypted);

				}

			}
		}

		/// <summary>
		/// Encrypts each value with SimpleEncryption.EncryptSetString, which takes no key argument.
		/// Outside manager mode the static caesarKey is set from simpleKey before the loop, so
		/// every key in this run sees the same value.
		/// </summary>
		public void SimpleEncrypt()
		{
	
			if (pmManager == false)
			{
				PlayerPref_Encryption_Component.caesarKey = simpleKey.Value;
			}

			for (int j = 0; j < keys.Length; j++)
			{
			
				if (!keys[j].IsNone || !keys[j].Value.Equals(string.Empty))
				{
					data = string.Empty;
				}
				
				switch (VariableOptions)
				{
				case variableOptions.String:
					
					data = valuesString[j].Value;
					
					break;
					
				case variableOptions.Int:
					
					dataInt = valuesInt[j].Value;
					data = Convert.ToString(dataInt);
					
					break;
					
				case variableOptions.Float:
					
					dataFloat = valuesFloat[j].Value;
					data = Convert.ToString(dataFloat);
					
					break;
				}

			
				string sEncrypted = SimpleEncryption.EncryptSetString(data);

				values[j].Value = sEncrypted;
				
			
				PlayerPrefs.SetString(keys[j].Value, sEncrypted);
			}

		}

		/// <summary>
		/// Follows the same per-key flow as Encrypt_Run without extra passes, using fsmpassword as
		/// the XOR key; OnEnter sets it from the manager's primaryKey or from the password field.
		/// </summary>
		public void XOREncrypt()
		{
			
			for (int j = 0; j < keys.Length; j++)
			{
				
				if (!keys[j].IsNone || !keys[j].Value.Equals(string.Empty))
				{
					data = string.Empty;
				}
				
				switch (VariableOptions)
				{
				case variableOptions.String:
					
					data = valuesString[j].Value;
					
					break;
					
				case variableOptions.Int:
					
					dataInt = valuesInt[j].Value;
					data = Convert.ToString(dataInt);
					
					break;
					
				case variableOptions.Float:
					
					dataFloat = valuesFloat[j].Value;
					data = Convert.ToString(dataFloat);
					
					break;
				}
				
				
				string sEncrypted = SimpleEncryption.XorEncrypt(data, fsmpassword);
				
				values[j].Value = sEncrypted;

				
				PlayerPrefs.SetString(keys[j].Value, sEncrypted);
			}
			
		}

	}

	
}
