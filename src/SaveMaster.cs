/*
 * Persistent singleton that reads and writes the game's binary save files under
 * Application.persistentDataPath. Gameplay objects subscribe to the static SaveEvent.
 * FireSaveEvent empties the active scene's SavedObjectList and raises the event, so each
 * subscriber appends or assigns its own record. SaveData then serializes player statistics and
 * every scene's list into the folder of the current saveSlot. Map and level data, options and game
 * statistics each go to separate files, and ReturnRightSaveFolder decides which slot folder is
 * read or written.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine.SceneManagement;

//THIS SCRIPT HANDLES THE SAVING OF STUFF

public class SaveMaster : MonoBehaviour
{
	/// <summary>
	/// Set by the first instance to wake; later copies destroy themselves.
	/// </summary>
	public static SaveMaster instance;
    public delegate void SaveDelegate (object sender, System.EventArgs args);
    /// <summary>
    /// Static, so subscribers can register without a SaveMaster reference; handlers receive null
    /// for both sender and args.
    /// </summary>
    public static event SaveDelegate SaveEvent;
    public enum SaveSlot {Skirmish, Slot1, Slot2, Slot3, Slot4, None}
    public SaveSlot saveSlot;

    public PlayerStatistics savedPlayerData = new PlayerStatistics();
	public List<SavedObjectList> savedLists = new List<SavedObjectList>();
    public SavedOptionsSettings savedOptionsSettings = new SavedOptionsSettings();

	public bool isSceneBeingLoaded;
    public bool isSceneBeingTransitioned = true;

    /// <summary>
    /// Set in Awake to the Saves folder and used as the root for compression.
    /// </summary>
    public static string savesDirectoryPath;

	void Awake ()
	{
		if(instance == null)
		{
			// Keeps the object alive across scene loads, so saved lists outlive the scene that
			// filled them.
			DontDestroyOnLoad(gameObject);
			instance = this;
		}
		else if(instance != this)
		{
			Destroy(gameObject);
		}

        // This still runs on a duplicate, because Destroy only takes effect at the end of the
        // frame.
        CreateSaveFolder();
        savesDirectoryPath = Application.persistentDataPath + "/Saves";
    }

	void Start ()
	{
		
	}
	
	void Update ()
	{
    }

	//fires an event that any other script can get hooked on to, allowing them to save stuff
    public void FireSaveEvent ()
	{
        // Fresh lists mean a second save in the same scene doesn't repeat earlier entries.
        // GetListForScene must find a list for the active scene, so InitializeList has to have run
        // first, or these lines throw on null.
        GetListForScene().savedObjects = new List<SavedObject>();
        GetListForScene().savedBattlestationIcons = new List<SavedBattlestationIcon>();
        GetListForScene().savedFighters = new List<SavedFighter>();
        GetListForScene().savedBattlestation = new List<SavedBattlestation>();
        GetListForScene().savedCapturePoints = new List<SavedCapturePoint>();
        GetListForScene().savedEnemyAIControllers = new List<SavedEnemyAIController>();
        GetListForScene().savedDesignedUnits = new List<SavedDesignedUnit>();
        GetListForScene().savedGlobalTurretSettings = new List<SavedGlobalTurretSettings>();
        GetListForScene().savedEnvironmentalEvents = new List<SavedEnvironmentalEvent>();
        GetListForScene().savedResourceEvents = new List<SavedResourceEvent>();
        GetListForScene().savedResearchObjects = new List<SavedResearchObject>();
        // Checking for null avoids invoking an event that has no subscribers.
        if(SaveEvent != null)
        SaveEvent (null, null);
	}
	
    /// <summary>
    /// The order matters: the folder must exist, then the save event fills the lists, then both
    /// files are written.
    /// </summary>
    public void SaveData ()
	{
        // SaveSlot.None disables writing altogether.
        if(saveSlot == SaveSlot.None)
        {
            return;
        }

        string currentSaveFolderPath = ReturnRightSaveFolder();
        if(!Directory.Exists(currentSaveFolderPath))
        {
            Directory.CreateDirectory(currentSaveFolderPath);
        }

        // Subscribers fill the lists here, before they are serialized below.
        FireSaveEvent();

		// File.Create overwrites any earlier save in this slot before the new data is written.
		BinaryFormatter bf = new BinaryFormatter();
        using FileStream savedPlayerDataFile = File.Create(currentSaveFolderPath + "/save.binary");
        using FileStream savedListFile = File.Create(currentSaveFolderPath + "/savedObjects.binary");
		
        // Player statistics are taken from GameController at save time, so savedPlayerData mirrors
        // them.
        savedPlayerData = GameController.instance.localPlayerData;
		
        bf.Serialize(savedPlayerDataFile, savedPlayerData);
        // Writes the lists for every scene visited, not only the active one.
        bf.Serialize(savedListFile, savedLists);
		
		savedPlayerDataFile.Close();
		savedListFile.Close();
    }
	
	public void LoadData ()
	{
        // There is no check here for SaveSlot.None or for missing files. None maps to the skirmish
        // folder, and File.Open with FileMode.Open throws FileNotFoundException when either file
        // is absent.
        string currentSaveFolderPath = ReturnRightSaveFolder();

		BinaryFormatter bf = new BinaryFormatter { Binder = new LanriTo.OwnTypesBinder() };
        using FileStream savedPlayerDataFile = File.Open(currentSaveFolderPath + "/save.binary", FileMode.Open);
        using FileStream savedListFile = File.Open(currentSaveFolderPath + "/savedObjects.binary", FileMode.Open);
		
        savedPlayerData = (PlayerStatistics) bf.Deserialize(savedPlayerDataFile);
		// The loaded statistics replace GameController's live player data.
		GameController.instance.localPlayerData = savedPlayerData;
		
        savedLists = (List<SavedObjectList>) bf.Deserialize(savedListFile);
		
		savedPlayerDataFile.Close();
		savedListFile.Close();
	}

    public void SaveMapData()
    {
        if(saveSlot == SaveSlot.None)
        {
            return;
        }
        string currentSaveFolderPath = ReturnRightSaveFolder();
        if(!Directory.Exists(currentSaveFolderPath))
        {
            Directory.CreateDirectory(currentSaveFolderPath);
        }
        BinaryFormatter bf = new BinaryFormatter();
        using FileStream savedMapListFile = File.Create(currentSaveFolderPath + "/savedMapObjects.binary");
        using FileStream savedLevelDataFile = File.Create(currentSaveFolderPath + "/savedLevelData.binary");
        // Sector info and level settings come from the LevelData singleton and go to two separate
        // files in the slot folder.
        bf.Serialize(savedMapListFile, LevelData.instance.savedMapSectorInfoList);

        bf.Serialize(savedLevelDataFile, LevelData.instance.savedLevelDataSettings);
        savedMapListFile.Close();
        savedLevelDataFile.Close();
    }

    public void LoadMapData()
    {
        string currentSaveFolderPath = ReturnRightSaveFolder();
        // When the map file is missing, nothing is loaded. If it exists, the level data file is
        // expected to exist alongside it.
        if(!File.Exists(currentSaveFolderPath + "/savedMapObjects.binary"))
        {
            return;
        }
        BinaryFormatter bf = new BinaryFormatter { Binder = new LanriTo.OwnTypesBinder() };
        using FileStream savedMapListFile = File.Open(currentSaveFolderPath + "/savedMapObjects.binary", FileMode.Open);
        using FileStream savedLevelDataFile = File.Open(currentSaveFolderPath + "/savedLevelData.binary", FileMode.Open);

        LevelData.instance.savedMapSectorInfoList = (List<SavedMapSectorInfo>) bf.Deserialize(savedMapListFile);
        LevelData.instance.savedLevelDataSettings = (SavedLevelDataSettings) bf.Deserialize(savedLevelDataFile);
        savedMapListFile.Close();
        savedLevelDataFile.Close();

    }

    public void SaveOptionsData()
    {
        // Options live under /settings and are shared by all slots.
        if(!Directory.Exists(Application.persistentDataPath + "/settings"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/settings");
        }
        BinaryFormatter bf = new BinaryFormatter();
        using FileStream savedOptionsFile = File.Create(Application.persistentDataPath + "/settings/savedSettings.binary");

        bf.Serialize(savedOptionsFile, savedOptionsSettings);

        savedOptionsFile.Close();
    }

    /// <summary>
    /// Returns false and leaves savedOptionsSettings unchanged when no settings file exists yet.
    /// </summary>
    public bool LoadOptionsData()
    {
        BinaryFormatter bf = new BinaryFormatter { Binder = new LanriTo.OwnTypesBinder() };

        if(File.Exists(Application.persistentDataPath + "/settings/savedSettings.binary"))
        {
            using FileStream savedOptionsFile = File.Open(Application.persistentDataPath + "/settings/savedSettings.binary", FileMode.Open);
            savedOptionsSettings = (SavedOptionsSettings)bf.Deserialize(savedOptionsFile);
            savedOptionsFile.Close();
            return true;
        }
        else
        {
            return false;
        }
    }
	
	//the following is for the in-sector play save system
	
	public void SaveInSectorPlay ()
	{
        // Ensures the active scene has a list before SaveData raises the save event, which needs
        // it.
        InitializeList();

        SaveData();

        // Runs before SaveMapData serializes LevelData.instance.savedLevelDataSettings.
        LevelData.instance.CreateLevelDataSettings();

        SaveMapData();
    }

    /// <summary>
    /// Game statistics sit in Saves/stats, outside any slot folder, so every slot shares one file.
    /// </summary>
    public void SaveGameStats()
    {
        if(!Directory.Exists(Application.persistentDataPath + "/Saves"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/Saves");
        }
        if(!Directory.Exists(Application.persistentDataPath + "/Saves/stats"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/Saves/stats");
        }
        BinaryFormatter bf = new BinaryFormatter();
        using FileStream savedGameStatsFile = File.Create(Application.persistentDataPath + "/Saves/stats/gameStats.binary");

        bf.Serialize(savedGameStatsFile, GameStats.instance.savedGameStats);

        savedGameStatsFile.Close();
    }

    public void LoadGameStats()
    {
        BinaryFormatter bf = new BinaryFormatter { Binder = new LanriTo.OwnTypesBinder() };
        // Without a stats file, the current savedGameStats are kept.
        if(File.Exists(Application.persistentDataPath + "/Saves/stats/gameStats.binary"))
        {
            using FileStream savedGameStatsFile = File.Open(Application.persistentDataPath + "/Saves/stats/gameStats.binary", FileMode.Open);
            GameStats.instance.savedGameStats = (SavedGameStats) bf.Deserialize(savedGameStatsFile);
            savedGameStatsFile.Close();
        }
    }

    public bool CheckIfSaveExists()
    {
        string currentSaveFolderPath = ReturnRightSaveFolder();

        // The map objects file serves as the marker of an existing save in the current slot.
        if(File.Exists(currentSaveFolderPath + "/savedMapObjects.binary"))
        {
            return true;
        }

        return false;
    }
	
    public bool CheckIfSaveSlotInUse(int index)
    {
        string savesFolder = Application.persistentDataPath + "/Saves";
        string indexString = index.ToString();
        // Index 2 checks Saves/slot2/savedLevelData.binary. This marker differs from the
        // savedMapObjects file that CheckIfSaveExists uses.
        string saveSlotPath = savesFolder + "/slot" + indexString;

        if(File.Exists(saveSlotPath + "/savedLevelData.binary"))
        {
            return true;
        }
        return false;
    }

    public string GetDifficultyFromSavedLevelData(int index)
    {
        // Returned unchanged, as an empty string, when the slot has no level data file.
        string savedLevelDifficulty = string.Empty;

        string savesFolder = Application.persistentDataPath + "/Saves";
        string indexString = index.ToString();
        string saveSlotPath = savesFolder + "/slot" + indexString;

        if(File.Exists(saveSlotPath + "/savedLevelData.binary"))
        {
            BinaryFormatter bf = new BinaryFormatter { Binder = new LanriTo.OwnTypesBinder() };
            using FileStream savedLevelDataFile = File.Open(saveSlotPath + "/savedLevelData.binary", FileMode.Open);
            SavedLevelDataSettings savedLevelDataSettings = (SavedLevelDataSettings)bf.Deserialize(savedLevelDataFile);

            // Only the difficulty is read; the rest of the deserialized settings is discarded.
            savedLevelDifficulty = savedLevelDataSettings.mainDifficulty;

            savedLevelDataFile.Close();
        }

        return savedLevelDifficulty;
    }

    /// <summary>
    /// Creates the settings folder and the Saves tree with stats, skirmish and slot1 to slot4, each
    /// only if it is absent.
    /// </summary>
    void CreateSaveFolder()
    {
        if(!Directory.Exists(Application.persistentDataPath + "/settings"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/settings");
        }

        if(!Directory.Exists(Application.persistentDataPath + "/Saves"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/Saves");
        }

        if(!Directory.Exists(Application.persistentDataPath + "/Saves/stats"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/Saves/stats");
        }

        if(!Directory.Exists(Application.persistentDataPath + "/Saves/skirmish"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/Saves/skirmish");
        }

        if(!Directory.Exists(Application.persistentDataPath + "/Saves/slot1"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/Saves/slot1");
        }

        if(!Directory.Exists(Application.persistentDataPath + "/Saves/slot2"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/Saves/slot2");
        }

        if(!Directory.Exists(Application.persistentDataPath + "/Saves/slot3"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/Saves/slot3");
        }

        if(!Directory.Exists(Application.persistentDataPath + "/Saves/slot4"))
        {
            Directory.CreateDirectory(Application.persistentDataPath + "/Saves/slot4");
        }
    }

    /// <summary>
    /// Maps saveSlot to its folder; None and any other value fall back to the skirmish folder.
    /// </summary>
    string ReturnRightSaveFolder()
    {
        if(saveSlot == SaveSlot.Skirmish)
        {
            return Application.persistentDataPath + "/Saves/skirmish";
        }
        else if(saveSlot == SaveSlot.Slot1)
        {
            return Application.persistentDataPath + "/Saves/slot1";
        }
        else if(saveSlot == SaveSlot.Slot2)
        {
            return Application.persistentDataPath + "/Saves/slot2";
        }
        else if(saveSlot == SaveSlot.Slot3)
        {
            return Application.persistentDataPath + "/Saves/slot3";
        }
        else if(saveSlot == SaveSlot.Slot4)
        {
            return Application.persistentDataPath + "/Saves/slot4";
        }
        else
        {
            return Application.persistentDataPath + "/Saves/skirmish";
        }
    }
	
	public void InitializeList ()
	{
        // Recovers from a null savedLists by starting an empty one.
        if (savedLists == null)
        {
			print ("Saved ship list was null");
			savedLists = new List<SavedObjectList>();
        }

		bool listCreated = false;

		// Lists are keyed by the active scene's build index, and a new one is added only if none
		// matches, so repeated calls add no duplicates.
		for(int i = 0; i < savedLists.Count; i++)
		{
            if (savedLists[i].sceneID == SceneManager.GetActiveScene().buildIndex)
			{
				listCreated = true;
			}
		}

		if (listCreated == false)
		{
			SavedObjectList newList = new SavedObjectList(SceneManager.GetActiveScene().buildIndex);
			savedLists.Add(newList);
		}
	}
	
	/// <summary>
	/// Returns the first list whose sceneID matches the active scene's build index, or null when
	/// InitializeList hasn't added one.
	/// </summary>
	public SavedObjectList GetListForScene ()
	{	
		for(int i = 0; i < savedLists.Count; i++)
		{
            if (savedLists[i].sceneID == SceneManager.GetActiveScene().buildIndex)
			{
				return savedLists[i];
			}
		}
		return null;
	}

    public void CompressSavesDirectory()
    {
        // The archive path lies inside the directory being compressed; the callback prints each
        // file name to the console.
        UnityExtensions.CompressDirectory(savesDirectoryPath, savesDirectoryPath + "/saves.gz", (string fileName) =>
        {
            System.Console.WriteLine("Compressing {0}...", fileName);
        });
    }

    public bool DeCompressSavesDirectory()
    {
        // Passes saves.gz and the Saves folder to UnityExtensions.DecompressToDirectory and
        // returns its result; the callback prints each file name.
        return UnityExtensions.DecompressToDirectory(savesDirectoryPath + "/saves.gz", savesDirectoryPath, (string fileName) =>
        {
            System.Console.WriteLine("DeCompressing {0}...", fileName);
        });
    }
}
