/*
 * Tracks the file paths of MAX_SLOT save slots and persists them in PlayerPrefs under slots_key as
 * one serialized string array, where an empty string marks a free slot. SaveSlot clears the slot's
 * old files, builds the path from the slot index, asks phoenixManager to save there and records
 * the path right away. CheckSlots and NumberOfSaves drop paths whose files no longer exist.
 * Screenshots sit beside each ".sav" file under the same name with ".png", encoded from a raw
 * 320×240 RGB24 frame.
 */
using UnityEngine;
using System;
using System.IO;

public class SaveManager : MonoBehaviour
{
    public PhoenixManager phoenixManager;
    public const string slots_key = "slots_key";
    public const int MAX_SLOT = 3; // CHANGE THIS CONST INT IF YOU NEED MORE SAVE SLOT

    const int WIDTH = 320;
    const int HEIGHT = 240;
    
    string loadFilePath;
    int lastSaveSlot;
    string[] slotFilePaths;
    Texture2D tempTexture;
    /// <summary>
    /// RGB24 uses three bytes per pixel, so one frame is 320 × 240 × 3 = 230,400 bytes.
    /// </summary>
    byte[] tempData = new byte[WIDTH * HEIGHT * 3];

    #region properties
    public int LastSaveSlot { get { return lastSaveSlot; } }
    public string LoadFilePath
    {
        get { return loadFilePath; }
        set { loadFilePath = value; }
    }

    public string[] SlotFilePaths
    { 
        get { return slotFilePaths; }
    }
    #endregion

    #region Initialize

    void Start () {
        tempTexture = new Texture2D(WIDTH, HEIGHT, TextureFormat.RGB24, false);
        loadFilePath = string.Empty;
        LoadFilePathFromPref();
        phoenixManager = null;
    }
    #endregion
    #region File System

    public void SaveFilePathToPref()
    {
        PlayerPrefs.SetString(slots_key,SaveGameUtils.StringArraySerialize(slotFilePaths));
    }

    /// <summary>
    /// Runs CheckSlots first, so stale paths are not counted: paths "a.sav", "" and "c.sav" with
    /// c.sav missing give 1.
    /// </summary>
    public int NumberOfSaves()
    {
      int saveAmount = 0;
      CheckSlots();
      foreach(var path in slotFilePaths)
      {
        if(!path.Equals(String.Empty))
        {
          saveAmount++;
        }
      }
      return saveAmount;
    }

    /// <summary>
    /// Empty slots are set before reading the pref, so with no stored value, or with data that
    /// fails to parse, the array stays at MAX_SLOT empty entries; otherwise its length comes from
    /// the stored data.
    /// </summary>
    public void LoadFilePathFromPref()
    {
        // Create new File Slots
        slotFilePaths = new string[MAX_SLOT];
        // Set to empty string
        for (int i=0; i < slotFilePaths.Length; i++)
        {
            slotFilePaths[i] = string.Empty;
        }

        string pref_slots = PlayerPrefs.GetString(slots_key, string.Empty);
        try
        {
            if (pref_slots != string.Empty)
            {
                slotFilePaths = SaveGameUtils.StringArrayDeserialize(pref_slots);
            }
        }

        catch(Exception ex)
        {
            PhoenixDebug.Log("[GameSave] Parse Error : " + ex);
        }
    }

    //when this file is loaded, check for any corrupt files and null their cache
    public void CheckSlots()
    {
        PhoenixDebug.Log("[GameSave] Checking slot ");
        for(int i = 0; i < slotFilePaths.Length; i++)
        {
            // Only non-empty entries whose file is missing get cleared, and the change is not
            // saved to PlayerPrefs here.
            if (slotFilePaths[i] != string.Empty && !SaveGameUtils.IsFileExist(slotFilePaths[i]))
            {
                PhoenixDebug.Log("[GameSave] Slot" + slotFilePaths[i] + "is not exist");
                slotFilePaths[i] = string.Empty;
            }
        }
    }

    /// <summary>
    /// Returns the delete result when a file existed; a slot with no file is just cleared and
    /// counts as success.
    /// </summary>
    public bool DeleteSlot(int slot)
    {
        if(SaveGameUtils.IsFileExist(slotFilePaths[slot]))
        {
            // Replace swaps every ".sav" in the path, not only the extension.
            string screenshotPath = slotFilePaths[slot].Replace(".sav", ".png");
            if(SaveGameUtils.IsFileExist(screenshotPath))
            {
                SaveGameUtils.DeleteFile(screenshotPath);
            }
            bool status = SaveGameUtils.DeleteFile(slotFilePaths[slot]);
            slotFilePaths[slot] = string.Empty;
            return status;
        }
        slotFilePaths[slot] = string.Empty;
        return true;
    }
    #endregion

    /// <summary>
    /// Matches exact strings and returns -1 when none match; an empty filepath matches the first
    /// free slot.
    /// </summary>
    public int FilepathToSlot(string filepath)
    {
        for(int i = 0; i < slotFilePaths.Length; i++)
        {
            if (slotFilePaths[i] == filepath)
                return i;
        }
        return -1;
    }

    public bool SaveScreenshot(string filepath)
    {
        // A path without ".sav" is used unchanged as the PNG target.
        if(filepath.Contains(".sav"))
        {
            filepath = filepath.Replace(".sav", ".png");
        }
        // Any failure in fetching, loading or writing is logged and reported as false.
        try
        {
            tempData = phoenixManager.GetRawImgData();
            tempTexture.LoadRawTextureData(tempData);
            File.WriteAllBytes(filepath, tempTexture.EncodeToPNG());
        }
        catch(Exception e)
        {
            PhoenixDebug.Log("[GameSave] Save Screenshot Error" + e);
            return false;
        }
        return true;
    }

    //save game progress to slot
    public bool SaveSlot(int slot, SaveStateCompleted onSaveCompletedCallback)
    {
        if (!DeleteSlot(slot))
        {
            PhoenixDebug.Log("[GameSave] Delete slot failed");
            return false;
        }
        PhoenixDebug.Log("[GameSave] Delete slot successful");
        // The path depends only on the slot index, so a new save lands where the deleted one was.
        string path = SaveGameUtils.GetFullFilePath(slot.ToString(), SaveGameUtils.RomIndex.Shinobi, slot);
        PhoenixDebug.Log("[GameSave] File path to Save: "+path);
        SaveGameUtils.CreateSlotDirectory(SaveGameUtils.RomIndex.Shinobi, slot);
        phoenixManager.SaveGame(path, onSaveCompletedCallback);
        // The path is recorded and persisted as soon as SaveGame returns, before any result of the
        // save is known.
        slotFilePaths[slot] = path;
        SaveFilePathToPref();
        lastSaveSlot = slot;
        return true;
    }
}
