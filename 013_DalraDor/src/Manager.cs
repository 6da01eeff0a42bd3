using System;
using System.Collections.Generic;

/// <summary>
/// Process-wide registry that hands out a growing integer ID for each added object; only the first
/// ID given for an object is stored.
/// </summary>
public class Manager<TClassName, TObjectType>
    where TClassName : class, new()
    where TObjectType : class
{
    /// <summary>
    /// Same lazy pattern as Manager: the lock is entered only when the instance is null.
    /// </summary>
    static Object syncObj = new Object();
    static volatile TClassName instance = null;
    public static TClassName Instance
    {
        get
        {
            if (instance == null)
            {
                lock (syncObj)
                {
                    // The null check is repeated inside the lock, so two threads that both saw
                    // null create only one instance.
                    if (instance == null)
                        instance = new TClassName();
                }
            }
            return instance;
        }
    }

    Dictionary<TObjectType, int> objects = new Dictionary<TObjectType, int>();
    int ID = 0;

    protected Manager()
    {
        _Initialize();
    }

    /// <summary>
    /// 初期化
    /// </summary>
    protected virtual void _Initialize()
    {
    }

    /// <summary>
    /// オブジェクトを追加
    /// </summary>
    public int Add(TObjectType obj)
    {
        // The counter advances even for an object already registered, so the returned ID differs
        // from GetID for that object.
        int id = ID++;
        if (!objects.ContainsKey(obj))
        {
            objects[obj] = id;
        }

        return id;
    }

    /// <summary>
    /// オブジェクトを削除
    /// </summary>
    public virtual bool Remove(TObjectType obj)
    {
        return objects.Remove(obj);
    }

    /// <summary>
    /// オブジェクトが存在しているかどうか
    /// </summary>
    public bool Contains(TObjectType obj)
    {
        return objects.ContainsKey(obj);
    }

    /// <summary>
    /// Returns -1 when the object is not registered.
    /// </summary>
    public int GetID(TObjectType obj)
    {
        int id;
        if (!objects.TryGetValue(obj, out id))
        {
            id = -1;
        }
        return id;
    }
}
