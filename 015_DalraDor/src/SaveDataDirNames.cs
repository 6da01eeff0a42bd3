/*
 * Static class holding a list of directory names and a current index starting at -1.
 */
using System.Collections.Generic;
using Sony.PS4.SaveData;
using Sony.PS4.SaveData.Mounting;

/// <summary>
/// 現在未使用
/// </summary>
public static class SaveDataDirNames
{
    private static List<string> dirNames = new List<string>();
    private static int currentIndex = -1;
}
