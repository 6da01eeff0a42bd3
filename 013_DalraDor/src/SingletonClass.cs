using System;

/// <summary>
/// シングルトンクラス
/// </summary>
/// <typeparam name="T">シングルトンクラス</typeparam>
public class SingletonClass<T>
    where T : class, new()
{
    static Object syncObj = new Object();
    static volatile T instance = null;
    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                lock (syncObj)
                {
                    // The null check is repeated under the lock, so concurrent first calls
                    // construct only one instance.
                    if (instance == null)
                        instance = new T();
                }
            }
            return instance;
        }
    }

    protected SingletonClass()
    {
        _Initialize();
    }

    /// <summary>
    /// 初期化
    /// </summary>
    protected virtual void _Initialize()
    {
    }
}
