/*
 * Releases particles one by one from a start point, each travelling along a spline aimed at random
 * within a cone either side of the horizontal. While travelling, each particle fades in and out
 * and its x and y scale pulse in opposite directions; when it finishes it is restarted. Init reads
 * the parameters, switches to additive blending and resets every particle through ResetPos. Exec
 * grows the active count on random updates, runs each active particle through states 0 to 2, and
 * resets it after that. The pSub entries of each main particle copy its position and scale and use
 * a different quarter of the texture. Every position is shifted by the offset from the screen
 * centre to vAttachPLPos.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	public class kirakira : Cs2ParticleBaseEx
	{
		/// <summary>
		/// age_temp is the age at the last state change. scale is the base size chosen by ResetPos,
		/// around which Exec varies the drawn scale.
		/// </summary>
		private class PARAM_T
		{
			public int age;

			public int age_temp;

			public int state;

			public float scale;

			public float frame;

			public cs2ParticleSpline spline;
		}

		private float m_scale;

		/// <summary>
		/// Frame lengths of state 0, the fade-in and the fade-out; negative inputs become 0.
		/// </summary>
		private int m_visibleframe;

		private int m_moveframe;

		private int m_outframe;

		/// <summary>
		/// Exec raises m_num by m_create only when rand() % m_chance is 0.
		/// </summary>
		private int m_chance;

		private int m_create;

		/// <summary>
		/// When nonzero, Init starts the first half of the particles part-way through their life
		/// using InitPos.
		/// </summary>
		private int m_init;

		private int m_addblend;

		/// <summary>
		/// ResetPos places the spline end frand() * m_width + m_width away from the start.
		/// </summary>
		private float m_width;

		/// <summary>
		/// Half-angle in degrees of the cone, around the chosen horizontal direction, in which a
		/// spline end is aimed.
		/// </summary>
		private float m_angle;

		private PARAM_T[] m_pParam;

		private cs2ParticleVector3 m_start_pos;

		/// <summary>
		/// Number of leading particles Exec updates; it starts at 1 and is capped at m_numBase.
		/// </summary>
		private int m_num;

		private cs2ParticleVector3 m_vAdjust;

		private cs2ParticleVector3 m_vTemp;

		private cs2ParticleVector3 m_vPlaneBase;

		/// <summary>
		/// UV origins of the four texture quarters, each 0.5 wide. Main particles use tbl_uv[1] and
		/// the pSub entries use tbl_uv[2].
		/// </summary>
		private Vector2[] tbl_uv;

		public kirakira()
		{
			m_pParam = null;
			tbl_uv = new Vector2[4];
			tbl_uv[0] = new Vector2(0f, 0.5f);
			tbl_uv[1] = new Vector2(0f, 0f);
			tbl_uv[2] = new Vector2(0.5f, 0.5f);
			tbl_uv[3] = new Vector2(0.5f, 0f);
		}

		~kirakira()
		{
		}

		public override void Init(INITPARAM p)
		{
			if (m_pParam == null)
			{
				int i;
				m_pParam = new PARAM_T[p.count];
				for (i = 0; i < p.count; i++)
				{
					m_pParam[i] = new PARAM_T();
					m_pParam[i].spline = new cs2ParticleSpline();
				}
			}
			// Returns without reading any parameters when Attach fails.
			if (!Attach(p.count, 1, m_pParam))
			{
				return;
			}
			m_start_pos.x = p.param[0];
			m_start_pos.y = p.param[1];
			m_start_pos.z = 0f;
			m_scale = p.param[2] / 100f;
			if (m_scale < 0.001f)
			{
				m_scale = 0.001f;
			}
			m_width = p.param[3];
			m_angle = p.param[4];
			m_visibleframe = (int)p.param[5];
			if (m_visibleframe < 0)
			{
				m_visibleframe = 0;
			}
			m_moveframe = (int)p.param[6];
			if (m_moveframe < 0)
			{
				m_moveframe = 0;
			}
			m_outframe = (int)p.param[7];
			if (m_outframe < 0)
			{
				m_outframe = 0;
			}
			m_num = 1;
			m_chance = 2;
			m_create = 1;
			m_init = 0;
			BlendMode = BLENDMODE.BM_ADD1;
			m_vPlaneBase.x = p.screen_width / 2f;
			m_vPlaneBase.y = p.screen_height / 2f;
			m_vPlaneBase.z = 0f;
			if (m_pBase == null)
			{
				return;
			}
			// In this branch the first m_numBase / 2 particles are pre-aged through InitPos and
			// the rest are reset normally.
			if (m_init != 0)
			{
				m_num = m_numBase / 2;
				for (int i = 0; i < m_num; i++)
				{
					InitPos(i, p.width, p.height);
				}
				for (int no = m_num; no < m_numBase; no++)
				{
					ResetPos(no, p.width, p.height);
				}
				return;
			}
			// Otherwise every particle is reset and only the first one starts active.
			m_num = 1;
			for (int no = 0; no < m_numBase; no++)
			{
				ResetPos(no, p.width, p.height);
			}
		}

		public override void Exec(EXECPARAM p, int before, int frame)
		{
			if (m_pBase == null)
			{
				return;
			}
			float elapsedFrames = frame - before;
			m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
			m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;
			// The active count grows by m_create on updates where rand() % m_chance is 0 and stops
			// at m_numBase. Particles beyond the count stay as ResetPos left them.
			if (rand() % m_chance == 0)
			{
				m_num += m_create;
			}
			if (m_num > m_numBase)
			{
				m_num = m_numBase;
			}
			for (int i = 0; i < m_num; i++)
			{
				PARAM_T param = (PARAM_T)m_pBase[i].pParam;
				PARTICLE pPtcl = m_pBase[i].pPtcl;
				switch (param.state)
				{
				// In state 0 alpha stays at the 0 set by ResetPos. Because ResetPos sets age to
				// m_visibleframe, the test age > m_visibleframe passes on the next update once age
				// has been advanced.
				case 0:
					m_vTemp = param.spline.getPosition(param.age);
					pPtcl.pos.x = m_vTemp.x;
					pPtcl.pos.y = m_vTemp.y;
					pPtcl.pos.z = m_vTemp.z;
					if (param.age > m_visibleframe)
					{
						param.state = 1;
						param.age_temp = param.age;
					}
					break;
				case 1:
				{
					int stateAge = param.age - param.age_temp;
					m_vTemp = param.spline.getPosition(param.age);
					pPtcl.pos.x = m_vTemp.x;
					pPtcl.pos.y = m_vTemp.y;
					pPtcl.pos.z = m_vTemp.z;
					// Both axes read TriWave(age, 30): x adds a twentieth of it and y subtracts a
					// fortieth, so the shape stretches one way while it shrinks the other.
					pPtcl.scale.x = param.scale + TriWave(param.age, 30f) / 20f;
					pPtcl.scale.y = param.scale - TriWave(param.age, 30f) / 40f;
					pPtcl.scale.z = 1f;
					// Fade in: LinearInt from 0 to 255 over m_moveframe frames, then state 2.
					int alpha = (int)LinearInt(0f, 255f, 0f, m_moveframe, stateAge);
					pPtcl.col.a = (byte)alpha;
					if (stateAge > m_moveframe)
					{
						param.state = 2;
						param.age_temp = param.age;
					}
					break;
				}
				case 2:
				{
					int stateAge = param.age - param.age_temp;
					m_vTemp = param.spline.getPosition(param.age);
					pPtcl.pos.x = m_vTemp.x;
					pPtcl.pos.y = m_vTemp.y;
					pPtcl.pos.z = m_vTemp.z;
					pPtcl.scale.x = param.scale + TriWave(param.age, 30f) / 20f;
					pPtcl.scale.y = param.scale - TriWave(param.age, 30f) / 40f;
					pPtcl.scale.z = 1f;
					// Fade out: LinearInt from 255 to 0 over m_outframe frames, then state 3,
					// which reaches the default case.
					int alpha = (int)LinearInt(255f, 0f, 0f, m_outframe, stateAge);
					pPtcl.col.a = (byte)alpha;
					if (stateAge > m_outframe)
					{
						param.state = 3;
						param.age_temp = param.age;
					}
					break;
				}
				// State 3 and above restart the particle. Its age is still advanced below, so on
				// the next update it passes the state 0 test straight away.
				default:
					ResetPos(i, p.width, p.height);
					break;
				}
				// At most one idle pSub entry is claimed per update. It takes the main particle's
				// anchor, position and scale, and its four corners are set to the tbl_uv[2]
				// quarter, with u and v running from 0.5 to 1.
				for (int j = 0; j < m_pBase[i].numSub; j++)
				{
					PARAM_T subParam = (PARAM_T)m_pBase[i].pSub[j].pParam;
					if (subParam.state == 0)
					{
						m_pBase[i].pSub[j].pPtcl.anchor = pPtcl.anchor;
						m_pBase[i].pSub[j].pPtcl.pos.x = pPtcl.pos.x;
						m_pBase[i].pSub[j].pPtcl.pos.y = pPtcl.pos.y;
						m_pBase[i].pSub[j].pPtcl.col.a = 0;
						m_pBase[i].pSub[j].pPtcl.p[0].tx.x = tbl_uv[2].x;
						m_pBase[i].pSub[j].pPtcl.p[0].tx.y = tbl_uv[2].y;
						m_pBase[i].pSub[j].pPtcl.p[1].tx.x = tbl_uv[2].x + 0.5f;
						m_pBase[i].pSub[j].pPtcl.p[1].tx.y = tbl_uv[2].y;
						m_pBase[i].pSub[j].pPtcl.p[2].tx.x = tbl_uv[2].x;
						m_pBase[i].pSub[j].pPtcl.p[2].tx.y = tbl_uv[2].y + 0.5f;
						m_pBase[i].pSub[j].pPtcl.p[3].tx.x = tbl_uv[2].x + 0.5f;
						m_pBase[i].pSub[j].pPtcl.p[3].tx.y = tbl_uv[2].y + 0.5f;
						m_pBase[i].pSub[j].pPtcl.scale = pPtcl.scale;
						subParam.state = 1;
						break;
					}
				}
				// Every pSub entry, claimed or not, follows the main particle on each update. Its
				// alpha is half of the main particle's p[0].col.a, or equal to the main particle's
				// col.a while it is in state 1. Its age counts updates, not elapsed frames.
				for (int k = 0; k < m_pBase[i].numSub; k++)
				{
					PARAM_T subParam = (PARAM_T)m_pBase[i].pSub[k].pParam;
					m_pBase[i].pSub[k].pPtcl.pos.x = pPtcl.pos.x;
					m_pBase[i].pSub[k].pPtcl.pos.y = pPtcl.pos.y;
					int alpha = pPtcl.p[0].col.a / 2;
					m_pBase[i].pSub[k].pPtcl.col.a = (byte)alpha;
					m_pBase[i].pSub[k].pPtcl.scale = pPtcl.scale;
					subParam.age++;
					if (param.state == 1)
					{
						m_pBase[i].pSub[k].pPtcl.col.a = pPtcl.col.a;
					}
					m_pBase[i].pSub[k].pPtcl.pos.x += m_vAdjust.x;
					m_pBase[i].pSub[k].pPtcl.pos.y += m_vAdjust.y;
				}
				// The spline rewrites pos on every update, so this offset does not accumulate.
				pPtcl.pos.x += m_vAdjust.x;
				pPtcl.pos.y += m_vAdjust.y;
				param.age += (int)elapsedFrames;
			}
		}

		public override void Stop(STOPPARAM p)
		{
		}

		/// <summary>
		/// Restarts particle no. The anchor goes to the centre of the tx by ty area, the corners to
		/// the tbl_uv[1] quarter (u and v from 0 to 0.5), the position to the start point, and
		/// alpha to 0. The new base scale is frand() * m_scale + 0.01 * m_scale; for example
		/// frand() 0.5 with m_scale 1 gives 0.51.
		/// </summary>
		private void ResetPos(long no, float tx, float ty)
		{
			PARAM_T param = (PARAM_T)m_pBase[no].pParam;
			PARTICLE pPtcl = m_pBase[no].pPtcl;
			pPtcl.anchor.x = tx * 0.5f;
			pPtcl.anchor.y = ty * 0.5f;
			pPtcl.p[0].tx.x = tbl_uv[1].x;
			pPtcl.p[0].tx.y = tbl_uv[1].y;
			pPtcl.p[1].tx.x = tbl_uv[1].x + 0.5f;
			pPtcl.p[1].tx.y = tbl_uv[1].y;
			pPtcl.p[2].tx.x = tbl_uv[1].x;
			pPtcl.p[2].tx.y = tbl_uv[1].y + 0.5f;
			pPtcl.p[3].tx.x = tbl_uv[1].x + 0.5f;
			pPtcl.p[3].tx.y = tbl_uv[1].y + 0.5f;
			pPtcl.pos.x = m_start_pos.x;
			pPtcl.pos.y = m_start_pos.y;
			pPtcl.pos.z = m_start_pos.z;
			param.scale = frand() * m_scale + 0.01f * m_scale;
			pPtcl.scale.x = param.scale;
			pPtcl.scale.y = param.scale;
			pPtcl.scale.z = 1f;
			pPtcl.col.a = 0;
			cs2ParticleVector3 dir;
			// The spline end is aimed right or left at random, then tilted within the angle range.
			if (rand() % 2 == 0)
			{
				dir.x = 1f;
			}
			else
			{
				dir.x = -1f;
			}
			dir.y = 0f;
			dir.z = 0f;
			float angle = m_angle;
			cs2ParticleVector3 offset;
			offset = default(cs2ParticleVector3);
			cs2ParticleVector3 minDir;
			// minDir and maxDir are dir rotated by -angle and +angle. For dir = (1, 0) they are
			// (cos a, -sin a) and (cos a, sin a), so the x range below is 0 and the y range is 2
			// sin a.
			minDir.x = dir.x * cos(Deg2Rad(0f - angle)) - dir.y * sin(Deg2Rad(0f - angle));
			minDir.y = dir.x * sin(Deg2Rad(0f - angle)) + dir.y * cos(Deg2Rad(0f - angle));
			minDir.z = 0f;
			cs2ParticleVector3 maxDir;
			maxDir.x = dir.x * cos(Deg2Rad(angle)) - dir.y * sin(Deg2Rad(angle));
			maxDir.y = dir.x * sin(Deg2Rad(angle)) + dir.y * cos(Deg2Rad(angle));
			maxDir.z = 0f;
			// The square root of a square is the absolute difference. With those ranges offset.x
			// stays 1 and offset.y = frand() * 2 sin a - sin a. For a = 30 and frand() = 0.75 that
			// gives 0.25, and (1, 0.25) normalizes to about (0.97, 0.24).
			float range = sqrt(pow(maxDir.x - minDir.x, 2f));
			offset.x = frand() * range - range / 2f;
			offset.x += dir.x;
			range = sqrt(pow(maxDir.y - minDir.y, 2f));
			offset.y = frand() * range - range / 2f;
			offset.y += dir.y;
			offset.z = 0f;
			offset.normalize();
			// The distance along the chosen direction is frand() * m_width + m_width, and the
			// result is moved to be relative to m_start_pos.
			dir = offset * (frand() * m_width + m_width);
			dir.x += m_start_pos.x;
			dir.y += m_start_pos.y;
			dir.z += m_start_pos.z;
			param.spline.reset();
			param.spline.addSpline(m_start_pos);
			param.spline.addSpline(dir);
			// The spline spans all three state lengths together.
			param.spline.build(m_visibleframe + m_moveframe + m_outframe, 1f);
			param.frame = m_visibleframe + m_moveframe + m_outframe;
			// pSub entries restart idle, one unit higher in z than the main particle, with its
			// colour and therefore alpha 0.
			for (int i = 0; i < m_pBase[no].numSub; i++)
			{
				PARAM_T param2 = (PARAM_T)m_pBase[no].pSub[i].pParam;
				param2.age = 0;
				param2.state = 0;
				m_pBase[no].pSub[i].pPtcl.pos = m_pBase[no].pPtcl.pos;
				m_pBase[no].pSub[i].pPtcl.pos.z += 1f;
				m_pBase[no].pSub[i].pPtcl.col = pPtcl.col;
			}
			// The age starts at m_visibleframe rather than 0. It is set last, after the spline and
			// the pSub entries have been prepared.
			param.age = m_visibleframe;
			param.age_temp = 0;
			param.state = 0;
		}

		/// <summary>
		/// Resets particle no, then gives it a random age of frand() times the total of the three
		/// lengths. The state is advanced once when the age is above m_visibleframe, which also
		/// sets the four corner alphas to 255, and once more when it is above m_moveframe. Each
		/// time, age_temp moves on by the same length.
		/// </summary>
		private void InitPos(long no, float tx, float ty)
		{
			ResetPos(no, tx, ty);
			PARAM_T param = (PARAM_T)m_pBase[no].pParam;
			PARTICLE pPtcl = m_pBase[no].pPtcl;
			param.age = (int)(frand() * (float)(m_visibleframe + m_moveframe + m_outframe));
			if (param.age > m_visibleframe)
			{
				param.state++;
				param.age_temp += m_visibleframe;
				for (int i = 0; i < 4; i++)
				{
					pPtcl.p[i].col.a = byte.MaxValue;
				}
			}
			if (param.age > m_moveframe)
			{
				param.state++;
				param.age_temp += m_moveframe;
			}
		}
	}
}
