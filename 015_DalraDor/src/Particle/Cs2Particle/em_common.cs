/*
 * Moves each particle out from m_pos along a tilted direction past its resting point, then back to
 * settle there, scaling up and back while fading in. Init reads the position, flip, scale and two
 * frame counts from p.param and calls ResetPos for each base particle. ResetPos precomputes the
 * overshoot point vec1 and the resting point vec2. Exec runs after Init and steps through state 0
 * (out to vec1) and state 1 (back to vec2), then holds at vec2. On every call it adds the attach
 * point's offset from the screen center.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	public class em_common : Cs2ParticleBaseEx
	{
		/// <summary>
		/// rot is the tilt chosen from m_flip; vec1 and vec2 are the far point and the rest point
		/// that ResetPos derives from it.
		/// </summary>
		private class PARAM_T
		{
			public int age;

			public int age_temp;

			public int state;

			public float rot;

			public cs2ParticleVector3 vec1;

			public cs2ParticleVector3 vec2;

			public PARAM_T()
			{
			}
		}

		private cs2ParticleVector3 m_pos;

		private int m_flip;

		private int m_anim;

		private float m_scale;

		private int m_state0frame;

		private int m_state1frame;

		private float m_halfsize;

		private PARAM_T[] m_pParam;

		private int m_num;

		private cs2ParticleVector3 m_vAdjust;

		private cs2ParticleVector3 m_vTemp;

		private cs2ParticleVector3 m_vPlaneBase;

		public em_common()
		{
			m_pParam = null;
		}

		~em_common()
		{
		}

		public override void Init(INITPARAM p)
		{
			int i;
			if (m_pParam == null)
			{
				m_pParam = new PARAM_T[p.count];
				for (i = 0; i < p.count; i++)
				{
					m_pParam[i] = new PARAM_T();
				}
			}
			if (Attach(p.count, 1, m_pParam))
			{
				m_pos.x = p.param[0];
				m_pos.y = p.param[1];
				m_pos.z = 0f;
				// Any nonzero param[2] becomes 1, so m_flip is either 0 or 1.
				m_flip = (int)p.param[2];
				if (m_flip == 0)
				{
					m_flip = 0;
				}
				else
				{
					m_flip = 1;
				}
				// param[3] is a percentage, so 100 gives 1.0; values below 0.001 are raised to it.
				m_scale = p.param[3] / 100f;
				if (m_scale < 0.001f)
				{
					m_scale = 0.001f;
				}
				m_state0frame = (int)p.param[4];
				m_state1frame = (int)p.param[5];
				// m_halfsize scales the travel distance: 1 when the height exceeds 256, otherwise
				// 0.5.
				if (p.height > 256f)
				{
					m_halfsize = 1f;
				}
				else
				{
					m_halfsize = 0.5f;
				}
				m_vPlaneBase.x = p.screen_width / 2f;
				m_vPlaneBase.y = p.screen_height / 2f;
				m_vPlaneBase.z = 0f;
				if (m_pBase != null)
				{
					for (long j = 0L; j < m_numBase; j++)
					{
						ResetPos(j, p.width, p.height);
					}
				}
			}
		}

		public override void Exec(EXECPARAM p, int before, int frame)
		{
			if (m_pBase != null)
			{
				float num = frame - before;
				m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
				m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;
				for (long num2 = 0L; num2 < m_numBase; num2++)
				{
					PARAM_T pParam = (PARAM_T)m_pBase[num2].pParam;
					Cs2ParticleBase.PARTICLE pPtcl = m_pBase[num2].pPtcl;
					// When state 1 finishes it sets state 10, which falls to the default branch
					// and pins the particle at vec2 from then on.
					switch (pParam.state)
					{
					case 0:
					{
						int num3 = pParam.age - pParam.age_temp;
						m_vTemp.x = LinearInt(m_pos.x, pParam.vec1.x, 0f, m_state0frame, num3);
						pPtcl.pos.x = m_vTemp.x;
						m_vTemp.y = LinearInt(m_pos.y, pParam.vec1.y, 0f, m_state0frame, num3);
						pPtcl.pos.y = m_vTemp.y;
						// During the outward move, scale goes from m_scale to 1.3x and alpha from
						// 0 to 128. State 1 reverses the scale and carries alpha on to 255.
						float num4 = LinearInt(m_scale, m_scale * 1.3f, 0f, m_state0frame, num3);
						pPtcl.scale.y = num4;
						num4 = LinearInt(m_scale, m_scale * 1.3f, 0f, m_state0frame, num3);
						pPtcl.scale.x = num4;
						int num5 = (int)LinearInt(0f, 128f, 0f, m_state0frame, num3);
						pPtcl.col.a = (byte)num5;
						if (num3 > m_state0frame)
						{
							pParam.state = 1;
							pParam.age_temp = pParam.age;
						}
						break;
					}
					case 1:
					{
						int num3 = pParam.age - pParam.age_temp;
						m_vTemp.x = LinearInt(pParam.vec1.x, pParam.vec2.x, 0f, m_state1frame, num3);
						pPtcl.pos.x = m_vTemp.x;
						m_vTemp.y = LinearInt(pParam.vec1.y, pParam.vec2.y, 0f, m_state1frame, num3);
						pPtcl.pos.y = m_vTemp.y;
						float num4 = LinearInt(m_scale * 1.3f, m_scale, 0f, m_state1frame, num3);
						pPtcl.scale.y = num4;
						num4 = LinearInt(m_scale * 1.3f, m_scale, 0f, m_state1frame, num3);
						pPtcl.scale.x = num4;
						int num5 = (int)LinearInt(128f, 255f, 0f, m_state1frame, num3);
						pPtcl.col.a = (byte)num5;
						if (num3 > m_state1frame)
						{
							pParam.state = 10;
							pParam.age_temp = pParam.age;
						}
						break;
					}
					default:
						pPtcl.pos.x = pParam.vec2.x;
						pPtcl.pos.y = pParam.vec2.y;
						break;
					}
					// Positions are recomputed on every call, so adding m_vAdjust here never
					// accumulates.
					pPtcl.pos.x += m_vAdjust.x;
					pPtcl.pos.y += m_vAdjust.y;
					pParam.age += (int)num;
				}
			}
		}

		public override void Stop(STOPPARAM p)
		{
		}

		private void ResetPos(long no, float tx, float ty)
		{
			PARAM_T pParam = (PARAM_T)m_pBase[no].pParam;
			Cs2ParticleBase.PARTICLE pPtcl = m_pBase[no].pPtcl;
			// Quad corners are centered on the particle origin and span tx by ty.
			pPtcl.p[0].v.x = (0f - tx) / 2f;
			pPtcl.p[0].v.y = (0f - ty) / 2f;
			pPtcl.p[0].v.z = 0f;
			pPtcl.p[1].v.x = tx / 2f;
			pPtcl.p[1].v.y = (0f - ty) / 2f;
			pPtcl.p[1].v.z = 0f;
			pPtcl.p[2].v.x = (0f - tx) / 2f;
			pPtcl.p[2].v.y = ty / 2f;
			pPtcl.p[2].v.z = 0f;
			pPtcl.p[3].v.x = tx / 2f;
			pPtcl.p[3].v.y = ty / 2f;
			pPtcl.p[3].v.z = 0f;
			pPtcl.pos.x = m_pos.x;
			pPtcl.pos.y = m_pos.y;
			pPtcl.pos.z = 0f;
			pPtcl.scale.x = m_scale;
			pPtcl.scale.y = m_scale;
			pPtcl.scale.z = 1f;
			// The flip flag picks the tilt sign, -0.5 or 0.5, which is used both for the drawn
			// rotation and for the travel direction.
			if (m_flip == 0)
			{
				pParam.rot = -0.5f;
			}
			else
			{
				pParam.rot = 0.5f;
			}
			pPtcl.rot.z = pParam.rot;
			// Rotating the unit vector (0,-1,0) by rot gives the travel direction. With m_scale 1
			// and m_halfsize 1, vec1 lies 300 units from m_pos and vec2 100 units, so the particle
			// overshoots to 300 and then drops back to 100.
			cs2ParticleVector3 invec = new cs2ParticleVector3(0f, -1f, 0f);
			cs2ParticleVector3 outv = new cs2ParticleVector3();
			cs2ParticleMatrix3 cs2ParticleMatrix = new cs2ParticleMatrix3();
			cs2ParticleMatrix.setZRotation(pParam.rot);
			cs2ParticleMatrix.transform(invec, out outv);
			pParam.vec1 = outv * m_scale * 300f * m_halfsize + m_pos;
			pParam.vec2 = outv * m_scale * 100f * m_halfsize + m_pos;
			pPtcl.col.a = 0;
			pParam.age = 0;
			pParam.age_temp = 0;
			pParam.state = 0;
		}
	}
}
