using DalraDor.File;
using DalraDor.Status;

namespace DalraDor
{
	/// <summary>
	/// Eplプレーンのベースクラス
	/// </summary>
	public class CsEplPlane : CsPlaneBase
	{
        /// <summary>
        /// エフェクトの速度
        /// </summary>
        protected float effSpeed = 1.0f;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CsEplPlane()
            : base()
        {
            // Subclasses set their own layer kind after this constructor runs.
            LayerType = LayerType.EplPlane;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~CsEplPlane()
        {
            Dispose();
        }


        /// <summary>
        /// エフェクトの速度を変更する
        /// </summary>
        /// <param name="speed"></param>
        public virtual void SetEffectSpeed(float speed)
        {
            effSpeed = speed;
        }
	}
}
