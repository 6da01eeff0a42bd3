/*
 * Animates atlas-textured particles that lean out from m_pos and back, then sit still while the
 * particle at index 1 repeatedly jumps to a small random offset with a random spin and a mirrored
 * texture. ResetPos sets each particle's texture cell, tilt and outward point vec from the flip
 * flag, and Init reads the parameters and runs it for every base particle. Exec runs after Init
 * and walks state 0 (out to vec) and state 1 (back to m_pos). It then alternates state 2, a
 * one-call re-roll, with state 3, a hold, and adds the attach offset on every call.
 */
using System;
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	public class em_dis : Cs2ParticleBaseEx
	{
		private class PARAM_T
		{
			public int age;

			public int age_temp;

			public int state;

			public float rot;

			public cs2ParticleVector3 vec;

			public cs2ParticleVector3 pos;

			public PARAM_T()
			{
			}
		}

		private cs2ParticleVector3 m_pos;

		private int m_flip;

		private float m_scale;

		private int m_state0frame;

		private int m_state1frame;

		private int m_state2frame;

		private int m_state3frame;

		private PARAM_T[] m_pParam;

		private int m_num;

		private cs2ParticleVector3 m_vAdjust;

		private cs2ParticleVector3 m_vTemp;

		private cs2ParticleVector3 m_vPlaneBase;

		/// <summary>
		/// Top-left UVs of two half-size cells of a 2x2 texture atlas. Index 0 is used by particle
		/// 0, and index 1 by every other particle.
		/// </summary>
		private Vector2[] tbl_uv;

		public em_dis()
		{
			m_pParam = null;
			tbl_uv = new Vector2[4];
			tbl_uv[0] = new Vector2(0f, 0.5f);
			tbl_uv[1] = new Vector2(0.5f, 0.5f);
			tbl_uv[2] = new Vector2(0f, 0f);
			tbl_uv[3] = new Vector2(0.5f, 0f);
		}

		~em_dis()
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
			if (!Attach(p.count, 1, m_pParam))
			{
				return;
			}
			m_pos.x = p.param[0];
			m_pos.y = p.param[1];
			m_pos.z = 0f;
			// Any nonzero param[2] becomes 1.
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
			m_state2frame = (int)p.param[6];
			m_state3frame = (int)p.param[7];
			m_vPlaneBase.x = p.screen_width / 2f;
			m_vPlaneBase.y = p.screen_height / 2f;
			m_vPlaneBase.z = 0f;
			if (m_pBase == null)
			{
				return;
			}
			for (long j = 0L; j < m_numBase; j++)
			{
				ResetPos(j, p.width, p.height);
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
					// State 0 moves from m_pos to vec while growing to 1.2x and raising alpha to
					// 190. State 1 returns to m_pos, shrinks back and finishes alpha at 255.
					switch (pParam.state)
					{
					case 0:
					{
						int num3 = pParam.age - pParam.age_temp;
						m_vTemp.x = LinearInt(m_pos.x, pParam.vec.x, 0f, m_state0frame, num3);
						pPtcl.pos.x = m_vTemp.x;
						m_vTemp.y = LinearInt(m_pos.y, pParam.vec.y, 0f, m_state0frame, num3);
						pPtcl.pos.y = m_vTemp.y;
						float num4 = LinearInt(m_scale, m_scale * 1.2f, 0f, m_state0frame, num3);
						pPtcl.scale.y = num4;
						pPtcl.scale.x = num4;
						int num5 = (int)LinearInt(0f, 190f, 0f, m_state0frame, num3);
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
						m_vTemp.x = LinearInt(pParam.vec.x, m_pos.x, 0f, m_state1frame, num3);
						pPtcl.pos.x = m_vTemp.x;
						m_vTemp.y = LinearInt(pParam.vec.y, m_pos.y, 0f, m_state1frame, num3);
						pPtcl.pos.y = m_vTemp.y;
						float num4 = LinearInt(m_scale * 1.2f, m_scale, 0f, m_state1frame, num3);
						pPtcl.scale.y = num4;
						pPtcl.scale.x = num4;
						int num5 = (int)LinearInt(190f, 255f, 0f, m_state1frame, num3);
						pPtcl.col.a = (byte)num5;
						if (num3 > m_state1frame)
						{
							pParam.state = 2;
							pParam.age_temp = pParam.age;
						}
						break;
					}
					case 2:
					{
						// This state lasts one call only: every particle is placed at m_pos, which
						// is also stored in pParam.pos, and state 3 is set at once.
						int num3 = pParam.age - pParam.age_temp;
						pParam.pos.x = m_pos.x;
						pParam.pos.y = m_pos.y;
						pPtcl.pos.x = pParam.pos.x;
						pPtcl.pos.y = pParam.pos.y;
						// Only the particle at index 1 jitters. Its pParam.pos is offset by
						// frand()*6f-3f on each axis, and rot.z is set to 2*pi*frand().
						if (num2 == 1)
						{
							pParam.pos.x = m_pos.x + (frand() * 6f - 3f);
							pParam.pos.y = m_pos.y + (frand() * 6f - 3f);
							pPtcl.pos.x = pParam.pos.x;
							pPtcl.pos.y = pParam.pos.y;
							float num4 = m_scale * 0.8f + m_scale * 0.2f * frand();
							pPtcl.rot.z = MathF.PI * 2f * frand();
							// rand()%4 picks one of four orientations of the tbl_uv[1] cell: as
							// is, mirrored in u, mirrored in v, or mirrored in both. Any value
							// other than 0, 1 or 2 takes the last branch.
							int num6 = rand() % 4;
							if (num6 == 0)
							{
								pPtcl.p[0].tx.x = tbl_uv[1].x;
								pPtcl.p[0].tx.y = tbl_uv[1].y;
								pPtcl.p[1].tx.x = tbl_uv[1].x + 0.5f;
								pPtcl.p[1].tx.y = tbl_uv[1].y;
								pPtcl.p[2].tx.x = tbl_uv[1].x;
								pPtcl.p[2].tx.y = tbl_uv[1].y + 0.5f;
								pPtcl.p[3].tx.x = tbl_uv[1].x + 0.5f;
								pPtcl.p[3].tx.y = tbl_uv[1].y + 0.5f;
							}
							else if (num6 == 1)
							{
								pPtcl.p[0].tx.x = tbl_uv[1].x + 0.5f;
								pPtcl.p[0].tx.y = tbl_uv[1].y;
								pPtcl.p[1].tx.x = tbl_uv[1].x;
								pPtcl.p[1].tx.y = tbl_uv[1].y;
								pPtcl.p[2].tx.x = tbl_uv[1].x + 0.5f;
								pPtcl.p[2].tx.y = tbl_uv[1].y + 0.5f;
								pPtcl.p[3].tx.x = tbl_uv[1].x;
								pPtcl.p[3].tx.y = tbl_uv[1].y + 0.5f;
							}
							else if (num6 == 2)
							{
								pPtcl.p[0].tx.x = tbl_uv[1].x;
								pPtcl.p[0].tx.y = tbl_uv[1].y + 0.5f;
								pPtcl.p[1].tx.x = tbl_uv[1].x + 0.5f;
								pPtcl.p[1].tx.y = tbl_uv[1].y + 0.5f;
								pPtcl.p[2].tx.x = tbl_uv[1].x;
								pPtcl.p[2].tx.y = tbl_uv[1].y;
								pPtcl.p[3].tx.x = tbl_uv[1].x + 0.5f;
								pPtcl.p[3].tx.y = tbl_uv[1].y;
							}
							else
							{
								pPtcl.p[0].tx.x = tbl_uv[1].x + 0.5f;
								pPtcl.p[0].tx.y = tbl_uv[1].y + 0.5f;
								pPtcl.p[1].tx.x = tbl_uv[1].x;
								pPtcl.p[1].tx.y = tbl_uv[1].y + 0.5f;
								pPtcl.p[2].tx.x = tbl_uv[1].x + 0.5f;
								pPtcl.p[2].tx.y = tbl_uv[1].y;
								pPtcl.p[3].tx.x = tbl_uv[1].x;
								pPtcl.p[3].tx.y = tbl_uv[1].y;
							}
						}
						pParam.state = 3;
						pParam.age_temp = pParam.age;
						break;
					}
					// Holds the stored position and returns to state 2 for a re-roll once the
					// state time exceeds m_state3frame. With one elapsed frame per call, index 1
					// therefore jumps every m_state3frame+2 calls.
					case 3:
					{
						int num3 = pParam.age - pParam.age_temp;
						pPtcl.pos.x = pParam.pos.x;
						pPtcl.pos.y = pParam.pos.y;
						if (num3 > m_state3frame)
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
					// Stored positions stay unadjusted; the attach offset is added anew on each
					// call.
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
			pPtcl.anchor.x = tx * 0.5f;
			pPtcl.anchor.y = ty * 0.5f;
			// Particle 0 draws cell tbl_uv[0] and the others draw tbl_uv[1]. A flip of 1 swaps the
			// u coordinates to mirror the image horizontally and changes the tilt from -0.7 to
			// 0.7.
			if (no == 0L)
			{
				if (m_flip == 0)
				{
					pPtcl.p[0].tx.x = tbl_uv[0].x;
					pPtcl.p[0].tx.y = tbl_uv[0].y;
					pPtcl.p[1].tx.x = tbl_uv[0].x + 0.5f;
					pPtcl.p[1].tx.y = tbl_uv[0].y;
					pPtcl.p[2].tx.x = tbl_uv[0].x;
					pPtcl.p[2].tx.y = tbl_uv[0].y + 0.5f;
					pPtcl.p[3].tx.x = tbl_uv[0].x + 0.5f;
					pPtcl.p[3].tx.y = tbl_uv[0].y + 0.5f;
					pParam.rot = -0.7f;
				}
				else
				{
					pPtcl.p[0].tx.x = tbl_uv[0].x + 0.5f;
					pPtcl.p[0].tx.y = tbl_uv[0].y;
					pPtcl.p[1].tx.x = tbl_uv[0].x;
					pPtcl.p[1].tx.y = tbl_uv[0].y;
					pPtcl.p[2].tx.x = tbl_uv[0].x + 0.5f;
					pPtcl.p[2].tx.y = tbl_uv[0].y + 0.5f;
					pPtcl.p[3].tx.x = tbl_uv[0].x;
					pPtcl.p[3].tx.y = tbl_uv[0].y + 0.5f;
					pParam.rot = 0.7f;
				}
			}
			else if (m_flip == 0)
			{
				pPtcl.p[0].tx.x = tbl_uv[1].x;
				pPtcl.p[0].tx.y = tbl_uv[1].y;
				pPtcl.p[1].tx.x = tbl_uv[1].x + 0.5f;
				pPtcl.p[1].tx.y = tbl_uv[1].y;
				pPtcl.p[2].tx.x = tbl_uv[1].x;
				pPtcl.p[2].tx.y = tbl_uv[1].y + 0.5f;
				pPtcl.p[3].tx.x = tbl_uv[1].x + 0.5f;
				pPtcl.p[3].tx.y = tbl_uv[1].y + 0.5f;
				pParam.rot = -0.7f;
			}
			else
			{
				pPtcl.p[0].tx.x = tbl_uv[1].x + 0.5f;
				pPtcl.p[0].tx.y = tbl_uv[1].y;
				pPtcl.p[1].tx.x = tbl_uv[1].x;
				pPtcl.p[1].tx.y = tbl_uv[1].y;
				pPtcl.p[2].tx.x = tbl_uv[1].x + 0.5f;
				pPtcl.p[2].tx.y = tbl_uv[1].y + 0.5f;
				pPtcl.p[3].tx.x = tbl_uv[1].x;
				pPtcl.p[3].tx.y = tbl_uv[1].y + 0.5f;
				pParam.rot = 0.7f;
			}
			pPtcl.pos.x = m_pos.x;
			pPtcl.pos.y = m_pos.y;
			pPtcl.pos.z = 0f;
			pPtcl.scale.x = m_scale;
			pPtcl.scale.y = m_scale;
			pPtcl.scale.z = 1f;
			// vec is the direction (0,-1,0) rotated by the tilt, multiplied by 50*m_scale and
			// measured from m_pos; with m_scale 1 the particle leans 50 units out.
			cs2ParticleVector3 outv = new cs2ParticleVector3();
			cs2ParticleVector3 invec = new cs2ParticleVector3(0f, -1f, 0f);
			cs2ParticleMatrix3 cs2ParticleMatrix = new cs2ParticleMatrix3();
			cs2ParticleMatrix.setZRotation(pParam.rot);
			cs2ParticleMatrix.transform(invec, out outv);
			pParam.vec = outv * m_scale * 50f + m_pos;
			// The particle starts transparent in state 0 with both age counters cleared.
			pPtcl.col.a = 0;
			pParam.age = 0;
			pParam.age_temp = 0;
			pParam.state = 0;
		}
	}
}
