/*
 * Round-trips values through the PlayMaker encryption actions: an encryption action writes one
 * ciphered value into PlayerPrefs under a key, and a decryption action set up the same way reads
 * it back into its typed value slots. The settings come either from the action's own password,
 * salt and vector, or, when pmManager is set, from the PlayerPref_Encryption_Component that
 * AddManager places in the scene. The key size that encryption writes to StoreProfile is handed to
 * decryption as uploadProfile. Run drives each action to completion, and the warnings that several
 * tests check are read from the console that EngineTest captures.
 */
using System;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;
using Cipher = HutongGames.PlayMaker.Actions.PM_EncryptionBaseAction.encryptionOptions;
using Variable = HutongGames.PlayMaker.Actions.PM_EncryptionBaseAction.variableOptions;

public class PlayerPrefsActionsTests : EngineTest
{
	private PlayerPref_Encryption_Component AddManager(int encryptionSelect)
	{
		// The object gets the name that the missing-manager warning uses, and the tests keep the
		// returned component so they can change its settings after values are stored.
		PlayerPref_Encryption_Component manager = new GameObject("PlaymakerPlayerPrefsManager").AddComponent<PlayerPref_Encryption_Component>();
		manager.encryptionSelect = encryptionSelect;
		manager.primaryKey = "manager key";
		manager.encryptionLoopSelect = 2;
		manager.LoopKey = new string[] { "loop one", "loop two" };
		manager.saltKey = "manager salt 16c";
		manager.vectorKey = "manager vector16";
		manager.keysizeBits = 128;
		manager.hashLevel = "SHA512";
		manager.simpleKey = 7;
		return manager;
	}

	// The fields as the inspector gives them, for one key.
	private static T Action<T>(bool pmManager, Cipher cipher, int profile, Variable variable, string key) where T : PM_EncryptionBaseAction, new()
	{
		T action = new T();
		// Reset comes first so every field not set below holds its default rather than anything
		// left over.
		action.Reset();
		action.pmManager = pmManager;
		action.encryptionOption = cipher;
		action.StrengthProfile = (PM_EncryptionBaseAction.strengthProfile)profile;
		// Math.Min folds profile 2 down to 1, so the AES 256-bit row still gets a TripleDES
		// profile of 1, while the TripleDES rows pass 0 and 1 as they are.
		action.StrengthProfileTDES = (PM_EncryptionBaseAction.strengthProfileTDES)Math.Min(profile, 1);
		action.password = new FsmString { Value = "own password" };
		action.salt = new FsmString { Value = "own salt 16 char" };
		action.vector = new FsmString { Value = "own vector 16 ch" };
		action.VariableOptions = variable;
		action.keys = new FsmString[] { new FsmString { Value = key } };
		action.values = new FsmString[] { new FsmString() };
		// These are the plain values that AssertReadBack later expects; the encryption action
		// reads only the array that matches VariableOptions.
		action.valuesString = new FsmString[] { new FsmString { Value = "plain text" } };
		action.valuesInt = new FsmInt[] { new FsmInt { Value = 1234 } };
		action.valuesFloat = new FsmFloat[] { new FsmFloat { Value = 2.5f } };
		action.variables = new FsmString[] { new FsmString { IsNone = true } };
		return action;
	}

	private static PlayerPrefsEncryption Encryption(bool pmManager, Cipher cipher, int profile, Variable variable, string key, int simpleKey = 5)
	{
		PlayerPrefsEncryption encryption = Action<PlayerPrefsEncryption>(pmManager, cipher, profile, variable, key);
		encryption.simpleKey = new FsmInt { Value = simpleKey };
		// StoreProfile starts empty so the test can read the key size the action writes, for
		// example 192 for AES at profile 1.
		encryption.StoreProfile = new FsmInt();
		return encryption;
	}

	// Own settings decrypt at 128 bits unless uploadProfile gives the size.
	private static PlayerPrefsDecryption Decryption(bool pmManager, Cipher cipher, Variable variable, string key, FsmInt uploadProfile, int simpleKey = 5)
	{
		PlayerPrefsDecryption decryption = Action<PlayerPrefsDecryption>(pmManager, cipher, 0, variable, key);
		// The expected values that Action filled in are cleared here, so a passing read-back
		// proves that the decryption wrote them.
		decryption.valuesString[0].Value = null;
		decryption.valuesInt[0].Value = 0;
		decryption.valuesFloat[0].Value = 0;
		decryption.simpleKey = new FsmInt { Value = simpleKey };
		decryption.tempString = new FsmString();
		// A null from the manager tests becomes an IsNone value; own-settings tests pass the
		// encryption's StoreProfile, for example 256 for AES at profile 2.
		decryption.uploadProfile = uploadProfile ?? new FsmInt { IsNone = true };
		return decryption;
	}

