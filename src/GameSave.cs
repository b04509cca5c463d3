using UnityEngine;
using System;
using System.IO;
using MyClasses;
using System.Globalization;

/// <summary>
/// This class store information about data file
/// </summary>
public class GameSave
{
	/// <summary>
	/// Slots per game. Each game in the bundle owns its own block of MAX_SLOT indices.
	/// </summary>
	public const int MAX_SLOT = 3;
	private PhoenixManager mPhoenixManager;
	private string mRootPath;
	private string mCurFilePath;

	public Action OnSaveUpdateTimeChanged;

	private static GameSave mInstance = null;

	public bool CheatEnabled = false;

	const string key_last_cloud_save_time = "key_last_cloud_save_time_";

	public GameSave()
	{

	}

	public string RootPath
	{
		get
		{
			if (mRootPath == null)
			{
				mRootPath = Application.persistentDataPath + "/Save/";
				if (!Directory.Exists(mRootPath))
					Directory.CreateDirectory(mRootPath);
			}
			return mRootPath;
		}
	}

	/// <summary>
	/// Property CurFilePath :
	/// get : return curFilePath;
	/// set : assign curFilePath = value;
	/// </summary>
	public string CurFilePath
	{
		get { return mCurFilePath; }
		set { mCurFilePath = value; }
	}

	/// <summary>
	/// For example, 3 slots with 2 games in the bundle gives 6 indices, 0 to 5.
	/// </summary>
	public int totalSlot
	{
		get { return MAX_SLOT*GameConfigs.numberRomInBundle; }
	}

	/// <summary>
	/// Counts only the current game's block. With indexGame 1 that is slots 3, 4 and 5.
	/// </summary>
	public int CountSave
	{
		get
		{
			int cnt = 0;
			int start = GameConfigs.indexGame * MAX_SLOT;
			int end = (GameConfigs.indexGame + 1) * MAX_SLOT;
			for (int i = start; i < end; ++i)
			{
				if (IsExist(i))
				{
					cnt++;
				}
			}
			return cnt;
		}
	}

