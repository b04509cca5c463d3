/*
 * Keeps up to MAX_SLOT local save slots in step with PhoenixSDK cloud cells, pairing slot i with
 * the i-th cell of the list. SyncSaves downloads, uploads or skips each slot by comparing the
 * cloud date with the date of the last sync stored in PlayerPrefs, and WaitForDownload polls the
 * isDownloaded flags until every transfer has reported or MAX_WAIT_SECOND has passed. SaveToCloud
 * fetches the cell list, saves the slot locally through SaveManager, and the save callback sets
 * saveStatus. Update then hands off to OnLocalSaveCompleteCallBack, which uploads. currentSlot and
 * currentOnSuccess carry the request between these steps and are reset after the upload.
 */
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using CaldeZa;
using System.Globalization;
using System.Threading;

public class CloudSaveManager : MonoBehaviour
{
    #region Zenject Bind
    [Zenject.Inject] PhoenixSDK Sdk;
    [Zenject.Inject] SaveManager saveManager;
    #endregion

    #region Variable
    public const int MAX_SLOT = 3; // CHANGE THIS CONST INT IF YOU NEED MORE SAVE SLOT
    /// <summary>
    /// Per-slot flag where true means no transfer is pending; SyncSaves sets all to true and clears
    /// only the slots it starts a download or upload for.
    /// </summary>
    private bool[] isDownloaded;
    private PhoenixSDK.PlatformOS platform;
    #region Update Save Variable
    public const string cloud_save_upload_date = "cloud_save_upload_date";
    /// <summary>
    /// Per-slot date string of the copy last synced, in "dd/MM/yyyy HH:mm:ss"; empty means this
    /// device never synced that slot, or its last download failed, so the cloud copy wins.
    /// </summary>
    private string[] slotToUpdateDate;
    #endregion
    /// <summary>
    /// Filled by SyncSaves, SaveToCloud's cell list and each upload; OnLocalSaveCompleteCallBack
    /// reads the cell id from here, and a slot with no cell yet uploads to a new one.
    /// </summary>
    private CloudCellUploadResult[] slotToCellUploadResult;
    private const int MAX_WAIT_SECOND = 5;     // THIS IS MAXIMUM WAITING TIME BEFORE GIVE UP SYNC SAVES, OR PROBLEM WITH SLOWLY DOWNLOAD OR UPLOAD  
    /// <summary>
    /// currentSlot -1 means no SaveToCloud is in progress; it and currentOnSuccess are set in
    /// SaveToCloud's cell-list callback and read when the upload finishes.
    /// </summary>
    private int currentSlot = -1;
    private Action<bool> currentOnSuccess;
    /// <summary>
    /// Set from SaveManager's save callback and read in Update, so the upload starts from Update on
    /// a later frame and not inside that callback.
    /// </summary>
    private bool saveStatus;
    public enum CloudSaveError
    {
        SDK_NOT_AUTHENTICATED,
        CANT_GET_CELL_LIST,
        NO_FREE_SAVE_SLOT,
        BUSY_SAVING_TO_CLOUD,
        DOWNLOAD_TIMEOUT,
    }
    #endregion

    #region Initialize
    /// <summary>
    /// slotToUpdateDate must exist before LoadUploadDateFromPlayerPref, whose empty-pref branch
    /// fills the array in place; a stored value instead replaces it with an array whose length
    /// comes from the data.
    /// </summary>
    void Start()
    {
        isDownloaded = new bool[MAX_SLOT];
        slotToUpdateDate = new string[MAX_SLOT];
        LoadUploadDateFromPlayerPref();
        slotToCellUploadResult = new CloudCellUploadResult[MAX_SLOT];
        // tvOS maps to UNKNOWN, and every platform not listed, the editor included, maps to PC.
        switch (Application.platform)
        {
            case RuntimePlatform.Android: platform = PhoenixSDK.PlatformOS.Android; break;
            case RuntimePlatform.IPhonePlayer: platform = PhoenixSDK.PlatformOS.iOS; break;
            case RuntimePlatform.tvOS: platform = PhoenixSDK.PlatformOS.UNKNOWN; break;
            default: platform = PhoenixSDK.PlatformOS.PC; break;
        }
    }
    