	/// <summary>
	/// Acts as an FSM state would: one OnEnter, then OnUpdate until Finished. An action that never
	/// sets Finished keeps this loop going.
	/// </summary>
	private static T Run<T>(T action) where T : FsmStateAction
	{
		action.OnEnter();
		while (!action.Finished)
		{
			action.OnUpdate();
		}
		return action;
	}

	private static void AssertReadBack(PlayerPrefsDecryption decryption, Variable variable)
	{
		// Only the slot for the chosen variable type is checked; the other two keep the zero or
		// null values the Decryption helper gave them.
		switch (variable)
		{
			case Variable.String:
				Assert.Equal("plain text", decryption.valuesString[0].Value);
				break;
			case Variable.Int:
				Assert.Equal(1234, decryption.valuesInt[0].Value);
				break;
			case Variable.Float:
				Assert.Equal(2.5f, decryption.valuesFloat[0].Value);
				break;
		}
	}

	/// <summary>
	/// Each row gives the cipher, the strength profile and the key size expected in StoreProfile;
	/// Rijndael and RC2 at profile 2, and XOR and SimpleGibberish at profile 0, all report 128.
	/// </summary>
	[Theory]
	[InlineData(Cipher.AES, 0, 128)]
	[InlineData(Cipher.AES, 1, 192)]
	[InlineData(Cipher.AES, 2, 256)]
	[InlineData(Cipher.Rijndael, 2, 128)]
	[InlineData(Cipher.RC2, 2, 128)]
	[InlineData(Cipher.TripleDES, 0, 128)]
	[InlineData(Cipher.TripleDES, 1, 192)]
	[InlineData(Cipher.XOR, 0, 128)]
	[InlineData(Cipher.SimpleGibberish, 0, 128)]
	public void OwnSettings_EncryptedValuesAreReadBack(Cipher cipher, int profile, int keySize)
	{
		foreach (Variable variable in Enum.GetValues<Variable>())
		{
			// The key joins cipher, profile and variable type, for example "own AES0String", so no
			// case reads a value that another case stored.
			string key = "own " + cipher + profile + variable;
			PlayerPrefsEncryption encryption = Run(Encryption(false, cipher, profile, variable, key));

			string stored = PlayerPrefs.GetString(key, null);
			Assert.Equal(stored, encryption.values[0].Value);
			// The stored text must contain none of the plain forms of the three values.
			Assert.DoesNotContain(new string[] { "plain text", "1234", "2.5" }, value => stored.Contains(value));
			Assert.Equal(keySize, encryption.StoreProfile.Value);

			AssertReadBack(Run(Decryption(false, cipher, variable, key, encryption.StoreProfile)), variable);
		}
		// No manager was added here, so the missing-manager warning is logged even though
		// pmManager is false.
		Assert.Contains("PlaymakerPlayerPrefsManager is missing", Output);
	}

	[Theory]
	[InlineData(2)]
	[InlineData(3)]
	[InlineData(4)]
	[InlineData(5)]
	[InlineData(6)]
	[InlineData(7)]
	public void ManagerSettings_LayeredValuesAreReadBack(int encryptionSelect)
	{
		// The manager stays in the scene for all three variable types, and for the wrong-key check
		// after them.
		PlayerPref_Encryption_Component manager = AddManager(encryptionSelect);
		foreach (Variable variable in Enum.GetValues<Variable>())
		{
			string key = "manager " + encryptionSelect + variable;
			Run(Encryption(true, Cipher.AES, 0, variable, key));
			Assert.NotEqual(string.Empty, PlayerPrefs.GetString(key, string.Empty));

			AssertReadBack(Run(Decryption(true, Cipher.AES, variable, key, null)), variable);
		}
		// With the manager fully set up, neither encryption nor decryption logs anything.
		Assert.Equal(string.Empty, Output);

		if (encryptionSelect <= 5)
		{
			// The stored text holds three layers: a wrong last loop key can't undo them.
			manager.LoopKey[1] = "another loop key";
			Assert.ThrowsAny<Exception>(() => Run(Decryption(true, Cipher.AES, Variable.String, "manager " + encryptionSelect + "String", null)));
		}
	}

