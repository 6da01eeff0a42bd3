/*
 * Singleton event hub for three notifications: scene change, label jump and resolution change.
 * ChangeScene and JumpLabel wrap the name in a StringEventArgs and raise the event with the given
 * sender, or with the hub itself. They return whatever Result the handlers left, which is false
 * when no handler subscribes. Resolution handlers are added and removed explicitly, and
 * CallResolutionEvent passes the caller's arguments through unchanged.
 */
using System;
using UnityEngine;

namespace DalraDor
{

    public class DalraDorEvent : SingletonClass<DalraDorEvent>
    {
        public event EventHandler<StringEventArgs> ChangeSceneEvent;  // シーン変更を通知
        public event EventHandler<StringEventArgs> JumpLabelEvent;    // ラベルへのジャンプを通知
        
        // 解像度変更を通知
        public event EventHandler<ResolutionEventArgs> ResolutionEvent;

        protected override void _Initialize() { }

        // 解像度変更通知ハンドラ登録
        public void AddResolutionEvent(EventHandler<ResolutionEventArgs> eventHandler)
        {
            // ハンドラ登録
            ResolutionEvent += eventHandler;
        }
        public void RemoveResolutionEvent(EventHandler<ResolutionEventArgs> eventHandler)
        {
            // ハンドラ登録解除
            ResolutionEvent -= eventHandler;
        }
        public void CallResolutionEvent(object sender, ResolutionEventArgs e)
        {
            // 解像度変更通知
            ResolutionEvent?.Invoke(sender, e);
        }

        // シーン変更
        public bool ChangeScene(string sceneName, object sender = null)
        {
            StringEventArgs e = new StringEventArgs(sceneName);
            ChangeSceneEvent?.Invoke(sender ?? this, e);
            // With several handlers, all of them share one args object, so the last value written
            // to Result is the one returned.
            return e.Result;
        }
        // ラベルへのジャンプ
        public bool JumpLabel(string labelName, object sender = null)
        {
            StringEventArgs e = new StringEventArgs(labelName);
            JumpLabelEvent?.Invoke(sender ?? this, e);
            return e.Result;
        }
    }
    
    public class ResolutionEventArgs : EventArgs
    {
        public Vector2Int newScreenSize { get; private set; }
        public Vector2Int oldScreenSize { get; private set; }

        public ResolutionEventArgs(Vector2Int newSize, Vector2Int oldSize)
        {
            newScreenSize = newSize;
            oldScreenSize = oldSize;
        }
    }

    public class StringEventArgs : EventArgs
    {
        public string Str { get; private set; }
        /// <summary>
        /// Handlers set this to report back to the caller of ChangeScene or JumpLabel; it starts
        /// false.
        /// </summary>
        public bool Result = false;

        public StringEventArgs(string str)
        {
            Str = str;
        }
    }

}
