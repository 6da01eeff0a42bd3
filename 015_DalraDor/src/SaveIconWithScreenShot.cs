/*
 * Unity component that stores a save-data mount point and raises a flag for LateUpdate when one is
 * given; SaveIcon takes a mount point and PNG bytes.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Sony.PS4.SaveData.Mounting;
using Sony.PS4.SaveData.Icon;
using Sony.PS4.SaveData;
using Sony.PS4.SaveData.FileOps;
 
/// <summary>
/// スクリーンショット処理クラス
/// </summary>
public class SaveIconWithScreenShot : MonoBehaviour
{
    bool doScreenshot;
    MountPoint currentMP;

    /// <summary>
    /// 撮影します
    /// </summary>
    public void DoScreenShot(MountPoint mp)
    {
        // Stored even when null, replacing any earlier mount; only a non-null mount raises the
        // flag.
        currentMP = mp;
        if (mp != null)
        {
            doScreenshot = true;
        }
    }

    void LateUpdate()
    {
        if (doScreenshot)
        {
        }
    }

    /// <summary>
    /// アイコンの生成函数
    /// </summary>
    public void SaveIcon(MountPoint mp, byte[] pngBytes)
    {
    }
}
