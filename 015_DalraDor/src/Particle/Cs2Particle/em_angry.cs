/*
 * Drives a pulsing particle effect. Each base particle grows in and fades up at m_pos, settles to
 * m_scale, then shakes sideways while its size throbs. Each Exec call also leaves one fading,
 * slowly growing copy of the particle's current pose in a free sub-particle. Init reads the
 * position, the scale and the per-state frame counts from p.param, then calls ResetPos on every
 * base particle to put it and its subs in their start state. Exec runs after Init: it advances
 * each particle's state machine by the frames elapsed since the previous call and shifts
 * everything by the attach point's offset from the screen center.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	public class em_angry : Cs2ParticleBaseEx
	{
		/// <summary>
		/// Per-particle state shared by base and sub particles. age counts frames, and age_temp
		/// holds the age at which the current state began, so age - age_temp is the time spent in
		/// that state. pos is used only by subs, to keep the spot where they were spawned.
		/// </summary>
		private class PARAM_T
		{
			public int age;

			public int age_temp;

			public int state;

			public cs2ParticleVector3 pos;

			public PARAM_T()
			{
			}
		}

		private cs2ParticleVector3 m_pos;

		private float m_scale;

		private int m_state0frame;

		private int m_state1frame;

		private int m_state2frame;

		private int m_state3frame;

		private int m_state4frame;

		private int m_state5frame;

		private int m_state6frame;

		private int m_state7frame;

		private int m_state8frame;

		private PARAM_T[] m_pParam;

		/// <summary>
		/// Multiplier for the shake amplitude: 1 when the texture height passed to Init exceeds
		/// 256, otherwise 0.5.
		/// </summary>
		private float m_halfsize;

		/// <summary>
		/// Offset added after all positions are computed, recomputed each Exec as vAttachPLPos
		/// minus m_vPlaneBase.
		/// </summary>
		private cs2ParticleVector3 m_vAdjust;

		private cs2ParticleVector3 m_vTemp;

		private cs2ParticleVector3 m_vPlaneBase;

		public em_angry()
		{
			m_pParam = null;
		}

		~em_angry()
		{
		}

		public override void Init(INITPARAM p)
		{
			int i;
			// The array is built only on the first Init, so later calls reuse it at the size of
			// the first p.count.
			if (m_pParam == null)
			{
				m_pParam = new PARAM_T[p.count];
				for (i = 0; i < p.count; i++)
				{
					m_pParam[i] = new PARAM_T();
				}
			}
			if (Attach(p.count, p.count, m_pParam))
			{
				m_pos.x = p.param[0];
				m_pos.y = p.param[1];
				m_pos.z = 0f;
				// param[2] is a percentage, so 150 gives 1.5; zero or negative values are raised
				// to 0.001 so the scale stays positive.
				m_scale = p.param[2] / 100f;
				if (m_scale < 0.001f)
				{
					m_scale = 0.001f;
				}
				// Each frame count is the length of a state in Exec. A state ends on the call
				// where its elapsed count first exceeds the value, for example 11 with a count of
				// 10.
				m_state0frame = (int)p.param[3];
				m_state1frame = (int)p.param[4];
				m_state2frame = (int)p.param[5];
				m_state3frame = (int)p.param[6];
				m_state4frame = (int)p.param[7];
				m_state5frame = (int)p.param[8];
				m_state6frame = (int)p.param[9];
				m_state7frame = (int)p.param[10];
				m_state8frame = (int)p.param[11];
				if (p.height > 256f)
				{
					m_halfsize = 1f;
				}
				else
				{
					m_halfsize = 0.5f;
				}
				// Screen center. For example, a 640x480 screen gives (320,240), and an attach
				// point at (400,300) then shifts everything by (80,60).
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
				// Elapsed frames since the previous call. Ages advance by this amount truncated to
				// int, so state timing holds even when calls skip frames.
				float num = frame - before;
				m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
				m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;
				for (long num2 = 0L; num2 < m_numBase; num2++)
				{
					PARAM_T pParam = (PARAM_T)m_pBase[num2].pParam;
					Cs2ParticleBase.PARTICLE pPtcl = m_pBase[num2].pPtcl;
					// States run 0, 1, 2, 3, 4 and then loop 2, 3, 4 for as long as Exec runs.
					// Position is rewritten from m_pos on every call, so the m_vAdjust added at
					// the end never accumulates.
					switch (pParam.state)
					{
					case 0:
					{
						int num3 = pParam.age - pParam.age_temp;
						pPtcl.pos.x = m_pos.x;
						pPtcl.pos.y = m_pos.y;
						// Scale starts at a tenth of m_scale, matching ResetPos, and is given 1.4x
						// as its end value. Rotation here uses m_state1frame as its span, while
						// scale and alpha use m_state0frame.
						float num4 = LinearInt(m_scale * 0.1f, m_scale * 1.4f, 0f, m_state0frame, num3);
						pPtcl.scale.x = num4;
						pPtcl.scale.y = num4;
						float num5 = LinearInt(0f, 1f, 0f, m_state1frame, num3);
						pPtcl.rot.z = num5;
						int num6 = (int)LinearInt(0f, 255f, 0f, m_state0frame, num3);
						pPtcl.col.a = (byte)num6;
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
						pPtcl.pos.x = m_pos.x;
						pPtcl.pos.y = m_pos.y;
						// Scale goes from the 1.4x overshoot back to m_scale and rotation goes
						// from 1 to 0.3. Alpha keeps whatever value state 0 left.
						float num4 = LinearInt(m_scale * 1.4f, m_scale, 0f, m_state1frame, num3);
						pPtcl.scale.x = num4;
						pPtcl.scale.y = num4;
						float num5 = LinearInt(1f, 0.3f, 0f, m_state1frame, num3);
						pPtcl.rot.z = num5;
						if (num3 > m_state1frame)
						{
							pParam.state = 2;
							pParam.age_temp = pParam.age;
						}
						break;
					}
					case 2:
					{
						int num3 = pParam.age - pParam.age_temp;
						// Horizontal shake is TriWave of the state time multiplied by
						// m_scale*4*m_halfsize. With m_scale 1 and a texture 256 high, that factor
						// is 2.
						float num7 = TriWave(num3, 4f) * m_scale * 4f * m_halfsize;
						pPtcl.pos.x = m_pos.x + num7;
						pPtcl.pos.y = m_pos.y;
						if (num3 > m_state2frame)
						{
							pParam.state = 3;
							pParam.age_temp = pParam.age;
						}
						break;
					}
					case 3:
					{
						int num3 = pParam.age - pParam.age_temp;
						float num7 = TriWave(num3, 4f) * m_scale * 4f * m_halfsize;
						pPtcl.pos.x = m_pos.x + num7;
						pPtcl.pos.y = m_pos.y;
						// States 3 and 4 keep the shake going: state 3 grows the scale to 1.1x,
						// and state 4 starts from 1.2x and returns to m_scale before handing back
						// to state 2.
						float num4 = LinearInt(m_scale, m_scale * 1.1f, 0f, m_state3frame, num3);
						pPtcl.scale.x = num4;
						pPtcl.scale.y = num4;
						if (num3 > m_state3frame)
						{
							pParam.state = 4;
							pParam.age_temp = pParam.age;
						}
						break;
					}
					case 4:
					{
						int num3 = pParam.age - pParam.age_temp;
						float num7 = TriWave(num3, 4f) * m_scale * 4f * m_halfsize;
						pPtcl.pos.x = m_pos.x + num7;
						pPtcl.pos.y = m_pos.y;
						float num4 = LinearInt(m_scale * 1.2f, m_scale, 0f, m_state4frame, num3);
						pPtcl.scale.x = num4;
						pPtcl.scale.y = num4;
						if (num3 > m_state4frame)
						{
							pParam.state = 2;
							pParam.age_temp = pParam.age;
						}
						break;
					}
					default:
						pPtcl.pos.x = m_pos.x;
						pPtcl.pos.y = m_pos.y;
						break;
					}
					// Spawns at most one trail copy per call. The first idle sub takes the
					// particle's pose before m_vAdjust is added, is pushed one unit back in z and
					// is marked active; if every sub is active, nothing is spawned.
					for (int i = 0; i < m_pBase[num2].numSub; i++)
					{
						PARAM_T pParam2 = (PARAM_T)m_pBase[num2].pSub[i].pParam;
						if (pParam2.state == 0)
						{
							pParam2.pos.x = pPtcl.pos.x;
							pParam2.pos.y = pPtcl.pos.y;
							pParam2.pos.z = pPtcl.pos.z;
							m_pBase[num2].pSub[i].pPtcl.pos = pPtcl.pos;
							m_pBase[num2].pSub[i].pPtcl.pos.z -= 1f;
							m_pBase[num2].pSub[i].pPtcl.rot = pPtcl.rot;
							m_pBase[num2].pSub[i].pPtcl.scale = pPtcl.scale;
							pParam2.state = 1;
							break;
						}
					}
					// Active subs, including one spawned on this same call, stay at their stored
					// spot. Their alpha is given 30 to 0 over 29 frames of age and their scale
					// grows 1% per call. Once age passes 29 they are hidden and returned to idle
					// for reuse.
					for (int i = 0; i < m_pBase[num2].numSub; i++)
					{
						PARAM_T pParam3 = (PARAM_T)m_pBase[num2].pSub[i].pParam;
						if (pParam3.state != 0)
						{
							m_pBase[num2].pSub[i].pPtcl.pos.x = pParam3.pos.x;
							m_pBase[num2].pSub[i].pPtcl.pos.y = pParam3.pos.y;
							int num6 = (int)LinearInt(30f, 0f, 0f, 29f, pParam3.age);
							m_pBase[num2].pSub[i].pPtcl.col.a = (byte)num6;
							m_pBase[num2].pSub[i].pPtcl.scale.x *= 1.01f;
							m_pBase[num2].pSub[i].pPtcl.scale.y = m_pBase[num2].pSub[i].pPtcl.scale.x;
							pParam3.age += (int)num;
							if (pParam3.age > 29)
							{
								m_pBase[num2].pSub[i].pPtcl.col.a = 0;
								pParam3.age = 0;
								pParam3.state = 0;
							}
							// Stored sub positions are unadjusted, so the current attach offset is
							// added afresh on each call.
							m_pBase[num2].pSub[i].pPtcl.pos.x += m_vAdjust.x;
							m_pBase[num2].pSub[i].pPtcl.pos.y += m_vAdjust.y;
						}
					}
					pPtcl.pos.x += m_vAdjust.x;
					pPtcl.pos.y += m_vAdjust.y;
					pParam.age += (int)num;
				}
			}
		}

		public override void Stop(STOPPARAM p)
		{
		}

		/// <summary>
		/// Puts base particle no and all its subs at their start: anchor at the middle of a tx by
		/// ty image, position m_pos, scale one tenth of m_scale, alpha 0 and state 0.
		/// </summary>
		private void ResetPos(long no, float tx, float ty)
		{
			PARAM_T pParam = (PARAM_T)m_pBase[no].pParam;
			Cs2ParticleBase.PARTICLE pPtcl = m_pBase[no].pPtcl;
			pPtcl.anchor.x = tx * 0.5f;
			pPtcl.anchor.y = ty * 0.5f;
			pPtcl.pos.x = m_pos.x;
			pPtcl.pos.y = m_pos.y;
			pPtcl.pos.z = 0f;
			pPtcl.scale.x = m_scale * 0.1f;
			pPtcl.scale.y = pPtcl.scale.x;
			pPtcl.scale.z = 1f;
			pPtcl.col.a = 0;
			pParam.age = 0;
			pParam.age_temp = 0;
			pParam.state = 0;
			for (int i = 0; i < m_pBase[no].numSub; i++)
			{
				PARAM_T pParam2 = (PARAM_T)m_pBase[no].pSub[i].pParam;
				pParam2.age = 0;
				pParam2.state = 0;
				m_pBase[no].pSub[i].pPtcl.anchor = pPtcl.anchor;
				m_pBase[no].pSub[i].pPtcl.pos = pPtcl.pos;
				m_pBase[no].pSub[i].pPtcl.scale = pPtcl.scale;
				// Each sub's four corner colors become white with zero alpha.
				for (int j = 0; j < 4; j++)
				{
					m_pBase[no].pSub[i].pPtcl.p[j].col.r = byte.MaxValue;
					m_pBase[no].pSub[i].pPtcl.p[j].col.g = byte.MaxValue;
					m_pBase[no].pSub[i].pPtcl.p[j].col.b = byte.MaxValue;
					m_pBase[no].pSub[i].pPtcl.p[j].col.a = 0;
				}
			}
		}
	}
}