    /// <summary>
    /// Persists every slot's sync date in one string, so each change to a single slot rewrites the
    /// whole array.
    /// </summary>
    private void SaveUploadDateToPlayerPref()
    {
        PlayerPrefs.SetString(cloud_save_upload_date, SaveGameUtils.StringArraySerialize(slotToUpdateDate));
    }

    private void LoadUploadDateFromPlayerPref()
    {
        string dataStr = PlayerPrefs.GetString(cloud_save_upload_date, string.Empty);
        // With no stored value, each slot starts empty, which SyncSaves treats as never synced, so
        // the cloud copy wins.
        if (dataStr == string.Empty)
        {
            for (int i = 0; i < slotToUpdateDate.Length; i++)
            {
                slotToUpdateDate[i] = string.Empty;
            }
        }

        else
        {
            slotToUpdateDate = SaveGameUtils.StringArrayDeserialize(dataStr);
        }
    }
    #endregion

    #region Scripts
    public CloudCellUploadResult ConvertCellDataResultToUploadResult(CloudCellDataResult data) // THIS FUNCTION CONVERTS DOWNLOADED SAVE TO UPLOADED SAVE
    {
        return new CloudCellUploadResult
        {
            id = data._id,
            datePlayUpdate = data.datePlayUpdate,
            fileUrl = data.fileUrl
        };
    }
    /// <summary>
    /// Both helpers start a thread and do not join it, so they return before the compression or
    /// decompression has finished.
    /// </summary>
    private void CompressThreadSpawn(string filepath)
    {
        ThreadStart thread_function = new Compressor { filePathToWork = filepath }.DoCompress;
        Thread thread = new Thread(thread_function);
        thread.Start();
    }

    private void DecompressThreadSpawn(string filepath)
    {
        ThreadStart thread_function = new Compressor { filePathToWork = filepath }.DoDecompress;
        Thread thread = new Thread(thread_function);
        thread.Start();
    }


