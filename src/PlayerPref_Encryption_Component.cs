using UnityEngine;

/// <summary>
/// The settings of the scene's "PlaymakerPlayerPrefsManager". The static fields are the settings that
/// the ciphers read; the actions set them from their own fields, or from this manager through
/// PM_manager_action.
/// </summary>
public class PlayerPref_Encryption_Component : MonoBehaviour
{
	// 1 Md5, 2 AES, 3 Rijndael, 4 RC2, 5 TripleDES, 6 simple Caesar cipher, 7 XOR.
	public int encryptionSelect;
	public string primaryKey;

	// How many of the loop keys layer the encryption.
	public int encryptionLoopSelect;
	public string[] LoopKey;

	public string saltKey;
	public string vectorKey;
	public int keysizeBits;
	public string hashLevel;
	public int simpleKey;

	public static string hashLevelselect;
	public static string saltKeyStat;
	public static string vectorKeyStat;
	public static int keysizeBitsSelect;
	public static int caesarKey;

	public void PM_manager_action()
	{
		hashLevelselect = hashLevel;
		saltKeyStat = saltKey;
		vectorKeyStat = vectorKey;
		keysizeBitsSelect = keysizeBits;
		caesarKey = simpleKey;
	}
}
