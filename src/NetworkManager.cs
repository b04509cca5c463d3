using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Knows whether the device is online. IsConnect is read every frame and on every button press,
/// so it is a cached value, refreshed each frame from the device's reachability. A screen that
/// needs the internet stores its handler in onRetryCallback and opens the no-internet dialog with
/// OnConnectionRetry as the retry button, so one press resumes after reconnecting.
/// </summary>
public class NetworkManager : MonoBehaviour
{
    /// <summary>
    /// How often CheckConnection looks at the connection again while it waits.
    /// </summary>
    private const float CHECK_INTERVAL = 0.25f;

    private static NetworkManager mInstance = null;
    public static NetworkManager Instance
    {
        get
        {
            if (mInstance == null)
            {
                mInstance = FindObjectOfType<NetworkManager>();
            }
            return mInstance;
        }
    }

    private bool mIsConnect;
    private bool mIsChecked;
    private AnalyticsManager mAnalyticsManager;

    /// <summary>
    /// The handler the no-internet dialog's retry runs, with the connection state after the retry.
    /// Only one is kept; each screen that sets it replaces the earlier one.
    /// </summary>
    public Action<bool> onRetryCallback { get; set; }

    public bool IsConnect
    {
        get
        {
            if (!mIsChecked)
            {
                Refresh();
            }
            return mIsConnect;
        }
    }

    private void Awake()
    {
        mInstance = this;
        Refresh();
    }

    private void Update()
    {
        Refresh();
    }

    /// <summary>
    /// Retry button of the no-internet dialogs: looks at the connection again and hands the result
    /// to the stored handler, which is used once.
    /// </summary>
    public void OnConnectionRetry(string data)
    {
        Refresh();
        Action<bool> callback = onRetryCallback;
        onRetryCallback = null;
        if (callback != null)
        {
            callback(mIsConnect);
        }
    }

    /// <summary>
    /// Waits up to timeoutSeconds for the device to be online and reports the result: true as soon
    /// as it is online, false when the time runs out.
    /// </summary>
    public void CheckConnection(Action<bool> onResult, float timeoutSeconds)
    {
        StartCoroutine(_CheckConnection(onResult, timeoutSeconds));
    }

    private IEnumerator _CheckConnection(Action<bool> onResult, float timeoutSeconds)
    {
        float waited = 0f;
        Refresh();
        while (!mIsConnect && waited < timeoutSeconds)
        {
            yield return new WaitForSeconds(CHECK_INTERVAL);
            waited += CHECK_INTERVAL;
            Refresh();
        }
        if (onResult != null)
        {
            onResult(mIsConnect);
        }
    }

    /// <summary>
    /// Reads the device's reachability. A change after the first reading is reported to analytics.
    /// </summary>
    private void Refresh()
    {
        bool connected = Application.internetReachability != NetworkReachability.NotReachable;
        bool changed = mIsChecked && connected != mIsConnect;
        mIsConnect = connected;
        mIsChecked = true;
        if (changed)
        {
            PhoenixDebug.Log("NETWORK", "Connection changed to " + connected);
            if (mAnalyticsManager == null)
            {
                mAnalyticsManager = FindObjectOfType<AnalyticsManager>();
            }
            if (mAnalyticsManager != null)
            {
                mAnalyticsManager.OnInternetConnectChanged(connected);
            }
        }
    }
}
