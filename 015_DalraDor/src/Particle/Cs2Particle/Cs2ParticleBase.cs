/*
 * Base class for the particle effects. Cs2Particle calls Init once and then Exec each frame; the
 * effect writes into the shared lpParticle objects and sets flags that control mesh rebuilds and
 * draw timing. The base Init, Exec and Stop do nothing, and subclasses override them using the
 * C-style math and vector helpers declared here.
 */
using System;
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	public class Cs2ParticleBase
	{
		/// <summary>
		/// Filled by Cs2Particle with the same PARTICLE objects its meshes hold, one per particle.
		/// </summary>
		public Cs2ParticleBase.PARTICLE[] lpParticle;
		public Cs2ParticleBase.BLENDMODE BlendMode;
		public int nAttachPL;
		public Vector3 vAttachPLBase;
		public Vector3 vAttachPLPos;
		public bool bAttachPLDisp;
		/// <summary>
		/// When true, Cs2Particle draws from OnRenderObject instead of Update.
		/// </summary>
		public bool lateDraw;
		/// <summary>
		/// Set by the effect to request a mesh rebuild; Cs2Particle clears it after the next mesh
		/// update.
		/// </summary>
		public bool updateMesh;

		public virtual void Init(Cs2ParticleBase.INITPARAM p)
		{
		}

		public virtual void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
		{
		}

		public virtual void Stop(Cs2ParticleBase.STOPPARAM p)
		{
		}

		/// <summary>
		/// Returns the raw resolution, not divided by ScreenMag as screen_width and screen_height
		/// in the parameter blocks are.
		/// </summary>
		protected Vector2 GetScreenSize()
		{
			return SystemData.Instance.ScreenResolution;
		}

		protected void Exit()
		{
		}

		protected const float PI = cs2ParticleMath.PI;

		/// <summary>
		/// The int overload of Range excludes its maximum, so results run from 0 to int.MaxValue -
		/// 1.
		/// </summary>
		protected int rand()
		{
			return UnityEngine.Random.Range(0, int.MaxValue);
		}

		protected float frand()
		{
			return UnityEngine.Random.value;
		}

		protected float Deg2Rad(float d)
		{
			return d * (Mathf.PI / 180.0f);
		}

		protected float Rad2Deg(float r)
		{
			return r * (180.0f / Mathf.PI);
		}

		protected float sin(float r)
		{
			return Mathf.Sin(r);
		}

		protected float cos(float r)
		{
			return Mathf.Cos(r);
		}

		protected float tan(float r)
		{
			return Mathf.Tan(r);
		}

		protected float asin(float r)
		{
			return Mathf.Asin(r);
		}

		protected float acos(float r)
		{
			return Mathf.Acos(r);
		}

		protected float atan(float r)
		{
			return Mathf.Atan(r);
		}

		protected float atan2(float x, float y)
		{
			return Mathf.Atan2(x, y);
		}

		protected float ceil(float f)
		{
			return Mathf.Ceil(f);
		}

		protected float fabs(float f)
		{
			return Mathf.Abs(f);
		}

		protected float floor(float f)
		{
			return Mathf.Floor(f);
		}

		/// <summary>
		/// Truncates the quotient toward zero, so the result keeps the sign of a: fmod(7, 3) is 1
		/// and fmod(-7, 3) is -1.
		/// </summary>
		protected float fmod(float a, float b)
		{
			var d = (float)((int)(a / b));
			return a - d * b;
		}

		protected float sqrt(float f)
		{
			return Mathf.Sqrt(f);
		}

		protected float pow(float a, float b)
		{
			return Mathf.Pow(a, b);
		}

		protected int abs(int n)
		{
			return Mathf.Abs(n);
		}

		protected int round(float f)
		{
			return Mathf.RoundToInt(f);
		}

		/// <summary>
		/// Quaternion.Euler takes degrees, so r is in degrees here even though the trig helpers
		/// work in radians.
		/// </summary>
		protected Vector3 VecRotateX(Vector3 v, float r)
		{
			return Quaternion.Euler(r, 0, 0) * v;
		}

		protected Vector3 VecRotateY(Vector3 v, float r)
		{
			return Quaternion.Euler(0, r, 0) * v;
		}

		protected Vector3 VecRotateZ(Vector3 v, float r)
		{
			return Quaternion.Euler(0, 0, r) * v;
		}

		/// <summary>
		/// Rotates by the same angle about all three axes at once, using Unity's Euler order.
		/// </summary>
		protected Vector3 VecRotateXYZ(Vector3 v, float r)
		{
			return Quaternion.Euler(r, r, r) * v;
		}

		protected Vector3 VecTrans(Vector3 v, float x, float y, float z)
		{
			v.x += x;
			v.y += y;
			v.z += z;
			return v;
		}

		protected Vector3 VecScale(Vector3 v, float x, float y, float z)
		{
			v.x *= x;
			v.y *= y;
			v.z *= z;
			return v;
		}

		protected float VecGetDistance(Vector3 v1, Vector3 v2)
		{
			return (v1 - v2).magnitude;
		}

		protected Vector3 VecNormalize(Vector3 v)
		{
			return v.normalized;
		}

		/// <summary>
		/// Clamped linear map from [in_min, in_max] to [area_min, area_max]: with area 0..100 and
		/// input 0..10, n = 2.5 gives 25. When in_min equals in_max, one of the first two branches
		/// always applies, so no division by zero occurs.
		/// </summary>
		protected float LinearInt(float area_min, float area_max, float in_min, float in_max, float n)
		{
			float result;
			if (n <= in_min)
			{
				result = area_min;
			}
			else if (n >= in_max)
			{
				result = area_max;
			}
			else
			{
				float num = area_max - area_min;
				float num2 = in_max - in_min;
				result = (n - in_min) / num2 * num;
				result += area_min;
			}
			return result;
		}

		/// <summary>
		/// Triangle wave with period r and amplitude 1, taken on |n|, so negative n mirrors
		/// positive n. With r = 4 each quarter is 1 long: n = 0.5 gives 0.5, 1.5 gives 0.5, 2.5
		/// gives -0.5 and 3.5 gives -0.5.
		/// </summary>
		protected float TriWave(float n, float r)
		{
			n = Mathf.Abs(n);
			r = Mathf.Abs(r);
			if (n > 0f) {
				n = fmod(n, r);
			} else {
				n = 0f;
			}
			float n2 = r / 4f;
			float num2;
			if (n > 0f) {
				num2 = fmod(n, n2);
			} else {
				num2 = 0f;
			}
			if (n < n2) {
				n = num2 / n2;
			} else if (n < n2 * 2f) {
				n = num2 / n2;
				n = 1f - n;
			} else if (n < n2 * 3f) {
				n = num2 / n2;
				n = -n;
			} else {
				n = num2 / n2;
				n = -1f + n;
			}
			return n;
		}

		protected void SetZShift(int no, float zs)
		{
		}

		public enum BLENDMODE
		{
			BM_NORM,
			BM_ADD1,
			BM_ADD2,
			BM_MUL,
			BM_INV,
			BM_DBL
		}

		/// <summary>
		/// A reference type, so the meshes and the effect share one instance per particle.
		/// </summary>
		public class PARTICLE
		{
			public Cs2ParticleBase.VERTEX[] p;
			public Vector3 anchor;
			public Vector3 pos;
			public Vector3 rot;
			public Vector3 scale;
			public Color32 col;
			public bool disp;
		}

        /// <summary>
        /// Filled by Cs2Particle.Initialize: count is the particle count, width and height are the
        /// texture size (16 without a texture), and the screen size is the resolution divided by
        /// ScreenMag.
        /// </summary>
        public struct INITPARAM
        {
            public int count;
            public float screen_width;
            public float screen_height;
            public float width;
            public float height;
            public float[] param;
        }

		public struct VERTEX
		{
			public Vector3 v;
			public Color32 col;
			public Vector2 tx;
		}

        public struct EXECPARAM
        {
            public int count;
            public float screen_width;
            public float screen_height;
            public float width;
            public float height;
            public float[] param;
        }

        public struct STOPPARAM
        {
            public int count;
            public float screen_width;
            public float screen_height;
            public float width;
            public float height;
            public float[] param;
        }
    }
}
