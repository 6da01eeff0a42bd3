/*
 * A small value-type 3D vector for the particle code that works together with UnityEngine.Vector3.
 * Constructors and CopyFrom copy components in, and the + and − operators accept either type on
 * either side and return this type. The operators, dot, cross, length and distance return new
 * values. Only CopyFrom and normalize change the vector itself, and because it is a struct they
 * change only the variable they are called on.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	public struct cs2ParticleVector3
	{
		public float x;
		public float y;
		public float z;

		/// <summary>
		/// Builds a new value on every read.
		/// </summary>
		public static cs2ParticleVector3 zero
		{
			get
			{
				return new cs2ParticleVector3(0.0f, 0.0f, 0.0f);
			}
		}

		public cs2ParticleVector3(float src_x, float src_y, float src_z)
		{
			x = src_x;
			y = src_y;
			z = src_z;
		}

		public cs2ParticleVector3(cs2ParticleVector3 src)
		{
			x = src.x;
			y = src.y;
			z = src.z;
		}

		public cs2ParticleVector3(Vector3 src)
		{
			x = src.x;
			y = src.y;
			z = src.z;
		}

		public void CopyFrom(Vector3 src)
		{
			x = src.x;
			y = src.y;
			z = src.z;
		}

		public static cs2ParticleVector3 operator +(cs2ParticleVector3 a, cs2ParticleVector3 b)
		{
			return
				new cs2ParticleVector3()
				{
					x = a.x + b.x,
					y = a.y + b.y,
					z = a.z + b.z
				};
		}

		/// <summary>
		/// Mixed forms return cs2ParticleVector3 whichever side holds the Unity vector.
		/// </summary>
		public static cs2ParticleVector3 operator +(cs2ParticleVector3 a, Vector3 b)
		{
			return
				new cs2ParticleVector3()
				{
					x = a.x + b.x,
					y = a.y + b.y,
					z = a.z + b.z
				};
		}

		public static cs2ParticleVector3 operator +(Vector3 a, cs2ParticleVector3 b)
		{
			return
				new cs2ParticleVector3()
				{
					x = a.x + b.x,
					y = a.y + b.y,
					z = a.z + b.z
				};
		}

		public static cs2ParticleVector3 operator -(cs2ParticleVector3 a, cs2ParticleVector3 b)
		{
			return
				new cs2ParticleVector3()
				{
					x = a.x - b.x,
					y = a.y - b.y,
					z = a.z - b.z
				};
		}

		public static cs2ParticleVector3 operator -(cs2ParticleVector3 a, Vector3 b)
		{
			return
				new cs2ParticleVector3()
				{
					x = a.x - b.x,
					y = a.y - b.y,
					z = a.z - b.z
				};
		}

		public static cs2ParticleVector3 operator -(Vector3 a, cs2ParticleVector3 b)
		{
			return
				new cs2ParticleVector3()
				{
					x = a.x - b.x,
					y = a.y - b.y,
					z = a.z - b.z
				};
		}

		/// <summary>
		/// Only vector times scalar is defined, so a scaled vector is written v * s.
		/// </summary>
		public static cs2ParticleVector3 operator *(cs2ParticleVector3 a, float fNum)
		{
			return
				new cs2ParticleVector3()
				{
					x = a.x * fNum,
					y = a.y * fNum,
					z = a.z * fNum
				};
		}

		/// <summary>
		/// There is no zero check: dividing by 0 gives infinite or NaN components under float
		/// rules.
		/// </summary>
		public static cs2ParticleVector3 operator /(cs2ParticleVector3 a, float fNum)
		{
			return
				new cs2ParticleVector3()
				{
					x = a.x / fNum,
					y = a.y / fNum,
					z = a.z / fNum
				};
		}

		/// <summary>
		/// 内積
		/// @param src 内積計算する相手
		/// @return 計算結果
		/// </summary>
		public float dot(cs2ParticleVector3 src)
		{
			return (x * src.x + y * src.y + z * src.z);
		}

		public float dot(Vector3 src)
		{
			return (x * src.x + y * src.y + z * src.z);
		}

		/// <summary>
		/// Right-handed order: (1,0,0) cross (0,1,0) gives (0,0,1).
		/// </summary>
		public cs2ParticleVector3 cross(cs2ParticleVector3 src)
		{
			return
				new cs2ParticleVector3()
				{
					x = (y * src.z) - (z * src.y),
					y = (z * src.x) - (x * src.z),
					z = (x * src.y) - (y * src.x)
				};
		}

		public cs2ParticleVector3 cross(Vector3 src)
		{
			return
				new cs2ParticleVector3()
				{
					x = (y * src.z) - (z * src.y),
					y = (z * src.x) - (x * src.z),
					z = (x * src.y) - (y * src.x)
				};
		}

		public float length()
		{
			return Mathf.Sqrt(x * x + y * y + z * z);
		}

		/// <summary>
		/// Works in place: (3,4,0) becomes (0.6,0.8,0). A zero vector is left unchanged rather than
		/// divided by 0.
		/// </summary>
		public void normalize()
		{
			float len = length();
			if (len <= 0)
			{
				return;
			}
			x /= len;
			y /= len;
			z /= len;
		}

		/// <summary>
		/// Euclidean distance, the same as (src − this).length(); from (0,0,0) to (3,4,0) it is 5.
		/// </summary>
		public float distance(cs2ParticleVector3 src)
		{
			return Mathf.Sqrt(Mathf.Pow(src.x - x, 2) + Mathf.Pow(src.y - y, 2) + Mathf.Pow(src.z - z, 2));
		}

		public float distance(Vector3 src)
		{
			return Mathf.Sqrt(Mathf.Pow(src.x - x , 2) + Mathf.Pow(src.y - y , 2) + Mathf.Pow(src.z - z , 2));
		}

	}

}
