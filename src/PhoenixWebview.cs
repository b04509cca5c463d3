/*
 * Opens a URL by calling a static Java method through AndroidJavaClass. The class handle is
 * created on first use and reused afterwards.
 */
using UnityEngine;



public class PhoenixWebview : MonoBehaviour
{
    private static AndroidJavaClass jc;

    /// <summary>
    /// Public function that shows web page
    /// </summary>
    public static void ShowWebPage(string url)
    {
        if (null == jc)
        {
            Initialise();
        }

        jc.CallStatic("ShowCustomTab", url);

    }

	static void Initialise()
	{

		jc = new AndroidJavaClass("net.caldeza.customtab.ChromeCustomTabs");

	} 
}
