/*
 * A Unity component that CsEfkPlane calls to load, play, pause, loop, color, scale, speed and
 * place its effect. As written, only LoadEffect acts: it clears the effect and returns false.
 * IsPlay also returns false, so the plane hides its capture quad in UpdateStatus and clears its
 * effect name when saving.
 */
using UnityEngine;
using VContainer;

namespace DalraDor
{
    /// <summary>
    /// プレーンで使用するエフェクト
    /// </summary>
    public class PlaneEfkGameObject : MonoBehaviour
    {
        public void Initialize(CsEfkPlane plane)
        {
        }

        public void SetName()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// エフェクトの読み込み
        /// </summary>
        /// <param name="effname"></param>
        /// <returns></returns>
        public bool LoadEffect(string effname)
        {
            // The current effect is cleared before the load result is returned.
            ClearEffect();
            return false;
        }

        /// <summary>
        /// エフェクトの再生
        /// </summary>
        public void Play()
        {
        }

        /// <summary>
        /// エフェクトのポーズ
        /// </summary>
        /// <param name="pause"></param>
        public void Pause(bool pause)
        {
        }

        public void SetLoop(bool loop)
        {
        }

        /// <summary>
        /// The plane uses this to choose capture plane visibility and to decide whether the effect
        /// name is saved.
        /// </summary>
        public bool IsPlay()
        {
            return false;
        }

        public void SetColor(Color col)
        {
        }

        public void SetScale(float scale)
        {
        }

        public void SetSpeed(float speed)
        {
        }

        public void UpdateTransform()
        {
        }

        public void ClearEffect()
        {
        }
    }
}
