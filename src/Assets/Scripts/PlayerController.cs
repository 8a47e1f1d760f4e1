/*
 * Holds the player's state in the static Data, with the live component exposed as Player. Awake
 * loads the save file or creates defaults, chooses the language from the stored id or the system
 * language, saves, and sets the sleep and frame-rate options. The bet and line methods keep
 * totalBet equal to lines × currentBet and refresh TextController after each change. Save and Load
 * write and read Data at persistentDataPath/save.gd with BinaryFormatter. Player must be set
 * before Load runs, because Load calls Player.recalculateValues.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using SmartLocalization;

public class PlayerController : MonoBehaviour
{
    public static PlayerController Player;
    public static PlayerData Data;


    public GameObject soundsGroup;

    public int MAX_NUM_OF_LINES = 9;

    /// <summary>
    /// Base class for the player data to be saved
    /// </summary>
    [System.Serializable]
    public class PlayerData
    {
        public int coins;
        public int currentBet;
        public int lines;
        public int totalBet;
        public int currentWin;
        public int numberOfFreeSpins;
        public bool showTutorial;

        public bool music;
        public bool sounds;

        public int lang;

        /// <summary>
        /// These are the new-player defaults: 1000 coins and a bet of 1 on 9 lines. totalBet starts
        /// at 1, and Start recalculates it to 9 × 1 = 9. A lang of -1 means no language has been
        /// chosen, which makes Awake detect one.
        /// </summary>
        public PlayerData()
        {
            coins = 1000;
            currentBet = 1;
            lines = 9;
            totalBet = 1;
            currentWin = 0;
            numberOfFreeSpins = 0;
            showTutorial = true;

            music = true;
            sounds = true;

            lang =-1;
        }

        /// <summary>
        /// Copies only the money and betting fields. showTutorial, music, sounds and lang keep
        /// their current values, so a game reset keeps the settings.
        /// </summary>
        public void insertResetValues(PlayerData pd)
        {
            coins =  pd.coins;
            currentBet = pd.currentBet;
            lines = pd.lines;
            totalBet = pd.totalBet;
            currentWin = pd.currentWin;
            numberOfFreeSpins = pd.numberOfFreeSpins;
        }
    }

    /// <summary>
    /// Only lets the save file deserialize into PlayerData
    /// </summary>
    private sealed class PlayerDataBinder : SerializationBinder
    {
        /// <summary>
        /// Any type name other than PlayerData's full name throws SerializationException, whatever
        /// the assembly name. Load catches that exception and treats the file as missing.
        /// </summary>
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(PlayerData).FullName)
                return typeof(PlayerData);
            throw new SerializationException("Unexpected type in save file: " + typeName);
        }
    }



    /**
     * CONSTRUCTOR
     */
    void Awake()
    {
        Player = this;

        // The delayed state check runs only when a save was actually loaded.
        if (Load())
        {
            Log.l("Save Game Loaded");
            StartCoroutine("delayStateChange");
        }
        else
        {
            Log.l("Save Game Missing");            
            Data = new PlayerData();
        }


        // Stored ids 0–5 map to the same codes as MenuController.OnChangeLanguage. Any other id
        // falls back to English but leaves Data.lang unchanged.
        if (Data.lang != -1)
        {
            if (Data.lang == 0)
            {
                LanguageManager.Instance.ChangeLanguage("en");
            }
            else if (Data.lang == 1)
            {
                LanguageManager.Instance.ChangeLanguage("de");
            }
            else if (Data.lang == 2)
            {
                LanguageManager.Instance.ChangeLanguage("es");
            }
            else if (Data.lang == 3)
            {
                LanguageManager.Instance.ChangeLanguage("fr");
            }
            else if (Data.lang == 4)
            {
                LanguageManager.Instance.ChangeLanguage("it");
            }
            else if (Data.lang == 5)
            {
                LanguageManager.Instance.ChangeLanguage("pt-BR");
            }
            else
            {
                LanguageManager.Instance.ChangeLanguage("en");
            }
        }
        else
        {
            // On first run the system language is used and its id is stored. Languages not listed
            // ask Android's Java Locale default, whose toString gives forms like "pt_BR". Only
            // that exact value selects Brazilian Portuguese; anything else selects English.
            if (Application.systemLanguage == SystemLanguage.English)
            {
                LanguageManager.Instance.ChangeLanguage("en");
                Data.lang = 0;
            }
            else if (Application.systemLanguage == SystemLanguage.German)
            {
                LanguageManager.Instance.ChangeLanguage("de");
                Data.lang = 1;
            }
            else if (Application.systemLanguage == SystemLanguage.Spanish)
            {
                LanguageManager.Instance.ChangeLanguage("es");
                Data.lang = 2;
            }
            else if (Application.systemLanguage == SystemLanguage.French)
            {
                LanguageManager.Instance.ChangeLanguage("fr");
                Data.lang = 3;
            }
            else if (Application.systemLanguage == SystemLanguage.Italian)
            {
                LanguageManager.Instance.ChangeLanguage("it");
                Data.lang = 4;
            }
            else
            {
                AndroidJavaClass jc = new AndroidJavaClass("java/util/Locale");
                AndroidJavaObject loc = jc.CallStatic<AndroidJavaObject>("getDefault");

            

                string lang = loc.Call<string>("toString");
            
                if (lang.Equals("pt_BR"))
                {
                    LanguageManager.Instance.ChangeLanguage("pt-BR");
                    Data.lang = 5;
                }
                else
                {
                    LanguageManager.Instance.ChangeLanguage("en");
                    Data.lang = 0;
                }

            }
        }

        // Saving here writes the chosen language, or the fresh defaults, to disk straight away.
        Save();

        //This codelines prevent de system to sleep while the game is open
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = 50;
    }

    /// <summary>
    /// After 0.5 s, if the loaded save holds an unclaimed win (currentWin &gt; 0), switches the
    /// game to the take-win state.
    /// </summary>
    IEnumerator delayStateChange()
    {
        yield return new WaitForSeconds(0.5f);

        if(Data.currentWin > 0)
            GameController.changeGameState(GameState.SPINNING_FINISHED_TAKEWIN);

    }

    // Use this for initialization
    void Start()
    {
        recalculateValues();
        TextController.Texts.reloadCoinsValues();
    }

    /// <summary>
    /// Sets the Totalbet as currentBet * number of Lines
    /// </summary>
    public void increaseBet()
    {
        // totalBet + lines equals the total after the increase. Example: with 9 lines and a bet of
        // 3 the total is 27, so the player needs at least 36 coins to raise the bet to 4.
        if (Data.coins >= (Data.totalBet + Data.lines) && Data.totalBet <= 9999)
        {
            Data.currentBet++;
            recalculateValues();
            TextController.Texts.reloadCoinsValues();
        }

    }

    /// <summary>
    /// The bet never drops below 1.
    /// </summary>
    public void decreaseBet()
    {
        if (Data.currentBet > 1)
        {
            Data.currentBet--;
            recalculateValues();
            TextController.Texts.reloadCoinsValues();
        }
    }

    public void recalculateValues()
    {
        Data.totalBet = Data.lines * Data.currentBet;
    }

    /// <summary>
    /// A value of 0 means all 9 lines. Any other value is stored as given.
    /// </summary>
    public void selectedLines(int lines)
    {
        if (lines == 0)
        {
            Data.lines = 9;
        }
        else
        {
            Data.lines = lines;
        }
        recalculateValues();
        TextController.Texts.reloadCoinsValues();
    }

    /// <summary>
    /// File.Create replaces any existing save, so each call writes the whole Data.
    /// </summary>
    public static void Save()
    {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(Application.persistentDataPath + "/save.gd");
        bf.Serialize(file, Data);
        file.Close();
        Log.l("Game Saved");
    }

    /// <summary>
    /// Returns false when the file is missing or the binder refuses it. Data is assigned only on
    /// success, so Awake then builds defaults. On success totalBet is recalculated from the loaded
    /// lines and bet, and the texts are refreshed. This needs TextController.Texts to be set
    /// already.
    /// </summary>
    public static bool Load()
    {
        if (File.Exists(Application.persistentDataPath + "/save.gd"))
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new PlayerDataBinder();
            FileStream file = File.Open(Application.persistentDataPath + "/save.gd", FileMode.Open);
            try
            {
                Data = (PlayerData) bf.Deserialize(file);
            }
            catch (SerializationException e)
            {
                Log.l("Save Game Refused: " + e.Message);
                return false;
            }
            finally
            {
                file.Close();
            }

            Player.recalculateValues();
            TextController.Texts.reloadCoinsValues();

            return true;
        }
        return false;
    }

    /// <summary>
    /// Resets the betting fields, the paylines and the free spins, refreshes the texts and returns
    /// the game to IDLE.
    /// </summary>
    public void resetPlayerData()
    {
        Data.insertResetValues(new PlayerData());
        Player.recalculateValues();
        GameController.Game.gameBarsController.resetPaylines();
        GameController.Game.setNumberOfFreeSpins(0);
        TextController.Texts.reloadCoinsValues();
        GameController.changeGameState(GameState.IDLE);
    }

    /// <summary>
    /// GetComponentsInChildren skips inactive objects by default, so only AudioSources on active
    /// objects under soundsGroup are switched.
    /// </summary>
    public void disableSounds()
    {
        foreach(AudioSource s in soundsGroup.GetComponentsInChildren<AudioSource>())
        {
            s.enabled = false;
        }

    }

    public void enableSounds()
    {
        foreach (AudioSource s in soundsGroup.GetComponentsInChildren<AudioSource>())
        {
            s.enabled = true;
        }
    }
}
