/*
 * Static helpers that use AndroidJavaClass to call static Java methods. They read the device's
 * country and language, check the coarse-location permission, and ask Java to show the permission
 * dialog. Each call creates a fresh AndroidJavaClass, so nothing is cached between calls. The two
 * instance methods only write a log line.
 */
using UnityEngine;

public class CountryDetectorAndroid : MonoBehaviour
{

	public CountryDetectorAndroid()
	{
	}

	public static string GetCountryCode()
	{
		string countryCode = string.Empty;

		AndroidJavaClass androidClass = new AndroidJavaClass("net.caldeza.regioncollector.DeviceRegionCollector");
		countryCode = androidClass.CallStatic<string>("getDeviceCountry");

		return countryCode;
	}

	public static string GetLanguage()
	{
		string language = string.Empty;

		AndroidJavaClass androidClass = new AndroidJavaClass("net.caldeza.regioncollector.DeviceRegionCollector");
		language = androidClass.CallStatic<string>("getDeviceLanguage");

		return language;
	}

	public static bool IsCoarseLocationGranted()
	{
		// The initial true is replaced by the Java result before returning.
		bool isPermittedCoarseLocation = true;

		PhoenixDebug.LogError ("PERMISSION", "Checking if location access is granted");
		AndroidJavaClass androidClass = new AndroidJavaClass("net.caldeza.regioncollector.LocationAccessGranter");
		isPermittedCoarseLocation = androidClass.CallStatic<bool>("IsCoarseLocationPermissionGranted");

		return isPermittedCoarseLocation;
	}

	public static void ShowRequestLocationDialog()
	{
		PhoenixDebug.LogError ("PERMISSION", "Display request location permission dialog");
		// Returns once the Java call returns; the user's choice does not come back through this
		// method.
		AndroidJavaClass androidClass = new AndroidJavaClass ("net.caldeza.regioncollector.LocationAccessGranter");
		androidClass.CallStatic ("DisplayRequestPermissionDialog");
	}

	public void OnLocationPermissionGranted()
	{
		PhoenixDebug.LogError ("PERMISSION", "Location permission granted");
	}

	public void OnLocationPermissionDenied()
	{
		PhoenixDebug.LogError ("PERMISSION", "Location permission denied");
	}
}
