// Stand-in for the Google Analytics Unity plug-in (GoogleAnalyticsV3): a plain stand-in written for this
// project, not the plug-in's code. Sessions and screen views are reported to the host.
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
    public void StartSession()
    {
        HostReport.Report("analytics", "session start");
    }

    public void LogScreen(string title)
    {
        HostReport.Report("analytics", "screen " + title);
    }
}