    /// <summary>
    /// Writes the bytes that came back to path, then marks slot i done; decompression, when on,
    /// finishes in the same frame, before WaitForDownload sees the flag. A failed download writes
    /// nothing, clears the slot's sync date and leaves the slot not done, so the wait reports a
    /// failure and the next sync fetches the cloud copy again.
    /// </summary>
    IEnumerator DownloadFile(string path, CloudCellDataResult cellData, int i)
    {
        PhoenixDebug.Log("[GameSave] URL: " + cellData.fileUrl);
        WWW www = new WWW(cellData.fileUrl);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            slotToUpdateDate[i] = string.Empty;
            SaveUploadDateToPlayerPref();
            yield break;
        }
        File.WriteAllBytes(path, www.bytes);
        PhoenixDebug.Log("[GameSave] Download done");
        PhoenixDebug.Log("[GameSave] Downloaded Path : " + path);
        isDownloaded[i] = true;
        if (GameManager.usingCompression)
        {
            // path already carries the ".gz" suffix here when compression is on, while the slot
            // keeps its plain path.
            Compressor.Decompress(path);
        }
    }

    /// <summary>
    /// Returns false on the first pending slot; an array with no slots counts as all done.
    /// </summary>
    private bool CheckAllDownloaded()
    {
        foreach (bool isDL in isDownloaded)
        {
            if (isDL == false)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Checks the flags once per frame from the time it starts; when more than MAX_WAIT_SECOND (5)
    /// seconds pass, it reports DOWNLOAD_TIMEOUT and stops. Transfers still running go on and may
    /// set their flags later. For example, a transfer that ends at 3.2 s lets the loop exit and
    /// onSuccess run, while one still pending at 5.01 s gets onFail instead.
    /// </summary>
    IEnumerator WaitForDownload(
        UnityAction onSuccess = null,
        UnityAction<CloudSaveError> onFail = null)
    {
        var startTime = DateTime.Now;
        while (!CheckAllDownloaded())
        {
            PhoenixDebug.Log("[GameSave] Result:" + CheckAllDownloaded());
            
            // The check runs only while a transfer is pending, so a wait that finishes fast never
            // reaches the timeout.
            if ((DateTime.Now - startTime).TotalSeconds > MAX_WAIT_SECOND)
            {
                PhoenixDebug.Log("[GameSave] Download time out ");
                if(!CheckAllDownloaded() && (onFail != null))
                {
                    onFail.Invoke(CloudSaveError.DOWNLOAD_TIMEOUT);
                }
                yield break;
            }
            PhoenixDebug.Log("[GameSave] WaitForDownload");
            yield return null;
        }
        // After the loop exits normally, this holds, so onSuccess runs once.
        if (CheckAllDownloaded())
        {
            PhoenixDebug.Log(
                "[GameSave] All Download/upload successfully! after " +
                (DateTime.Now - startTime).TotalSeconds +
                " seconds!");
            if (onSuccess != null)
                onSuccess.Invoke();
        }
        yield break;
    }
    
    /// <summary>
    /// Returns -1 when the SDK is not authenticated; otherwise it returns -2 at once, before the
    /// cell list arrives, and the outcome comes only through onSuccess or onFail.
    /// </summary>
    public int SyncSaves(
        UnityAction onSuccess = null,
        UnityAction<CloudSaveError> onFail = null)
    {
        PhoenixDebug.Log("[GameSave] <color=#00FF00FF>BEGIN SYNC SAVE</color>");
        // Clears slot paths whose files are gone, so below they count as empty slots and get a
        // cloud download instead of a date comparison.
        saveManager.CheckSlots();
        
        if (Sdk.IsAuthenticated)
        {
            
            Sdk.GetGameCellList((IList<CloudCellDataResult> cellList) =>
            {
                PhoenixDebug.Log("[GameSave] Get cell list successfully !");
                PhoenixDebug.Log("[GameSave] Cell list count : " + cellList.Count);
                // All flags start as done, so slots that need no transfer never hold up
                // WaitForDownload.
                for(int i = 0 ; i < isDownloaded.Length; i++) {
                    isDownloaded[i] = true;
                }

                // With no cloud cells and no local saves there is nothing to sync, and onSuccess
                // runs at once without the wait.
                if (cellList.Count > 0 || saveManager.NumberOfSaves() > 0)
                {
                    for (int i = 0; i < MAX_SLOT; i++)
                    {
                        // Cells pair with slots by list position only: cell 0 with slot 0, and so
                        // on; extra cells beyond MAX_SLOT are ignored.
                        if (i < cellList.Count)
                        {
                            PhoenixDebug.Log("[GameSave] Iterate cell [" + i + " ]");
                            CloudCellDataResult cellData = cellList[i];
                            slotToCellUploadResult[i] = ConvertCellDataResultToUploadResult(cellList[i]);
                            // An empty local slot gets a new path and the cloud date as its sync
                            // date, then a download; the path is stored before the download ends.
                            if (saveManager.SlotFilePaths[i].Equals(string.Empty))
                            {
                                PhoenixDebug.Log("[GameSave] Download cloud save to local");
                                SaveGameUtils.CreateSlotDirectory(SaveGameUtils.RomIndex.Shinobi, i);
                                string localFilePath = SaveGameUtils.GetFullFilePath(i.ToString(), SaveGameUtils.RomIndex.Shinobi, i);
                                saveManager.SlotFilePaths[i] = localFilePath;
                              slotToUpdateDate[i] = cellData.datePlayUpdate;
                              SaveUploadDateToPlayerPref();
                                
                                isDownloaded[i] = false;
                                if (GameManager.usingCompression)
                                {
                                    localFilePath += ".gz";
                                }
                                StartCoroutine(DownloadFile(localFilePath, cellData, i));
                            }
                            else
                            {
                              PhoenixDebug.Log("[GameSave] Cloud date: " + slotToCellUploadResult[i].datePlayUpdate);
                              // The cloud date must be in exactly this form, "dd/MM/yyyy
                              // HH:mm:ss"; ParseExact throws on any other form.
                              DateTime cloudDateTime = DateTime.ParseExact(slotToCellUploadResult[i].datePlayUpdate,
                                "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                              PhoenixDebug.Log("[GameSave] Parse Cloud Date Result: Date: " + cloudDateTime.ToString());
                              PhoenixDebug.Log("[GameSave] Slot to update " + slotToUpdateDate[i]);
                              int compare;
                              if(slotToUpdateDate[i].Equals(String.Empty))
                              {
                                  // update from cloud
                                  compare = 1;
                              } 
                              else
                              {
                                  DateTime localDateTime =  DateTime.ParseExact(slotToUpdateDate[i],"dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                  PhoenixDebug.Log("[GameSave] Parse Local Date Result: Date: " + localDateTime.ToString());
                                  compare = DateTime.Compare(
                                      cloudDateTime,
                                      localDateTime);
                              }
                              
                              PhoenixDebug.Log("[GameSave] Compare Result: " + compare);
                              // Compare is cloud against the last synced date, not the file's own
                              // time: a cloud time of 10:00:00 against a stored 10:05:00 on the
                              // same day gives -1, so the local file is uploaded; reversed, it
                              // gives 1 and the cloud copy is downloaded.
                              if (compare < 0) // Old Date Has smaller value
                              {
                                  PhoenixDebug.Log("[GameSave] Upload and overwrite cloud save");
                                  isDownloaded[i] = false;
                                  string filePath = saveManager.SlotFilePaths[i];
                                  if (GameManager.usingCompression)
                                  {
                                      Compressor.Compress(saveManager.SlotFilePaths[i]);
                                      filePath += ".gz"; // For Compress filepath
                                  }
                                  // The lambda would otherwise capture the loop variable i, which
                                  // a for loop shares across iterations, and see its final value
                                  // MAX_SLOT when the callback runs.
                                  int uploadSlot = i;
                                  Sdk.UploadSave(
                                      filePath, 
                                      null,
                                      0,
                                      platform,
                                      (CloudCellUploadResult cloudSaveUploadResult) =>
                                      {
                                          // Only this success callback sets the flag, and no
                                          // failure handler is passed, so a failed upload leaves
                                          // the slot pending until WaitForDownload times out.
                                          slotToCellUploadResult[uploadSlot] = cloudSaveUploadResult;
                                          isDownloaded[uploadSlot] = true;
                                          slotToUpdateDate[uploadSlot] = cloudSaveUploadResult.datePlayUpdate;
                                          SaveUploadDateToPlayerPref();
                                      }
                                  );
                              }
                              else if (compare > 0) // Download Cloud Save To Local
                              {
                                  PhoenixDebug.Log("[GameSave] Overwrite local save");
                                  isDownloaded[i] = false;
                                  if (GameManager.usingCompression)
                                  {
                                      StartCoroutine(DownloadFile(saveManager.SlotFilePaths[i]+".gz", cellData, i));
                                  }
                                  else
                                  {
                                      StartCoroutine(DownloadFile(saveManager.SlotFilePaths[i], cellData, i));
                                  }
                                  // The sync date is recorded before the download finishes; a
                                  // failed download clears it again (DownloadFile).
                                  slotToUpdateDate[i] = cellData.datePlayUpdate;
                                  SaveUploadDateToPlayerPref();
                              }
                              else
                              {
                                  PhoenixDebug.Log("[GameSave] Same time don't need to do anything");
                              }
                            }
                        }
                        else
                        {
                            // A local save with no cell at its index is uploaded with a null cell
                            // id; the callback records the cell that comes back.
                            if (!saveManager.SlotFilePaths[i].Equals(string.Empty))
                            {
                                PhoenixDebug.Log("[GameSave] Upload unsynced save to cloud");
                                SaveGameUtils.CreateSlotDirectory(SaveGameUtils.RomIndex.Shinobi, i);
                                // The upload path is rebuilt from the slot index, while
                                // compression reads the stored path, so both point at the same
                                // file only when the stored path follows the standard layout.
                                string localFilePath = SaveGameUtils.GetFullFilePath(i.ToString(), SaveGameUtils.RomIndex.Shinobi, i);
                                isDownloaded[i] = false;
                                if (GameManager.usingCompression)
                                {
                                    Compressor.Compress(saveManager.SlotFilePaths[i]);
                                    localFilePath += ".gz";
                                }
                                
                                int uploadSlot = i;
                                Sdk.UploadSave(
                                    localFilePath, 
                                    null,
                                    0,
                                    platform,
                                    (CloudCellUploadResult cloudSaveUploadResult) =>
                                    {
                                        slotToCellUploadResult[uploadSlot] = cloudSaveUploadResult;
                                        isDownloaded[uploadSlot] = true;
                                        slotToUpdateDate[uploadSlot] = cloudSaveUploadResult.datePlayUpdate;
                                        SaveUploadDateToPlayerPref();
                                    }
                                );
                                // Records the uploaded path as the slot's path; with compression
                                // on, that is the ".gz" name.
                                saveManager.SlotFilePaths[i] = localFilePath;
                            }
                        }
                    }
                    // Persists the slot paths in one go, including the new paths given to slots
                    // whose downloads are still running.
                    saveManager.SaveFilePathToPref();
                    StartCoroutine(WaitForDownload(onSuccess, onFail));
                }
                else
                {
                    // For no wait situation
                    if (onSuccess != null)
                        onSuccess.Invoke();
                }
                
            }, (int errorCode, string msg) =>
            {
                PhoenixDebug.Log("[GameSave] ErrorCode: " + errorCode + " msg: " + msg);
                if (onFail != null)
                    onFail.Invoke(CloudSaveError.CANT_GET_CELL_LIST);
            });
        }
        else
        {
            PhoenixDebug.Log("[GameSave] SDK is not authenticated");
            if(onFail != null) 
                onFail.Invoke(CloudSaveError.SDK_NOT_AUTHENTICATED);
            return -1;
        }
        return -2;
    }

    /// <summary>
    /// saveStatus is not touched here; Update clears it separately.
    /// </summary>
    private void ResetCarriedVariables()
    {
        currentSlot = -1;
        currentOnSuccess = null;
    }

    /// <summary>
    /// Called only from Update, with a true status, so the failure branch runs only on a direct
    /// call.
    /// </summary>
    private void OnLocalSaveCompleteCallBack(bool status)
    {
        if (!status)
        {
            ResetCarriedVariables();
            PhoenixDebug.Log("[GameSave] Save Error");
            return;
        }

        // A -1 slot means no SaveToCloud request is carried, so nothing uploads.
        if (currentSlot < 0 || currentSlot > MAX_SLOT)
        {
            PhoenixDebug.Log("[GameSave] Current Slot Corrupted! in asyn call of save");
            return;
        }

        string file_Path = saveManager.SlotFilePaths[currentSlot];
        string cellId = string.Empty;
        PhoenixDebug.Log(file_Path);
        PhoenixDebug.Log("[GameSave] Current slot " + currentSlot);
        PhoenixDebug.Log("[GameSave] slot to cell upload result " + slotToCellUploadResult);
        // Filled for this slot by SyncSaves or SaveToCloud's cell list; a slot with no cloud cell
        // keeps the empty id, so the upload makes a new cell.
        if (slotToCellUploadResult[currentSlot] != null)
            cellId = slotToCellUploadResult[currentSlot].id;
        PhoenixDebug.Log("[GameSave] Cell id" + cellId);
        // The upload reads the compressed file that SaveToCloud's save callback produced beside
        // the plain one.
        if (GameManager.usingCompression)
        {
            file_Path += ".gz";
        }
        // Copied because the success callback resets currentSlot before or while later requests
        // arrive.
        int uploadSlot = currentSlot;
        Sdk.UploadSave(
            file_Path,
            cellId,
            0,
            platform,
            (CloudCellUploadResult data) =>
            {
                PhoenixDebug.Log("[GameSave] Upload successfully");
                slotToCellUploadResult[uploadSlot] = data;
                slotToUpdateDate[uploadSlot] = data.datePlayUpdate;
                SaveUploadDateToPlayerPref();
                saveManager.SaveFilePathToPref();
                // onSuccess is called only with true; on an upload error it is dropped without a
                // call.
                if (currentOnSuccess != null)
                {
                    currentOnSuccess.Invoke(true);
                }

                ResetCarriedVariables();
            },
            (int errorCode, string msg) =>
            {
                PhoenixDebug.Log("[GameSave] ErrorCode: " + errorCode + " msg: " + msg);
                ResetCarriedVariables();
            }
        );
    }

    /// <summary>
    /// Fetches the cell list first, so the upload can reuse the cell id that sits at this slot's
    /// index; this needs an authenticated SDK, else it reports SDK_NOT_AUTHENTICATED and stops.
    /// </summary>
    public void SaveToCloud(int slot,
        Action<bool> onSuccess = null,
        UnityAction<CloudSaveError> onErrorDisplayMessage = null)
    {
        if (!Sdk.IsAuthenticated)
        {
            if(onErrorDisplayMessage != null)
                onErrorDisplayMessage.Invoke(CloudSaveError.SDK_NOT_AUTHENTICATED);
            PhoenixDebug.Log("[GameSave] SDK not authenticated");
            return;
        }
        Sdk.GetGameCellList((IList<CloudCellDataResult> cellList) =>
        {
            PhoenixDebug.Log("[GameSave] Get save list successfully");
            // A newer SaveToCloud call arriving before this upload finishes overwrites these two
            // values, and its callback replaces the first one.
            currentSlot = slot;
            currentOnSuccess = onSuccess;
            if (slot < cellList.Count)
                slotToCellUploadResult[slot] = ConvertCellDataResultToUploadResult(cellList[slot]);
            // A false status leaves saveStatus false, so no upload runs and currentSlot keeps its
            // value until the next request sets it.
            saveManager.SaveSlot(slot,
                (bool status) =>
                {
                    if (GameManager.usingCompression)
                    {
                        // SaveSlot records the slot's path only after this callback, so the path
                        // is built here the way SaveSlot builds it.
                        Compressor.Compress(SaveGameUtils.GetFullFilePath(slot.ToString(), SaveGameUtils.RomIndex.Shinobi, slot));
                    }

                    saveStatus = status;
                });
        }, (int errorCode, string msg) =>
        {
            PhoenixDebug.Log("[GameSave] ErrorCode: " + errorCode + " msg: " + msg);
            if (onErrorDisplayMessage != null)
                onErrorDisplayMessage.Invoke(CloudSaveError.CANT_GET_CELL_LIST);
        });
    }

    /// <summary>
    /// Resets the flag after the call, so each completed local save triggers exactly one upload.
    /// </summary>
    void Update()
    {
        if(saveStatus)
        {
            OnLocalSaveCompleteCallBack(saveStatus);
            saveStatus = false;
        }
    }
    #endregion
}
