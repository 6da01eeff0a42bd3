/*
 * Unity component exposing a screenshot request: DoScreenShot clears the stored bytes and raises
 * the flag that IsWaiting reports.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// スクリーンショット処理クラス
/// </summary>
public class GetScreenShot : MonoBehaviour
{
	public bool IsWaiting { get { return doScreenshot; } }

	bool doScreenshot;
	public byte[] screenShotBytes;

	/// <summary>
	/// 撮影します
	/// </summary>
	public void DoScreenShot()
	{
		screenShotBytes = null;
		doScreenshot = true;
	}

	void LateUpdate()
	{

	}
}
