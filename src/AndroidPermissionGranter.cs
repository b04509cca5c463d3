using UnityEngine;
using System;

/// <summary>
/// This class checks if permissions are granted to access resources such as relative location
/// and asks for user to grant the permissions.
/// </summary>
public class AndroidPermissionGranter : MonoBehaviour
{
	#region public constants

	#region public static Action Callbacks
	/// <summary>
	/// This callback method is called from the java plugin after you trigger a permission request
	/// from this script.
	/// </summary>
	public static Action<string> PermissionRequestCallback = null;
	#endregion

	#region permission type constants
	/// <summary>
	/// Enumerator for the different types of granted permissions
	/// </summary>
	public enum Permission
	{
		/// <summary>
		/// The ordinal values are passed to the Java plugin as ints, so reordering or inserting
		/// members changes which permission is requested.
		/// </summary>
		WRITE_EXTERNAL_STORAGE,
		ACCESS_COARSE_LOCATION,
	}

	/// <summary>
	/// String constants defined inside the java plugin
	/// </summary>
	private const string WRITE_EXTERNAL_STORAGE  = "WRITE_EXTERNAL_STORAGE";
	/// <summary>
	/// These string names are not referenced here; they only mirror the Java side's names.
	/// </summary>
	private const string ACCESS_COARSE_LOCATION = "ACCESS_COARSE_LOCATION";

	/// <summary>
	/// Granting permission succeeded or the user has already granted the permission prior to the request.
	/// </summary>
	public const string PERMISSION_GRANTED = "PERMISSION_GRANTED";

	/// <summary>
	/// User has clicked on NEVER ASK AGAIN and denied the permissions. User will have to go into
	/// his/her phone settings to grant permissions if this happens.
	/// </summary>
	public const string PERMISSION_DENIED_NEVER_ASK_AGAIN = "PERMISSION_DENIED_NEVER_ASK_AGAIN";

	/// <summary>
	/// User has denied the permission but android has not enabled NEVER ASK AGAIN. User can be
	/// prompted again with an explanation as to why permissions are required for the app since there
	/// is a high possibility that the user will grant the permissions on the second prompt.
	/// </summary>
	public const string PERMISSION_DENIED = "PERMISSION_DENIED";
	#endregion

	#region noodle constants
	/// <summary>
	/// Name of the game object that receives the permission callback from the java plugin
	/// </summary>
	private const string NOODLE_PERMISSION_GRANTER = "GameCore(Clone)";
	#endregion

	#endregion

	#region unity methods
	public void Awake()
	{
	}

	/// <summary>
	/// Sets up the connection to the java plugin if it has not been done yet
	/// </summary>
	void OnEnable()
	{
		if (!initialized)
		{
			initialize();
		}
	}
	#endregion
	#region public methods
	/// <summary>
	/// Checks to see if the requested permissions is already granted. If not, then the method returns
	/// false meaning that a permission request is necessary.
	/// </summary>
	/// <param name="permission">Permission to check for whether or not the user has granted the permission</param>
	/// <returns>True if permission is already granted for the app. False if not.</returns>
	public static bool IsPermissionGranted(Permission permission)
	{
		PhoenixDebug.Log("PERMISSION", "CHECK LOCATION GRANTED STATUS");
		bool isPermissionGranted = false;

		// Unlike GrantPermission, this checks the class reference rather than the initialized
		// flag; either works because initialize sets both together.
		if (noodlePermissionGranterClass == null)
		{
			initialize();
		}

		// The method name is fixed regardless of which permission is passed; the enum ordinal is
		// the only thing that varies.
		isPermissionGranted = noodlePermissionGranterClass.CallStatic<bool>("isCoarseLocationPermissionGranted", (int)permission);

		return isPermissionGranted;
	}

	/// <summary>
	/// Triggers the permission system to ask the user for the requested permission. There should be
	/// three options when you trigger this method:
	/// PERMISSION_DENIED:
	/// PERMISSION_DENIED_NEVER_ASK_AGAIN:
	/// PERMISSION_GRANTED:
	/// 
	/// If permission is granted, the user does not have to explicit enable the permission in the settings
	/// of his/her phone. If NEVER ASK AGAIN is hit, then the user can no longer deny permission requests
	/// and will have to navigate into their settings to grant permission. If PERMISSION_DENIED is hit
	/// that means the user clicked DENY, but did not click the never ask again option. Android will allow
	/// you display a message explaining why these permissions are necessary, after which you can trigger
	/// the permissions dialog again. It is very likely the user will grant permmision this time around.
	/// </summary>
	/// <param name="permission">Permission to request</param>
	public static void GrantPermission(Permission permission)
	{
		PhoenixDebug.LogError("PERMISSION", "ASKING - " + permission.ToString());
		if (!initialized)
		{
			initialize();
		}
		// The result is not returned here; it arrives later through
		// permissionRequestCallbackInternal, which forwards it to PermissionRequestCallback.
		noodlePermissionGranterClass.CallStatic("grantPermission", activity, (int)permission);
	}
	#endregion

	#region private helper methods

	/// <summary>
	/// We establish a connection from C# to the java class, so we need a reference in C# to both
	/// the java class as well as the android game activity.
	/// </summary>
	private static void initialize()
	{
		//The noodle permission class is where all the permission logic lives
		noodlePermissionGranterClass = new AndroidJavaClass ("net.caldeza.regioncollector.LocationGranter");

		// The current activity is needed because the Java side shows its permission dialog on that
		// activity.
		AndroidJavaClass unityActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		//	Store the singleton instance of the android activity
		activity = unityActivity.GetStatic<AndroidJavaObject>("currentActivity");
		//	Mark this method completely done!
		initialized = true;
	}

	/// <summary>
	/// Java callback from the native library. Called once they have a response from the system
	/// </summary>
	/// <param name="message">Message.</param>
	private void permissionRequestCallbackInternal (string message)
	{
		// The callback is optional; with no subscriber the message is dropped.
		if (PermissionRequestCallback != null) {
			PermissionRequestCallback(message);
		}
	}
	/// <summary>
	/// Static so that every instance and the static entry points share one set of Java references,
	/// created once.
	/// </summary>
	private static bool initialized = false;

	//	Reference to the java class
	private static AndroidJavaClass noodlePermissionGranterClass;

	//	Reference to the main activity 
	private static AndroidJavaObject activity;
	#endregion
}
