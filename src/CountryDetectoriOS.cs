/*
 * GetCountryCode returns an empty string on every call, with no platform query.
 */
using UnityEngine;

public class CountryDetectoriOS : MonoBehaviour {

	public CountryDetectoriOS()
	{
	}

	public static string GetCountryCode()
	{
		string countryCode = string.Empty;


		return countryCode;
	}
}