	// The second run of each is every frame: it encrypts again on the next frame, and clears its
	// keys after each run.
	[Fact]
	public void BuildEncryptedString_StoredResultIsReadBack_WithManagerAndOwnSettings()
	{
		// The manager is present for all four runs, including the two own-settings runs where
		// pmManager is false.
		AddManager(2);
		foreach ((bool pmManager, bool everyFrame) in new (bool, bool)[] { (true, false), (true, true), (false, false), (false, true) })
		{
			BuildEncryptedString build = new BuildEncryptedString();
			build.Reset();
			build.pmManager = pmManager;
			build.everyFrame = everyFrame;
			build.encryptionOption = Cipher.AES;
			build.StrengthProfile = PM_EncryptionBaseAction.strengthProfile.bits256;
			build.password = new FsmString { Value = "own password" };
			build.salt = new FsmString { Value = "own salt 16 char" };
			build.vector = new FsmString { Value = "own vector 16 ch" };
			build.stringTxt = new FsmString { Value = "plain text" };
			build.storeResult = new FsmString();
			build.StoreProfile = new FsmInt();
			if (everyFrame)
			{
				build.OnEnter();
				// saltKeyStat is static on the component, so this checks the shared state right
				// after OnEnter.
				Assert.Null(PlayerPref_Encryption_Component.saltKeyStat);
				// Clearing the result means the assertions below pass only if OnUpdate encrypted
				// again.
				build.storeResult.Value = null;
				build.OnUpdate();
				// An everyFrame build never finishes, which is why Run, whose loop waits for
				// Finished, is used only for the single runs.
				Assert.False(build.Finished);
			}
			else
			{
				Run(build);
			}

			Assert.NotEqual("plain text", build.storeResult.Value);
			PlayerPrefs.SetString("built", build.storeResult.Value);
			// Manager runs decrypt with the manager's settings; own-settings runs pass the 256-bit
			// StoreProfile that the build wrote.
			AssertReadBack(Run(Decryption(pmManager, Cipher.AES, Variable.String, "built", pmManager ? null : build.StoreProfile)), Variable.String);
		}
	}

	[Fact]
	public void Md5SelectedInManager_IsRefusedWithALog()
	{
		// Selection 1 of the manager is the one the action refuses.
		AddManager(1);
		Run(Encryption(true, Cipher.AES, 0, Variable.String, "md5"));

		Assert.Contains("Md5 selected", Output);
		// The refusal leaves nothing under the key, so the default null comes back.
		Assert.Null(PlayerPrefs.GetString("md5", null));
	}

	[Fact]
	public void CaesarKeyOutsideTheRange_IsLoggedAndStillUsed()
	{
		// A Caesar key of 40 triggers the warning, yet the value is still stored and decrypts with
		// the same key.
		Run(Encryption(false, Cipher.SimpleGibberish, 0, Variable.String, "caesar", 40));

		Assert.Contains("Password key is too short or too long!", Output);
		AssertReadBack(Run(Decryption(false, Cipher.SimpleGibberish, Variable.String, "caesar", null, 40)), Variable.String);
	}

	[Fact]
	public void MoreValuesThanKeys_IsLogged()
	{
		PlayerPrefsEncryption encryption = Encryption(false, Cipher.AES, 0, Variable.Int, "counts");
		// Two int values against one key: the count warning is logged and a value is still stored
		// under that key.
		encryption.valuesInt = new FsmInt[] { new FsmInt(), new FsmInt() };
		Run(encryption);

		Assert.Contains("You have less keys than values. Not good!", Output);
		Assert.NotNull(PlayerPrefs.GetString("counts", null));
	}

	[Fact]
	public void DecryptionWithOtherValueCountThanKeys_IsLoggedAndLeavesTheValues()
	{
		Run(Encryption(false, Cipher.AES, 0, Variable.String, "mismatch"));
		PlayerPrefsDecryption decryption = Decryption(false, Cipher.AES, Variable.String, "mismatch", null);
		// Two string slots against one key make the decryption log and skip, so slot 0 keeps the
		// null the helper gave it.
		decryption.valuesString = new FsmString[] { new FsmString(), new FsmString() };
		Run(decryption);

		Assert.Contains("Please set 'keys' index = 'Values String' index.", Output);
		Assert.Null(decryption.valuesString[0].Value);
	}
}
