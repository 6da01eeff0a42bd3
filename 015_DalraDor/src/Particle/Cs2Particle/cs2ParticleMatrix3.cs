/*
 * 4x4 float matrix for the particle effects, stored as fields _rc, where r is the row and c the
 * column. It builds identity, translation, rotation and scaling matrices in place, combines them
 * with operator *, and applies the result to cs2ParticleVector3 points, with the translation held
 * in the fourth column. RotateX, RotateY, RotateZ and Scale multiply this matrix on the right by a
 * new matrix and copy the product back, while Translate edits the fourth column directly.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	public class cs2ParticleMatrix3
	{
		public float _11;
		public float _21;
		public float _31;
		public float _41;

		public float _12;
		public float _22;
		public float _32;
		public float _42;

		public float _13;
		public float _23;
		public float _33;
		public float _43;

		public float _14;
		public float _24;
		public float _34;
		public float _44;

		/// <summary>
		/// The linear index runs down the columns: 0 to 3 are _11, _21, _31 and _41, then 4 is _12,
		/// so index i is row i % 4 + 1 and column i / 4 + 1. Indices outside 0 to 15 read as 0, and
		/// writes to them are ignored.
		/// </summary>
		public float this[int index]
		{
			get
			{
				float result = 0.0f;
				switch (index)
				{
					case 0: result = _11; break;
					case 1: result = _21; break;
					case 2: result = _31; break;
					case 3: result = _41; break;
					case 4: result = _12; break;
					case 5: result = _22; break;
					case 6: result = _32; break;
					case 7: result = _42; break;
					case 8: result = _13; break;
					case 9: result = _23; break;
					case 10: result = _33; break;
					case 11: result = _43; break;
					case 12: result = _14; break;
					case 13: result = _24; break;
					case 14: result = _34; break;
					case 15: result = _44; break;
				}
				return result;
			}
			set
			{
				switch (index)
				{
					case 0: _11 = value; break;
					case 1: _21 = value; break;
					case 2: _31 = value; break;
					case 3: _41 = value; break;
					case 4: _12 = value; break;
					case 5: _22 = value; break;
					case 6: _32 = value; break;
					case 7: _42 = value; break;
					case 8: _13 = value; break;
					case 9: _23 = value; break;
					case 10: _33 = value; break;
					case 11: _43 = value; break;
					case 12: _14 = value; break;
					case 13: _24 = value; break;
					case 14: _34 = value; break;
					case 15: _44 = value; break;
				}
			}
		}

		/// <summary>
		/// Starts as all zeros, not the identity.
		/// </summary>
		public cs2ParticleMatrix3()
		{
			for (int i = 0; i < 16; i++)
			{
				this[i] = 0f;
			}
		}

		/// <summary>
		/// Arguments are given row by row.
		/// </summary>
		public cs2ParticleMatrix3(float s11, float s12, float s13, float s14, float s21, float s22, float s23, float s24, float s31, float s32, float s33, float s34, float s41, float s42, float s43, float s44)
		{
			this._11 = s11;
			this._12 = s12;
			this._13 = s13;
			this._14 = s14;
			this._21 = s21;
			this._22 = s22;
			this._23 = s23;
			this._24 = s24;
			this._31 = s31;
			this._32 = s32;
			this._33 = s33;
			this._34 = s34;
			this._41 = s41;
			this._42 = s42;
			this._43 = s43;
			this._44 = s44;
		}

		~cs2ParticleMatrix3()
		{
		}

		/// <summary>
		/// this[x, y] uses index y * 4 + x, which is row x + 1 and column y + 1; this[1, 0] is _21.
		/// </summary>
		public float this[int x, int y]
		{
			get
			{
				return this[y * 4 + x];
			}
			set
			{
				this[y * 4 + x] = value;
			}
		}
		/// <summary>
		/// Standard matrix product with src1 on the left; it returns a new matrix and leaves both
		/// operands unchanged.
		/// </summary>
		public static cs2ParticleMatrix3 operator *(cs2ParticleMatrix3 src1, cs2ParticleMatrix3 src2)
		{
            return new cs2ParticleMatrix3
            {
                _11 = src1._11 * src2._11 + src1._12 * src2._21 + src1._13 * src2._31 + src1._14 * src2._41,
                _12 = src1._11 * src2._12 + src1._12 * src2._22 + src1._13 * src2._32 + src1._14 * src2._42,
                _13 = src1._11 * src2._13 + src1._12 * src2._23 + src1._13 * src2._33 + src1._14 * src2._43,
                _14 = src1._11 * src2._14 + src1._12 * src2._24 + src1._13 * src2._34 + src1._14 * src2._44,

                _21 = src1._21 * src2._11 + src1._22 * src2._21 + src1._23 * src2._31 + src1._24 * src2._41,
                _22 = src1._21 * src2._12 + src1._22 * src2._22 + src1._23 * src2._32 + src1._24 * src2._42,
                _23 = src1._21 * src2._13 + src1._22 * src2._23 + src1._23 * src2._33 + src1._24 * src2._43,
                _24 = src1._21 * src2._14 + src1._22 * src2._24 + src1._23 * src2._34 + src1._24 * src2._44,

                _31 = src1._31 * src2._11 + src1._32 * src2._21 + src1._33 * src2._31 + src1._34 * src2._41,
                _32 = src1._31 * src2._12 + src1._32 * src2._22 + src1._33 * src2._32 + src1._34 * src2._42,
                _33 = src1._31 * src2._13 + src1._32 * src2._23 + src1._33 * src2._33 + src1._34 * src2._43,
                _34 = src1._31 * src2._14 + src1._32 * src2._24 + src1._33 * src2._34 + src1._34 * src2._44,

                _41 = src1._41 * src2._11 + src1._42 * src2._21 + src1._43 * src2._31 + src1._44 * src2._41,
                _42 = src1._41 * src2._12 + src1._42 * src2._22 + src1._43 * src2._32 + src1._44 * src2._42,
                _43 = src1._41 * src2._13 + src1._42 * src2._23 + src1._43 * src2._33 + src1._44 * src2._43,
                _44 = src1._41 * src2._14 + src1._42 * src2._24 + src1._43 * src2._34 + src1._44 * src2._44
            };
		}

		/// <summary>
		/// Scales all 16 entries, the fourth row included.
		/// </summary>
		public static cs2ParticleMatrix3 operator *(cs2ParticleMatrix3 src1, float num)
		{
			var result = new cs2ParticleMatrix3();
			for (int i = 0; i < 16; i++)
			{
				result[i] = src1[i] * num;
			}
			return result;
		}

		public void identity()
		{
			this._11 = 1f;
			this._12 = 0f;
			this._13 = 0f;
			this._14 = 0f;
			this._21 = 0f;
			this._22 = 1f;
			this._23 = 0f;
			this._24 = 0f;
			this._31 = 0f;
			this._32 = 0f;
			this._33 = 1f;
			this._34 = 0f;
			this._41 = 0f;
			this._42 = 0f;
			this._43 = 0f;
			this._44 = 1f;
		}

		public void zero()
		{
			for (int i = 0; i < 16; i++)
			{
				this[i] = 0f;
			}
		}

		/// <summary>
		/// Overwrites the whole matrix with the identity plus the offset in the fourth column,
		/// where transform reads it.
		/// </summary>
		public void setTranslation(float x, float y, float z)
		{
			this._11 = 1;
			this._12 = 0;
			this._13 = 0;
			this._14 = x;
			this._21 = 0;
			this._22 = 1;
			this._23 = 0;
			this._24 = y;
			this._31 = 0;
			this._32 = 0;
			this._33 = 1;
			this._34 = z;
			this._41 = 0;
			this._42 = 0;
			this._43 = 0;
			this._44 = 1;
		}

		public void setTranslation(cs2ParticleVector3 v)
		{
			setTranslation(v.x, v.y, v.z);
		}

		public void setXRotation(float rad)
		{
			// Truncates the angle toward zero to a multiple of 0.001 rad before taking sine and
			// cosine, so 1.23456 becomes 1.234.
			float trad = ((int)(rad * 1000f)) / 1000f;
			rad = trad;
			float c = Mathf.Cos(rad);
			float s = Mathf.Sin(rad);
			_11 = 1f;
			_12 = 0f;
			_13 = 0f;
			_14 = 0f;
			_21 = 0f;
			_22 = c;
			_23 = -s;
			_24 = 0f;
			_31 = 0f;
			_32 = s;
			_33 = c;
			_34 = 0f;
			_41 = 0f;
			_42 = 0f;
			_43 = 0f;
			_44 = 1f;
		}

		public void setYRotation(float rad)
		{
			// Same 0.001 rad truncation as setXRotation.
			float trad = ((int)(rad * 1000f)) / 1000f;
			rad = trad;
			float c = Mathf.Cos(rad);
			float s = Mathf.Sin(rad);
			_11 = c;
			_12 = 0f;
			_13 = s;
			_14 = 0f;
			_21 = 0f;
			_22 = 1f;
			_23 = 0f;
			_24 = 0f;
			_31 = -s;
			_32 = 0f;
			_33 = c;
			_34 = 0f;
			_41 = 0f;
			_42 = 0f;
			_43 = 0f;
			_44 = 1f;
		}

		public void setZRotation(float rad)
		{
			// Same 0.001 rad truncation as setXRotation.
			float trad = ((int)(rad * 1000f)) / 1000f;
			rad = trad;
			float c = Mathf.Cos(rad);
			float s = Mathf.Sin(rad);
			_11 = c;
			_12 = -s;
			_13 = 0f;
			_14 = 0f;
			_21 = s;
			_22 = c;
			_23 = 0f;
			_24 = 0f;
			_31 = 0f;
			_32 = 0f;
			_33 = 1f;
			_34 = 0f;
			_41 = 0f;
			_42 = 0f;
			_43 = 0f;
			_44 = 1f;
		}

		public void setScaling(float x, float y, float z)
		{
			_11 = x;
			_12 = 0f;
			_13 = 0f;
			_14 = 0f;
			_21 = 0f;
			_22 = y;
			_23 = 0f;
			_24 = 0f;
			_31 = 0f;
			_32 = 0f;
			_33 = z;
			_34 = 0f;
			_41 = 0f;
			_42 = 0f;
			_43 = 0f;
			_44 = 1f;
		}

		/// <summary>
		/// Needed because operator * returns a new object; copying the result back keeps this
		/// instance, and any references to it, up to date.
		/// </summary>
		void CopyFrom(cs2ParticleMatrix3 src)
		{
			for (int i = 0; i < 16; i++)
			{
				this[i] = src[i];
			}
		}

		/// <summary>
		/// Multiplies on the right, so the rotation acts on a point before the existing transform:
		/// if this is a translation, points are rotated first and then moved.
		/// </summary>
		public void RotateX(float rad)
		{
			cs2ParticleMatrix3 mtx = new cs2ParticleMatrix3();
			mtx.setXRotation(rad);
			cs2ParticleMatrix3 res = this * mtx;
			CopyFrom(res);
		}

		public void RotateY(float rad)
		{
			cs2ParticleMatrix3 mtx = new cs2ParticleMatrix3();
			mtx.setYRotation(rad);
			cs2ParticleMatrix3 res = this * mtx;
			CopyFrom(res);
		}

		public void RotateZ(float rad)
		{
			cs2ParticleMatrix3 mtx = new cs2ParticleMatrix3();
			mtx.setZRotation(rad);
			cs2ParticleMatrix3 res = this * mtx;
			CopyFrom(res);
		}

		/// <summary>
		/// Adds straight to the translation column. When the last row is 0, 0, 0, 1 this equals
		/// multiplying by a translation on the left, so the offset applies after the existing
		/// rotation and scale and is not rotated by them.
		/// </summary>
		public void Translate(float x, float y, float z)
		{
			this._14 += x;
			this._24 += y;
			this._34 += z;
		}

		public void Translate(cs2ParticleVector3 v)
		{
			this._14 += v.x;
			this._24 += v.y;
			this._34 += v.z;
		}

		/// <summary>
		/// Multiplies on the right like RotateX, which scales the first three columns and leaves
		/// the translation column as it is.
		/// </summary>
		public void Scale(float x, float y, float z)
		{
			cs2ParticleMatrix3 mtx = new cs2ParticleMatrix3();
			mtx.setScaling(x, y, z);
			cs2ParticleMatrix3 res = this * mtx;
			CopyFrom(res);
		}

		public void Scale(cs2ParticleVector3 v)
		{
			cs2ParticleMatrix3 mtx = new cs2ParticleMatrix3();
			mtx.setScaling(v.x, v.y, v.z);
			cs2ParticleMatrix3 res = this * mtx;
			CopyFrom(res);
		}

		/// <summary>
		/// Treats src as a point with w = 1 and ignores the fourth row, so no perspective divide
		/// happens; after setTranslation(1, 2, 3), the point (0, 0, 0) maps to (1, 2, 3).
		/// </summary>
		public void transform(cs2ParticleVector3 src, out cs2ParticleVector3 dst)
		{
			dst = new cs2ParticleVector3();
			dst.x = src.x * this._11 + src.y * this._12 + src.z * this._13 + this._14;
			dst.y = src.x * this._21 + src.y * this._22 + src.z * this._23 + this._24;
			dst.z = src.x * this._31 + src.y * this._32 + src.z * this._33 + this._34;
		}

		/// <summary>
		/// Same arithmetic as the out overload, returning a new vector instead.
		/// </summary>
		public cs2ParticleVector3 transform(cs2ParticleVector3 src)
		{
            return new cs2ParticleVector3
            {
                x = src.x * this._11 + src.y * this._12 + src.z * this._13 + this._14,
                y = src.x * this._21 + src.y * this._22 + src.z * this._23 + this._24,
                z = src.x * this._31 + src.y * this._32 + src.z * this._33 + this._34
            };
        }
	}
}
