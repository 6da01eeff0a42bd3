/*
 * Base boot step whose hooks do nothing; IsEnd defaults to true, so a subclass that keeps it
 * finishes at once.
 */
using UnityEngine;
using DalraDor.File;

namespace DalraDor
{
    // 起動処理(基底)
    public class BootProcess
    {
        public virtual bool IsEnd { get { return	true; } }

        public virtual void Dispose() {}
        public virtual void Initialize() {}
        public virtual void InitializeInput() {}
        public virtual void Start() {}
        public virtual void Update() {}
    }
}
