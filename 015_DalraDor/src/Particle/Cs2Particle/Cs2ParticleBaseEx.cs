/*
 * Extends the effect base by grouping particles into base particles that each own sub particles,
 * and adds Vector3 helpers for the subclasses.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	public class Cs2ParticleBaseEx : Cs2ParticleBase
	{
		protected struct BASE_T
		{
			public object pParam;
			public Cs2ParticleBase.PARTICLE pPtcl;
			public int numSub;
			public Cs2ParticleBaseEx.SUB_T[] pSub;
		}

		protected struct SUB_T
		{
			public object pParam;
			public Cs2ParticleBase.PARTICLE pPtcl;
		}

		protected Cs2ParticleBaseEx.BASE_T[] m_pBase;
		protected int m_numBase;
		/// <summary>
		/// Splits lpParticle: the first numPtcl / numSub entries become bases, and the rest go to
		/// the bases in order, numSub - 1 each. With 12 particles and numSub 3 there are 4 bases;
		/// base 0 gets entries 4 and 5, and base 1 gets 6 and 7. Integer division drops leftovers,
		/// so 10 particles with numSub 3 uses 9. A numSub of 0 makes every particle a base with no
		/// subs. pParam is indexed in step with lpParticle, and m_pBase is allocated only on the
		/// first call.
		/// </summary>
		protected bool Attach(int numPtcl, int numSub, object[] pParam)
		{
			int num = numSub;
			if (num == 0)
			{
				this.m_numBase = numPtcl;
			}
			else
			{
				this.m_numBase = numPtcl / num;
			}
			if (this.m_pBase == null)
			{
				this.m_pBase = new Cs2ParticleBaseEx.BASE_T[this.m_numBase];
			}
			if (this.m_pBase != null)
			{
				for (int i = 0; i < this.m_numBase; i++)
				{
					this.m_pBase[i].pPtcl = base.lpParticle[i];
					if (num == 0)
					{
						this.m_pBase[i].numSub = 0;
						this.m_pBase[i].pSub = null;
					}
					else
					{
						this.m_pBase[i].numSub = num - 1;
						this.m_pBase[i].pSub = new Cs2ParticleBaseEx.SUB_T[this.m_pBase[i].numSub];
					}
					this.m_pBase[i].pParam = pParam[i];
				}
			}
			if (this.m_pBase != null)
			{
				int index = this.m_numBase;
				for (int j = 0; j < this.m_numBase; j++)
				{
					for (int k = 0; k < this.m_pBase[j].numSub; k++)
					{
						this.m_pBase[j].pSub[k].pPtcl = base.lpParticle[index];
						this.m_pBase[j].pSub[k].pParam = pParam[index];
						index++;
					}
				}
			}
			return true;
		}

		protected Vector3 vec_plus(Vector3 src1, Vector3 src2)
		{
			return src1 + src2;
		}

		protected Vector3 vec_minus(Vector3 src1, Vector3 src2)
		{
			return src1 - src2;
		}

		protected Vector3 vec_mul(Vector3 src, float num)
		{
			return src * num;
		}

		/// <summary>
		/// A zero divisor returns the zero vector instead of dividing.
		/// </summary>
		protected Vector3 vec_div(Vector3 dst, Vector3 src, float num)
		{
            if (num == 0f)
            {
                return Vector3.zero;
            }
            return src / num;
        }

		protected float vec_dot(Vector3 src1, Vector3 src2)
		{
			return src1.x * src2.x + src1.y * src2.y + src1.z * src2.z;
		}

		protected Vector3 vec_cross(Vector3 src1, Vector3 src2)
		{
            return new Vector3
            {
                x = src1.y * src2.z - src1.z * src2.y,
                y = src1.z * src2.x - src1.x * src2.z,
                z = src1.x * src2.y - src1.y * src2.x
            };
        }

		protected float vec_length(Vector3 src)
		{
			return Mathf.Sqrt(src.x * src.x + src.y * src.y + src.z * src.z);
		}
	}
}
