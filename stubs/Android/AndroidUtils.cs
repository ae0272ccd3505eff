// Stand-in for the game's Android platform bridge (AndroidUtils, the Java side of the phone build):
// a plain stand-in written for this project. The store page opens through Application.OpenURL, a share
// is reported to the host, and the installed build's version code is a host setting.
using UnityEngine;

public static class AndroidUtils
{
    /// <summary>
    /// Host setting: the installed build's version code. The default, 49, is a build newer than every
    /// stored code CanvasController migrates from (up to 48), so a first start only records it.
    /// </summary>
    public static int versionCode = 49;

    public static int GetVersionCode()
    {
        return versionCode;
    }

    public static void rate(string package)
    {
        Application.OpenURL("market://details?id=" + package);
    }

    public static void share(string subject, string text)
    {
        HostReport.Report("share", string.IsNullOrEmpty(subject) ? text : subject + ": " + text);
    }
}
