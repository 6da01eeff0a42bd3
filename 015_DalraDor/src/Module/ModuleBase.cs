/*
 * Defines the lifecycle hooks a module can override: initialization, a readiness check, a
 * per-frame pre-update and update, a develop-view toggle, and setup from a NodeToken. Every hook
 * is empty and readiness is reported as true, so a subclass overrides only the stages it needs.
 */
using DalraDor.Utility;

namespace DalraDor.Module
{
    public abstract class ModuleBase
    {
        // ======================================================================
        //	テンプレート宣言
        // ======================================================================
        // 初期化前に走る処理
        public virtual void Initialize() { }
        // 初期化完了しているか返却
        public virtual bool IsInitialized()
        {
            return true;
        }
        // 常に走る処理
        public virtual void BeforeUpdate() { }
        // アップデート
        public virtual void Update( float deltaTime ) { }
        // 開発画面を切り替えた際に呼ばれる処理
        public virtual void OnToggleDevelopView(bool isActive) { }
        // setupデータを受け取る
        public virtual void Setup(NodeToken node) { }
    }
}
