/*
 * Reads encrypted values stored in PlayerPrefs under each entry of keys, decrypts them and writes
 * the plain results into string, int or float FSM variables, as chosen by VariableOptions. OnEnter
 * first clears the static key fields on PlayerPref_Encryption_Component. It then takes the
 * algorithm, main password and loop keys either from the PlaymakerPlayerPrefsManager object in the
 * scene (when pmManager is set) or from the action's own fields, and dispatches to Encrypt_Run,
 * XOREncrypt or SimpleEncrypt. Encrypt_Run peels off layers by decrypting with the loop keys from
 * last to first and then with the main password, passing each result on through the decrypted
 * field. When not repeating, OnEnter wipes the loop keys and temporary text and finishes; with
 * everyFrame set, OnUpdate reruns OnEnter each frame.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;
using Power.Encyption.Security;
using Simple.Encyption.Security;

namespace HutongGames.PlayMaker.Actions
{
    /// <summary>
    /// Action class shown in PlayMaker's action browser under the "PlayerPrefs Encryption"
    /// category; keys, values and the algorithm options come from PM_EncryptionBaseAction.
    /// </summary>
    [Tooltip("Decryptes PlayerPref String or Int or Float.")]
    [ActionCategoryAttribute("PlayerPrefs Encryption")]
    public class PlayerPrefsDecryption : PM_EncryptionBaseAction
    {
        [Tooltip("Strings to encrypt.")]
        public FsmString stringTxt;

        /// <summary>
        /// Static, so the last text read from PlayerPrefs is shared by every instance of this
        /// action, and Reset clears it for all of them.
        /// </summary>
        private static string data;
        private static int dataInt;
        private static float dataFloat;
        /// <summary>
        /// Main password for the single-pass decryption, the last loop round and XOR. It is static
        /// and is assigned again on every OnEnter, from the manager or from the password field.
        /// </summary>
        private static string fsmpassword;
        private string datax;
        /// <summary>
        /// Algorithm code read from the manager: 1 Md5 (rejected), 2 AES, 3 Rijndael, 4 RC2, 5
        /// TripleDES, 6 simple cipher, 7 XOR. Reset sets it to 0, which matches none of them.
        /// </summary>
        private int encryptionSelectSwitch;

        /// <summary>
        /// Holds decrypted text just before it is parsed into an int or float, and is emptied when
        /// the action finishes.
        /// </summary>
        public FsmString tempString;

        [Tooltip("Store the final String in a variable.")]
        [UIHint(UIHint.Variable)]
        public FsmString storeResult;

        [Tooltip("Repeat every frame while the state is active.")]
        public bool everyFrame;

        private string result;

        /// <summary>
        /// Outside manager mode this becomes PlayerPref_Encryption_Component.caesarKey for
        /// SimpleEncrypt; OnEnter logs an error when it is outside 2..31 but still runs the
        /// decryption.
        /// </summary>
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

        // This will not be seen in the inspector.
        // Used with the loop to make sure all data gets stored.
        private int loopNum;
        /// <summary>
        /// Copy of the first loopNum entries of the manager's LoopKey. Encrypt_Run reads it from
        /// the highest index down, and OnEnter overwrites every entry with "clear" before dropping
        /// it.
        /// </summary>
        private string[] looparray;

        // Measuring time
        private System.Diagnostics.Stopwatch stopwatch;
        private long ticks;

        // Used to create Algorithm encryption path.
        // 1 AES, 2 Rijndael, 3 RC2, 4 Triple DES.
        private int encryptPath;
        /// <summary>
        /// a to d are counters used only by the length check in OnEnter: a counts keys and b, c, d
        /// count the string, int and float value arrays.
        /// </summary>
        private int a;
        private int b;
        private int c;
        private int d;

        // Used to upload size in 32, 64 bits on the fly.
        [UIHint(UIHint.Variable)]
        public FsmInt uploadProfile;
        /// <summary>
        /// Loop key used in the current decryption round; the final round uses fsmpassword instead.
        /// </summary>
        private string fsmTemppassword;

        /// <summary>
        /// Carries the text between rounds, since each round decrypts the previous round's output.
        /// </summary>
        public string decrypted;

        private int nbA;

        /// <summary>
        /// Restores inspector defaults: pmManager on, so the scene manager supplies the settings,
        /// and one-element key and value arrays.
        /// </summary>
        public override void Reset()
        {
            stringTxt = null;
            storeResult = null;
            everyFrame = false;
            pmManager = true;
            data = null;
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

        /// <summary>
        /// Settings are gathered first, then one decryption path runs, then array lengths are
        /// checked, and finally the action cleans up unless everyFrame is set.
        /// </summary>
        public override void OnEnter()
        {
            // This resets static variables in PlayMaker exported at runtime projects.
            PlayerPref_Encryption_Component.hashLevelselect = string.Empty;
            // Cleared before every run so that salt and vector values from an earlier run in
            // non-manager mode are not reused.
            PlayerPref_Encryption_Component.saltKeyStat = string.Empty;
            PlayerPref_Encryption_Component.vectorKeyStat = string.Empty;

            // Find PlaymakerPlayerPrefsManager.
            GameObject PMObject = GameObject.Find("PlaymakerPlayerPrefsManager");

            // This action can not run if the Manager is missing from the scene.
            // Make it easier to find the Manager with debug report!
            if (PMObject == null)
            { Debug.LogError("PlaymakerPlayerPrefsManager is missing from the scene!"); }
            // Without it, the manager's settings can't be read: the action finishes at once.
            if (pmManager && PMObject == null)
            {
                Finish();
                return;
            }

            if (pmManager)
            {
                // Each GetComponent call here expects the manager object to carry a
                // PlayerPref_Encryption_Component.
                encryptionSelectSwitch = PMObject.GetComponent<PlayerPref_Encryption_Component>().encryptionSelect;
                fsmpassword = PMObject.GetComponent<PlayerPref_Encryption_Component>().primaryKey;

                // Used with the encryption loop.
                loopNum = PMObject.GetComponent<PlayerPref_Encryption_Component>().encryptionLoopSelect;
                // Create an array to track our random values.
                looparray = new string[loopNum];
                // Transfer the random loop values.
                System.Array.Copy(PMObject.GetComponent<PlayerPref_Encryption_Component>().LoopKey, looparray, loopNum);

                // Called after the settings have been copied out and before any decryption path
                // runs.
                PMObject.GetComponent<PlayerPref_Encryption_Component>().PM_manager_action();
            }
            else
            {
                // Without the manager, the password comes from the action's own field, and loopNum
                // is 0, so Encrypt_Run always takes its single-pass branch.
                fsmpassword = password.Value;

                // Used with the "simple encryption" algorithm.
                decrypted = string.Empty;

                // Used with the encryption loop.
                loopNum = 0;
                // In non-manager mode the hash level is fixed to SHA256.
                PlayerPref_Encryption_Component.hashLevelselect = "SHA256";

                // This sets the system to know what keysize select to use.
                if (encryptionOption == encryptionOptions.RC2 ||
                    encryptionOption == encryptionOptions.Rijndael)
                {
                    PlayerPref_Encryption_Component.keysizeBitsSelect = 128; // Selects 128 for both RC2 and Rijndael.
                }
                else if (encryptionOption == encryptionOptions.TripleDES)
                {
                    // TripleDES has its own profile with only 128 and 192 bits.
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
                    // AES uses the general profile; for example, bits256 sets keysizeBitsSelect to
                    // 256.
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

                // Use the key size given in uploadProfile instead.
                if (!uploadProfile.IsNone)
                {
                    // A set uploadProfile wins over both profiles; for example, a value of 192
                    // replaces the 256 chosen above.
                    PlayerPref_Encryption_Component.keysizeBitsSelect = uploadProfile.Value;
                }
            }
            // -----------------------------------------------------------------
            #region //PM_ManagerControl
            // All the encryption paths.
            // 1 = AesManaged, 2 = RijndaelManaged, 3 = RC2, 4 = TripleDES (Triple DES).
            if (pmManager)
            {
                // Manager codes map onto encryptPath: 2 becomes 1 (AES), 3 becomes 2 (Rijndael), 4
                // becomes 3 (RC2), and 5 becomes 4 (TripleDES). Any other value outside 1, 6 and 7
                // runs no path, so nothing is read.
                if (encryptionSelectSwitch == 1)
                {// Md5 path.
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
                {// XOR path.
                    XOREncrypt();
                }
                else if (encryptionSelectSwitch == 6)
                {// Simple caesarcipher (Gibberish appender) path.
                    SimpleEncrypt();
                }
            }
            else
            {
                // This Md5 test still reads encryptionSelectSwitch, which is not assigned in this
                // branch.
                if (encryptionSelectSwitch == 1)
                {// Md5 path.
                    Debug.LogError("Md5 selected in PlaymakerPlayerPrefsManager. Please uncheck to use this action.");
                }
                else if (encryptionOption == encryptionOptions.AES)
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
                {// XOR path.
                    XOREncrypt();
                }
                else if (encryptionOption == encryptionOptions.SimpleGibberish ||
                         encryptionSelectSwitch == 6)
                {// Simple caesarcipher (Gibberish appender) path.
                    // Only a logged warning: a key outside 2..31 does not stop SimpleEncrypt from
                    // running.
                    if ((2 > simpleKey.Value) || (simpleKey.Value > 31))
                    { Debug.LogError("Password key is too short or too long! Please change it."); }
                    SimpleEncrypt();
                }
            }
            #endregion//PM_ManagerControl
            // -----------------------------------------------------------------
            #region //Debug_Controls
            // Error control setup.
            for (int i = 0; i < keys.Length; i++)
            { a++; }
            // Runs after decryption and only logs. It compares the number of keys (a) with the
            // length of the value array that matches VariableOptions.
            switch (VariableOptions)
            {
                case variableOptions.String:
                    for (int i = 0; i < values.Length; i++)
                    { b++; }
                    if (b > a)
                    { Debug.LogError("You have less keys than values. Not good!"); }
                    break;
                case variableOptions.Int:
                    for (int i = 0; i < valuesInt.Length; i++)
                    { c++; }
                    if (c > a)
                    { Debug.LogError("You have less keys than values. Not good!"); }
                    break;
                case variableOptions.Float:
                    for (int i = 0; i < valuesFloat.Length; i++)
                    { d++; }
                    if (d > a)
                    { Debug.LogError("You have less keys than values. Not good!"); }
                    break;
            }
            // Zeroing the counters matters when everyFrame reruns OnEnter; otherwise b, c and d
            // would grow each frame and the check would report a mismatch that does not exist.
            a = 0;
            b = 0;
            c = 0;
            d = 0;

            // Runback control.
            if (!everyFrame)
            {
                // Loop keys are overwritten before the array is dropped, and tempString and
                // decrypted are emptied, so no key or plain text stays in these fields after the
                // action finishes.
                for (int i = 0; i < loopNum; i++)
                { looparray[i] = "clear"; }
                looparray = null;
                tempString.Value = string.Empty;
                decrypted = string.Empty;
                Finish();
            }
        }
        #endregion//Debug_Controls
        // -----------------------------------------------------------------
        public override void OnUpdate()
        {
            // With everyFrame off this repeats OnEnter's clean-up; with it on, the whole OnEnter
            // sequence, including the manager lookup, runs again each frame.
            if (!everyFrame)
            {
                for (int i = 0; i < loopNum; i++)
                { looparray[i] = "clear"; }
                looparray = null;
                tempString.Value = string.Empty;
                decrypted = string.Empty;
                Finish();
            }
            else
            {
                // Every frame: decrypt again.
                OnEnter();
            }
        }
        // -----------------------------------------------------------------
        #region //End_Public_PM_Functions
        public void Encrypt_Run()
        {
            // Used with Security_Check.
            if (!pmManager)
            {
                // Without the manager, the action's salt and vector are copied into the
                // component's static fields before any decryption runs.
                PlayerPref_Encryption_Component.saltKeyStat = salt.Value;
                PlayerPref_Encryption_Component.vectorKeyStat = vector.Value;
            }

            // Each key j is decrypted independently, and its result is written to index j of the
            // value array chosen by VariableOptions.
            for (int j = 0; j < keys.Length; j++)
            {
                // The stored text is read when the key is not None or has a non-empty value;
                // variables[j] supplies the default when present. When the test fails, data keeps
                // the text read last, since the field is static.
                if ((!keys[j].IsNone) || (!keys[j].Value.Equals(string.Empty)))
                { data = PlayerPrefs.GetString(keys[j].Value, variables[j].IsNone ? string.Empty : variables[j].Value); }

                // i walks the loop keys downward. For example, with loopNum 3 the text is
                // decrypted with looparray[2], then [1], then [0], and finally with fsmpassword:
                // four decryptions in all.
                int i;

                // This section deals with the Local Encryption Loop.
                if (loopNum > 0)
                {
                    // --------------Round_1--------------
                    // Start at highest index to lowest index.
                    i = loopNum - 1;

                    // Get the first loop password.
                    fsmTemppassword = looparray[i];

                    // Decrypt and store.
                    switch (encryptPath)
                    {
                        // Round 1 is the only one that starts from the raw stored text; the later
                        // rounds read decrypted.
                        case 1:
                            decrypted = Cryptography.Decrypt<AesManaged>(data, fsmTemppassword);
                            break;
                        case 2:
                            decrypted = Cryptography.Decrypt<RijndaelManaged>(data, fsmTemppassword);
                            break;
                        case 3:
                            decrypted = Cryptography.Decrypt<RC2CryptoServiceProvider>(data, fsmTemppassword);
                            break;
                        case 4:
                            decrypted = Cryptography.Decrypt<TripleDESCryptoServiceProvider>(data, fsmTemppassword);
                            break;
                    }

                    // --------------Round_2--------------
                    // Take decrypted data and decrypt again with each next loop key.
                    for (i = loopNum - 2; i >= 0; i--)
                    {
                        // Get the next loop password.
                        fsmTemppassword = looparray[i];

                        // Decrypt and store.
                        switch (encryptPath)
                        {
                            // Same algorithm as round 1, applied to the previous output with the
                            // next lower loop key.
                            case 1:
                                decrypted = Cryptography.Decrypt<AesManaged>(decrypted, fsmTemppassword);
                                break;
                            case 2:
                                decrypted = Cryptography.Decrypt<RijndaelManaged>(decrypted, fsmTemppassword);
                                break;
                            case 3:
                                decrypted = Cryptography.Decrypt<RC2CryptoServiceProvider>(decrypted, fsmTemppassword);
                                break;
                            case 4:
                                decrypted = Cryptography.Decrypt<TripleDESCryptoServiceProvider>(decrypted, fsmTemppassword);
                                break;
                        }
                    }

                    // --------------Round_3--------------
                    // After the loop, this is the last decryption with the main password.
                    switch (encryptPath)
                    {
                        // The main password always comes last, after every loop key has been used.
                        case 1:
                            decrypted = Cryptography.Decrypt<AesManaged>(decrypted, fsmpassword);
                            break;
                        case 2:
                            decrypted = Cryptography.Decrypt<RijndaelManaged>(decrypted, fsmpassword);
                            break;
                        case 3:
                            decrypted = Cryptography.Decrypt<RC2CryptoServiceProvider>(decrypted, fsmpassword);
                            break;
                        case 4:
                            decrypted = Cryptography.Decrypt<TripleDESCryptoServiceProvider>(decrypted, fsmpassword);
                            break;
                    }

                    // Store the decrypted strings in the FSM.
                    switch (VariableOptions)
                    {
                        // A result is stored only when keys and the target array have equal
                        // lengths; otherwise an error is logged and the value for this key is
                        // dropped.
                        case variableOptions.String:
                            if (keys.Length == valuesString.Length)
                            {
                                valuesString[j].Value = decrypted;
                            }
                            else
                            { Debug.LogError("Please set 'keys' index = 'Values String' index."); }
                            break;
                        case variableOptions.Int:
                            if (keys.Length == valuesInt.Length)
                            {
                                tempString.Value = decrypted;
                                // int.Parse throws a FormatException if the decrypted text is not
                                // an integer, which stops the rest of the key loop.
                                valuesInt[j].Value = int.Parse(tempString.Value);
                            }
                            else
                            { Debug.LogError("Please set 'keys' index = 'Values Int' index."); }
                            break;
                        case variableOptions.Float:
                            if (keys.Length == valuesFloat.Length)
                            {
                                tempString.Value = decrypted;
                                // float.Parse reads the text with the current culture's number
                                // format.
                                valuesFloat[j].Value = float.Parse(tempString.Value);
                            }
                            else
                            { Debug.LogError("Please set 'keys' index = 'Values Float' index."); }
                            break;
                    }
                }
                else
                {
                    // Decrypt and store.
                    switch (encryptPath)
                    {
                        // Single pass with the main password, used whenever loopNum is 0, which is
                        // always the case in non-manager mode.
                        case 1:
                            decrypted = Cryptography.Decrypt<AesManaged>(data, fsmpassword);
                            break;
                        case 2:
                            decrypted = Cryptography.Decrypt<RijndaelManaged>(data, fsmpassword);
                            break;
                        case 3:
                            decrypted = Cryptography.Decrypt<RC2CryptoServiceProvider>(data, fsmpassword);
                            break;
                        case 4:
                            decrypted = Cryptography.Decrypt<TripleDESCryptoServiceProvider>(data, fsmpassword);
                            break;
                    }

                    switch (VariableOptions)
                    {
                        case variableOptions.String:
                            if (keys.Length == valuesString.Length)
                            { valuesString[j].Value = decrypted; }
                            else
                            { Debug.LogError("Please set 'keys' index = 'Values String' index."); }
                            break;
                        case variableOptions.Int:
                            if (keys.Length == valuesInt.Length)
                            {
                                // tempString briefly holds the plain text before parsing; OnEnter
                                // empties it again when finishing.
                                tempString.Value = string.Empty;
                                tempString.Value = decrypted;
                                valuesInt[j].Value = int.Parse(tempString.Value);
                            }
                            else
                            { Debug.LogError("Please set 'keys' index = 'Values Int' index."); }
                            break;
                        case variableOptions.Float:
                            if (keys.Length == valuesFloat.Length)
                            {
                                tempString.Value = string.Empty;
                                tempString.Value = decrypted;
                                valuesFloat[j].Value = float.Parse(tempString.Value);
                            }
                            else
                            { Debug.LogError("Please set 'keys' index = 'Values Float' index."); }
                            break;
                    }
                }
            }//KeyPair loop done.
        }
        // -----------------------------------------------------------------
        public void SimpleEncrypt()
        {
            // With the manager, caesarKey is not set here.
            if (!pmManager)
            { PlayerPref_Encryption_Component.caesarKey = simpleKey.Value; }

            for (int j = 0; j < keys.Length; j++)
            {
                // Allow for empty fields/no Fsm variable.
                if ((!keys[j].IsNone) || (!keys[j].Value.Equals(string.Empty)))
                { data = string.Empty; }

                // The read happens whatever the result of the key test above, using variables[j]
                // as the default when it is set.
                data = PlayerPrefs.GetString(keys[j].Value, variables[j].IsNone ? string.Empty : variables[j].Value);
                // The stored text is passed through SimpleEncryption.EncryptGetString, and its
                // output is taken as the plain value.
                result = SimpleEncryption.EncryptGetString(data);

                // No length check guards these writes, so the chosen value array must hold an
                // entry for every key or indexing throws.
                switch (VariableOptions)
                {
                    case variableOptions.String:
                        valuesString[j].Value = result;
                        break;
                    case variableOptions.Int:
                        tempString.Value = result;
                        valuesInt[j].Value = int.Parse(tempString.Value);
                        break;
                    case variableOptions.Float:
                        tempString.Value = result;
                        valuesFloat[j].Value = float.Parse(tempString.Value);
                        break;
                }
            }
        }
        // -----------------------------------------------------------------
        public void XOREncrypt()
        {
            // Each key's stored text is XORed with fsmpassword, and the result is stored like the
            // other paths, including their length checks.
            for (int j = 0; j < keys.Length; j++)
            {// This isn't saved, but is a runtime upload.
                // Allow for empty fields/no Fsm variable.
                if ((!keys[j].IsNone) || (!keys[j].Value.Equals(string.Empty)))
                { data = string.Empty; }

                data = PlayerPrefs.GetString(keys[j].Value, variables[j].IsNone ? string.Empty : variables[j].Value);
                // fsmpassword comes from the manager's primaryKey or from the password field, as
                // chosen in OnEnter.
                result = SimpleEncryption.XorEncrypt(data, fsmpassword);

                switch (VariableOptions)
                {
                    case variableOptions.String:
                        if (keys.Length == valuesString.Length)
                        { valuesString[j].Value = result; }
                        else
                        { Debug.LogError("Please set 'keys' index = 'Values String' index."); }
                        break;
                    case variableOptions.Int:
                        if (keys.Length == valuesInt.Length)
                        {
                            tempString.Value = result;
                            // As in Encrypt_Run, int.Parse throws if the XOR output is not an
                            // integer.
                            valuesInt[j].Value = int.Parse(tempString.Value);
                        }
                        else
                        { Debug.LogError("Please set 'keys' index = 'Values Int' index."); }
                        break;
                    case variableOptions.Float:
                        if (keys.Length == valuesFloat.Length)
                        {
                            tempString.Value = result;
                            valuesFloat[j].Value = float.Parse(tempString.Value);
                        }
                        else
                        { Debug.LogError("Please set 'keys' index = 'Values Float' index."); }
                        break;
                }
            }
        }
        #endregion//End_Public_PM_Functions
    }
}
