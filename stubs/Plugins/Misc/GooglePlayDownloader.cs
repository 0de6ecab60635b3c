// Stand-in for the Google Play OBB Downloader plugin (GooglePlayDownloader): expansion files looked up in a folder setting; FetchOBB records the request and stores the main file.
using System;
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
    // The device's expansion folder; null means no external storage.
    public static string ExpansionFolder = Path.Combine(AppContext.BaseDirectory, "obb");
    public static string PackageName = "com.example.game";
    public static int VersionCode = 1;
    public static int FetchCount;

    public static bool RunningOnAndroid
    {
        get { return Application.platform == RuntimePlatform.Android; }
    }

    public static string GetExpansionFilePath()
    {
        return ExpansionFolder;
    }

    public static string GetMainOBBPath(string expansionFilePath)
    {
        if (expansionFilePath == null)
            return null;
        var path = Path.Combine(expansionFilePath, string.Format("main.{0}.{1}.obb", VersionCode, PackageName));
        return File.Exists(path) ? path : null;
    }

    public static void FetchOBB()
    {
        FetchCount++;
        if (ExpansionFolder == null)
            return;
        Directory.CreateDirectory(ExpansionFolder);
        File.WriteAllBytes(Path.Combine(ExpansionFolder, string.Format("main.{0}.{1}.obb", VersionCode, PackageName)), new byte[0]);
    }
}
