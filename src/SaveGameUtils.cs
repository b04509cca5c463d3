using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

public class SaveGameUtils
{
    /// <summary>
    /// Root for all save files: "&lt;persistentDataPath&gt;/save/&lt;game name&gt;".
    /// </summary>
    private static readonly string SaveDir = Application.persistentDataPath + "/save/";

	public enum RomIndex
	{
            Shinobi
	}

	public static void SaveGameAtIndex(RomIndex rom, string data)
	{
      	
	}

    /// <summary>
    /// Joins with '\n' and no trailing separator. An empty array throws IndexOutOfRangeException at
    /// the last element.
    /// </summary>
    public static string StringArraySerialize(string[] array)
    {
        var builder = new StringBuilder();
        for(int i = 0; i < array.Length - 1; i++)
        {
            builder.Append(array[i]);
            builder.Append("\n");
        }
        builder.Append(array[array.Length - 1]);
        return builder.ToString();
    }

    /// <summary>
    /// Inverse of StringArraySerialize; items containing '\n' do not split back the same.
    /// </summary>
    public static string[] StringArrayDeserialize(string serializedStringArray)
    {
        return serializedStringArray.Split(new char[]{'\n'});
    }

    private static string GetGameNameForRomIndex(RomIndex romIndex)
    {
        // An unknown index gives an empty name, so the path is the save root itself.
        string name = string.Empty;
        switch(romIndex)
        {
            case RomIndex.Shinobi:
                name = "shinobi";
                break;
        }
        return name;
    }

	public static string GetRomPath(RomIndex romIndex)
    {
        return SaveDir + GetGameNameForRomIndex(romIndex);
    }

    /// <summary>
    /// Gets the save files path.
    /// </summary>
    /// <returns>The save files path.</returns>
    /// <param name="romIndex">Rom index.</param>
	public static List<string> GetSaveFilesPath(RomIndex romIndex)
    {
		string path = GetRomPath(romIndex);
		// Creates the folder first so GetFiles does not throw; a new game returns an empty list.
		if (!Directory.Exists (path)) 
		{
            PhoenixDebug.Log("SAVELOAD", "GetSaveFilesPath() - Create directory");
			Directory.CreateDirectory (path);
		}

       // Only files directly in the game folder, not in slot subfolders.
       var files = new List<string>(Directory.GetFiles(path, "*.sav"));
        PhoenixDebug.Log("SAVELOAD", "Size = " + files.Count);
        return files;
    }

    /// <summary>
    /// Create Slot Directory if not exisited.
    /// </summary>
    /// <param name="romIndex">Rom index.</param>
    /// /// <param name="slot">Slot number</param>
	public static void CreateSlotDirectory(RomIndex romIndex, int slot)
    {
		string path = GetRomPath(romIndex) + "/" + slot.ToString();
		if (!Directory.Exists (path)) 
		{
            PhoenixDebug.Log("SAVELOAD", "CreateSlotDirectory() - Create directory");
			Directory.CreateDirectory (path);
		}
    }

    /// <summary>
    /// Determines whether is file exist the specified filePath.
    /// </summary>
    /// <returns><c>true</c> if is file exist the specified filePath; otherwise, <c>false</c>.</returns>
    /// <param name="filePath">File full path.</param>
    public static bool IsFileExist(string filePath)
    {
        return File.Exists(filePath);
    }

    public static DateTime GetFileCreateDate(string filePath)
    {
        return File.GetCreationTime(filePath);
    }

    public static DateTime GetFileModifyDate(string filePath)
    {
        return File.GetLastWriteTime(filePath);
    }

    public static long GetFileSize(string filePath)
    {
        FileInfo fileInfo = new FileInfo(filePath);
        // fileInfo is never null after new; Length throws FileNotFoundException for a missing
        // file.
        return fileInfo != null ? fileInfo.Length : 0;
    }

	/// <summary>
	/// Gets the full file path.
	/// </summary>
	/// <returns>The full file path.</returns>
	/// <param name="fileName">File name.</param>
	/// <param name="index">Index.</param>
	public static string GetFullFilePath(string fileName, RomIndex index)
	{
		string file = string.Empty;
		string path = GetRomPath (index);
		file = path + "/" + fileName;
		// ".sav" is added unless the name already contains it anywhere, e.g. "a.save" is left
		// unchanged.
		if (!fileName.Contains (".sav")) 
		{
			file += ".sav";
		}
		return file;
	}
  
	/// <summary>
	/// Gets the full file path for  at slot.
	/// </summary>
	/// <returns>The full file path.</returns>
	/// <param name="fileName">File name.</param>
	/// <param name="index">Index.</param>
	/// <param name="slot">Slot.</param>
	public static string GetFullFilePath(string fileName, RomIndex index, int slot)
	{
		string file = string.Empty;
		string path = GetRomPath (index);
		// Slot files sit in "<game>/<slot>/"; CreateSlotDirectory makes that folder.
		file = path + "/" + slot.ToString() + "/" + fileName;
		if (!fileName.Contains (".sav")) 
		{
			file += ".sav";
		}
		return file;
	}

	/// <summary>
	/// Gets the slot directory path.
	/// </summary>
	/// <returns>The slot directory path.</returns>
	/// <param name="index">Index.</param>
	/// <param name="slot">Slot.</param>
	public static string GetSlotDirectoryPath(RomIndex index, int slot)
	{
		string file = string.Empty;
		string path = GetRomPath (index);
		file = path + "/" + slot.ToString();
		return file;
	}

    /// <summary>
    /// Deletes the file.
    /// </summary>
    /// <returns><c>true</c>, if file was deleted, <c>false</c> otherwise.</returns>
    /// <param name="filePath">File path.</param>
    public static bool DeleteFile(string filePath)
    {
        bool result = false;

        // Returns false, without throwing, when there is no file.
        if (IsFileExist(filePath))
        {
            File.Delete(filePath);
            result = true;
        }

        return result;
    }
}
