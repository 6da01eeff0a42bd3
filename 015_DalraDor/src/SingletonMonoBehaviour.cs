using UnityEngine;

/// <summary>
/// シングルトンの MonoBehaviour (SingletonClass の MonoBehaviour 版)
/// シーンにあるものを使い、無い場合は同名の GameObject を作って追加する
/// </summary>
/// <typeparam name="T">シングルトンクラス</typeparam>
public class SingletonMonoBehaviour<T> : MonoBehaviour
	where T : MonoBehaviour
{
	static T instance;
	public static T Instance
	{
		get
		{
			// 破棄されたものは null と同じ扱い
			if (instance == null)
			{
				instance = FindObjectOfType<T>();
				if (instance == null)
				{
					instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}
			return instance;
		}
	}
}