	public string CurrentSaveLanguage
	{
		get
		{
			return GameConfigs.ROMLanguageCode;
		}
		set
		{
			GameConfigs.ROMLanguageCode = value;
		}
	}

	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <value>The instance.</value>
	public static GameSave Instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = AccountManager.Instance.GameSaveManager;
			}
			return mInstance;
		}
	}

	/// <summary>
	/// This method return true if a save exist
	/// </summary>
	/// <param name="slotIndex">Slot index.</param>
	public bool IsExist(int slotIndex)
	{
		string slotPath = GetSlotPath(slotIndex);
		// A zero-length file counts as no save.
		return File.Exists(slotPath) && SaveGameUtils.GetFileSize(slotPath) > 0;
	}

	/// <summary>
	/// get the slot path
	/// </summary>
	/// <returns>The slot path.</returns>
	/// <param name="slotIndex">Slot index.</param>
	public string GetSlotPath(int slotIndex)
	{
		// Indices above the range map to the last slot and indices below -1 map to -1. Slot -1 is
		// the normal-state file, "-1" + GameCode + game number + ".sav".
		slotIndex = Mathf.Clamp(slotIndex, -1, totalSlot - 1);
		return RootPath + slotIndex + (slotIndex != -1 ? string.Empty : GameConfigs.GameCode + (GameConfigs.indexGame + 1)) + ".sav";
	}

	public string GetSlotChecksum(int slotIndex)
	{
		// Returns an empty string when the slot holds no save.
		if (IsExist(slotIndex))
		{
			return MyUtilities.HashMD5Hex(GetSlotPath(slotIndex));
		}

		return string.Empty;
	}

	public void SetLastCloudSaveTimeOfSlot(int slotIndex, long unixTime)
	{
		PlayerPrefs.SetString(key_last_cloud_save_time + slotIndex, unixTime.ToString());
	}
	public long GetLastCloudSaveTimeOfslot(int slotIndex)
	{
		string value = PlayerPrefs.GetString(key_last_cloud_save_time + slotIndex, "0");
		// The stored "0" means nothing was recorded, so the file's last write time is used
		// instead.
		if (value == "0")
		{
			PhoenixDebug.Log("SAVELOAD", "COULD NOT GET LAST CLOUD SAVE TIME, GET DEFAULT");
			return MyTime.ConvertDateLocalTimeToUnixTime(File.GetLastWriteTime(GetSlotPath(slotIndex)).ToUniversalTime());
		}

		return long.Parse(value);
	}

	public void SetSlotModifyTime(int slotIndex, string dateTime)
	{
		// Expects exactly dd/MM/yyyy HH:mm:ss in the invariant culture. Any other text throws
		// FormatException.
		DateTime parsedTime = DateTime.ParseExact(dateTime, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		PhoenixDebug.LogFormat("SAVELOAD","SetSlotModifyTime {0} at {1} to {2}", slotIndex, dateTime, parsedTime.ToString());

		SetSlotModifyTime(slotIndex, MyTime.ConvertDateTimeToUnixTime(parsedTime));
	}

	public void SetSlotModifyTime(int slotIndex, long unixTime)
	{
		PlayerPrefs.SetString("Save_Savetime_" + slotIndex, unixTime.ToString());
		PhoenixDebug.Log("SAVELOAD", "Set slot " + slotIndex + " ModifyTime ");

		// Listeners fire from this overload only. The string overload reaches them by calling
		// through here.
		if (OnSaveUpdateTimeChanged != null)
		{
			OnSaveUpdateTimeChanged();
		}
	}

	public long GetSlotModifyTime(int slotIndex)
	{
		string value = PlayerPrefs.GetString("Save_Savetime_" + slotIndex, "0");
		if (value == "0")
		{
			PhoenixDebug.LogErrorFormat("SAVELOAD", "not found GetSlotModifyTime {0}", slotIndex);
			return MyTime.ConvertDateLocalTimeToUnixTime(File.GetLastWriteTime(GetSlotPath(slotIndex)).ToUniversalTime());
		}

		return long.Parse(value);
	}

	public void SetSlotLanguage(int slotIndex, string language)
	{
		// A null or empty language is stored as "EN", so the check at the write never sees an
		// empty value.
		if(String.IsNullOrEmpty(language))
		{
			Debug.LogFormat("Field 'lang' at save slot {0} is null, will use default English(EN)", slotIndex + 1);
			language = "EN";
		}

		PhoenixDebug.Log("SAVELOAD", "Set slot " + slotIndex + " language to " + language);
		PlayerPrefs.SetString("Save_Language_" + slotIndex, (language != string.Empty) ? language : "EN");
	}

	public string GetSlotLanguage(int slotIndex)
	{
		return PlayerPrefs.GetString("Save_Language_" + slotIndex, "EN");
	}

	public void SetSlotCheatStatus(int slotIndex, string cheatStatus)
	{
		PhoenixDebug.Log("SAVELOAD", "Set slot " + slotIndex + " cheat status to " + cheatStatus);
		PlayerPrefs.SetString("Save_Cheat_" + slotIndex, cheatStatus);
	}

	public bool GetSlotCheatStatus(int slotIndex)
	{
		// Only the exact string "true" counts as enabled.
		return (PlayerPrefs.GetString("Save_Cheat_" + slotIndex, "false") == "true");
	}

	/// <summary>
	/// Playtime is stored in minutes.
	/// </summary>
	public void SetSlotPlaytime(int slotIndex, int minute)
	{
		PlayerPrefs.SetInt("Save_Playtime_" + slotIndex, minute);
	}

	public int GetSlotPlaytime(int slotIndex)
	{
		return PlayerPrefs.GetInt("Save_Playtime_" + slotIndex, 0);
	}

	/// <summary>
	/// This method save data to save slot index
	/// if save slot index is negative it will save data do normal state file
	/// </summary>
	/// <returns>Always <c>true</c>.</returns>
	/// <param name="slotIndex">Slot index.</param>
	/// <param name="onSaveCompletedCallback">On save completed.</param>
	public bool Save(int slotIndex, SaveStateCompleted onSaveCompletedCallback)
	{
		slotIndex = Mathf.Clamp(slotIndex, -1, totalSlot - 1);
		string path = GetSlotPath(slotIndex);
		PhoenixDebug.Log("[" + typeof(GameSave).Name + "] Save() - slotIndex=" + slotIndex + " - path=" + path);

		// PhoenixManager is looked up once and then cached.
		if (mPhoenixManager == null)
		{
			mPhoenixManager = UnityEngine.Object.FindObjectOfType<PhoenixManager>();
		}

		mPhoenixManager.SaveGame(path, onSaveCompletedCallback);

		return true;
	}


	/// <summary>
	/// This method delete a save with specific slotIndex
	/// </summary>
	/// <param name="slotIndex">Slot index.</param>
	public void Delete(int slotIndex)
	{
		string slotPath = GetSlotPath(slotIndex);
		if (File.Exists(slotPath))
		{
			File.Delete(slotPath);
		}
	}

	/// <summary>
	/// This method move data from save slot to another slot
	/// </summary>
	/// <param name="fromIndex">From index.</param>
	/// <param name="toIndex">To index.</param>
	public void Move(int fromIndex, int toIndex)
	{
		// Only the file moves. PlayerPrefs records keyed by slot index stay under the old index.
		string fromPath = GetSlotPath(fromIndex);
		string toPath = GetSlotPath(toIndex);

		if (File.Exists(toPath))
		{
			File.Delete(toPath);
		}

		// Any existing target is deleted first because File.Move will not overwrite.
		File.Move(fromPath, toPath);
	}

	/// <summary>
	/// This method copy data from save slot to another slot
	/// </summary>
	/// <param name="fromIndex">From index.</param>
	/// <param name="toIndex">To index.</param>
	public void Copy(int fromIndex, int toIndex)
	{
		string fromPath = GetSlotPath(fromIndex);
		string toPath = GetSlotPath(toIndex);

		if (File.Exists(toPath))
		{
			File.Delete(toPath);
		}

		// The target was deleted above because File.Copy without overwrite would throw.
		File.Copy(fromPath, toPath);
	}
}
