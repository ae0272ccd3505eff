/*
 * On Start it opens an analytics session and logs the menu screen; logScreen records any other
 * screen name.
 */
using UnityEngine;

public class GoogleAnalyticsHelper : MonoBehaviour
{
	public GoogleAnalyticsV3 googleAnalytics;
	private void LogScreen ()
	{
		googleAnalytics.StartSession ();
		logScreen ("MenuScene");
	}
	void Start ()
	{	
		LogScreen ();
	}

	public void logScreen (string name)
	{
		googleAnalytics.LogScreen (name);
	}
}
