using System;
using System.IO;
using UnityEngine;

[Serializable]
public class ScoreSer
{
    public int TimeMaxScore = 3000;
    public int BearCost = 1000;
    public int StepsMaxScore = 3000;

    /// <summary>
    /// Overwrites the generated BralatraConst.cs under the project's data folder with the current values
    /// as constants; the doubled braces write literal braces through string formatting.
    /// </summary>
    public void Serialize()
    {
        var fc = new FileStream(Path.Combine(Application.dataPath, "[S] Scripts", "BralatraConst.cs"), FileMode.Create, FileAccess.Write);
        TextWriter tw = new StreamWriter(fc);
        tw.Write(
            "public class BralatraConst\r\n" +
            "{{\r\n" +
            "    public const int TimeMaxScore = {0};\r\n" +
            "    public const int BearCost = {1};\r\n" +
            "    public const int StepsMaxScore = {2};\r\n" +
            "}}\r\n",
            TimeMaxScore,
            BearCost,
            StepsMaxScore
            );
        tw.Close();
        tw.Dispose();
        fc.Close();
        fc.Dispose();
    }

    /// <summary>
    /// Resets to the built-in defaults rather than reading any file.
    /// </summary>
    public void Deserialize()
    {
        TimeMaxScore = 3000;
        BearCost = 1000;
        StepsMaxScore = 3000;
    }
}
