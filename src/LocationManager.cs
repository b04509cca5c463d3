/*
 * Provides empty handlers for location permission being granted or denied.
 */
using UnityEngine;

public class LocationManager : MonoBehaviour
{

    public void OnLocationPermissionGranted()
    {
    }

    public void OnLocationPermissionDenied()
    {
    }
}
