/*
 * Keeps the pieces of a screenshot and sharing flow. IsLoggedIn returns false, and the login,
 * share and invite handlers have empty bodies. The screenshot step loads raw bytes from tempData
 * into a 320×240 RGB24 texture. It then mirrors the texture left to right and rotates it half a
 * turn, which nets out as a top-to-bottom flip.
 */
using Zenject;
using DragonU3DSDK.Network.API.ILib;
using DragonU3DSDK.Network.API;
using CaldeZa;
using MyClasses;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using DragonU3DSDK.Storage;
using DragonU3DSDK;

public class FacebookManager : MonoBehaviour
{
    public bool IsLoggedIn
    {
        get
        {
            return false;
        }
    }
        
    string AppLinkURL
    {
        get
        {
            return GameConfigs.facebookAppLinkURL;
        }
    }

    string AppImageURL
    {
        get
        {
            return GameConfigs.facebookAppImageURL;
        }
    }
    
    [Inject]
    public GameManager mGamemanager;

    public bool IsInitialized;

    Texture2D CurScreenshot;
    
    bool DoRequireShare;
    bool DoRequireInvite;
    Dictionary<string, object> FBInviteConfigDic;

    // store temp data
    public byte[] tempData = new byte[320 * 240 * 3];

    /// <summary>
    /// FacebookSignIn sets this before OnClickFB, so that the sign-in button can refresh its label.
    /// </summary>
    public Action mAccountStatusCallback;

    #region MonoBehaviour functions

    void Awake()
    {
    }

    void Start()
    {
        // Must run before CreateScreenShot, which loads into this texture.
        CurScreenshot = new Texture2D(320, 240, TextureFormat.RGB24, false);
    }

    void InitFB()
    {
    }

    void CreateScreenShot()
    {
        CurScreenshot.LoadRawTextureData(tempData);
        // Each step builds a new texture. The first maps pixel (i, j) to (319−i, j), and the
        // second then maps that to (i, 239−j). The corner (0, 0) therefore ends at (0, 239).
        CurScreenshot = FlipScreenshot(CurScreenshot);
        CurScreenshot = UpSideDownScreenshot(CurScreenshot);
    }

    void ProcessPostScreenshot()
    {
    }

    void UploadScreenshot()
    {
    }

    void ShareScreenshotToFB(string imageUrl)
    {
    }

    Texture2D FlipScreenshot(Texture2D screenshot)
    {
        var flippedScreenshot = new Texture2D(screenshot.width, screenshot.height, TextureFormat.RGB24, false);
        int xN = flippedScreenshot.width;
        int yN = flippedScreenshot.height;

        for (int i = 0;i < xN;i++)
        {
            for (int j = 0;j < yN;j++)
            {
                // Mirrors across the vertical centre line. Rows keep their place.
                flippedScreenshot.SetPixel(xN - i - 1, j, screenshot.GetPixel(i, j));
            }
        }
        flippedScreenshot.Apply();

        return flippedScreenshot;
    }

    Texture2D UpSideDownScreenshot(Texture2D screenshot)
    {
        var upSideDownScreenshot = new Texture2D(screenshot.width, screenshot.height, TextureFormat.RGB24, false);
        int xN = upSideDownScreenshot.width;
        int yN = upSideDownScreenshot.height;

        for (int i = 0; i < xN; i++)
        {
            for (int j = 0; j < yN; j++)
            {
                // Mirrors both axes, which is a half-turn rotation.
                upSideDownScreenshot.SetPixel(xN - i - 1, yN - j - 1, screenshot.GetPixel(i, j));
            }
        }
        upSideDownScreenshot.Apply();

        return upSideDownScreenshot;
    }

    void ResetVariables()
    {
        DoRequireShare = false;
        DoRequireInvite = false;
    }

    #endregion

    #region Handling Button Action

    public void OnClickFB()
    {
    }

    void OnLogin()
    {
    }

    void OnLogout()
    {
    }

    IEnumerator WaitForLogoutCallback()
    {
        yield return null;
    }

    public void OnShare()
    {
    }

    public void OnInvite()
    {
    }

    void CallAppInvite()
    {
    }

    #endregion

    void InitCallback()
    {
    }

    void OnHideUnity(bool isGameShown)
    {
    }
}
