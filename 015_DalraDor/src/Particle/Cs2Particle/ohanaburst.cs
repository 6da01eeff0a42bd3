/*
 * Spawns particles at random points around a centre that grow while spinning, hold, switch to a
 * second texture quarter, pulse in again and then shrink away before restarting. Init reads the
 * parameters and puts every particle in state 5, so the first Exec that reaches a particle sends
 * it through ResetPos. Exec adds one particle to the active set on random updates and moves each
 * active particle through states 0 to 4 by comparing the frames spent in a state with that state's
 * length. The offset from the screen centre to vAttachPLPos is applied only when ResetPos places a
 * particle, so a placed particle does not follow later changes of it.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	public class ohanaburst : Cs2ParticleBaseEx
	{
		/// <summary>
		/// scale is the target size chosen by ResetPos, which the states scale up and down from;
		/// rot sets the starting z rotation.
		/// </summary>
		private class PARAM_T
		{
			public int age;

			public int age_temp;

			public int state;

			public float rot;

			public float scale;
		}

		/// <summary>
		/// Number of leading particles Exec updates; it starts at 0 and grows up to m_numBase.
		/// </summary>
		private int m_num;

		private float m_posx;

		private float m_posy;

		private float m_scale;

		/// <summary>
		/// Spread of the spawn points along x and y around m_posx and m_posy.
		/// </summary>
		private float m_width;

		private float m_height;

		/// <summary>
		/// The state lengths in frames come from param[5] to param[9] for states 0 to 4.
		/// </summary>
		private float m_state0frame;

		private float m_state1frame;

		private float m_state2frame;

		private float m_state3frame;

		private float m_state4frame;

		private float m_state5frame;

		private float m_state6frame;

		private float m_state7frame;

		private PARAM_T[] m_pParam;

		/// <summary>
		/// tbl_uv[0] is the quarter used at spawn and tbl_uv[1] the quarter switched to in state 2.
		/// </summary>
		private Vector2[] tbl_uv;

		private cs2ParticleVector3 m_vAdjust;

		private cs2ParticleVector3 m_vPlaneBase;

		public ohanaburst()
		{
			m_pParam = null;
			tbl_uv = new Vector2[4];
			tbl_uv[0] = new Vector2(0f, 0.5f);
			tbl_uv[1] = new Vector2(0.5f, 0.5f);
			tbl_uv[2] = new Vector2(0f, 0f);
			tbl_uv[3] = new Vector2(0.5f, 0f);
			lateDraw = true;
		}

		~ohanaburst()
		{
		}

		public override void Init(INITPARAM p)
		{
			if (m_pParam == null)
			{
				m_pParam = new PARAM_T[p.count];
				for (int i = 0; i < p.count; i++)
				{
					m_pParam[i] = new PARAM_T();
				}
			}
			if (!Attach(p.count, 1, m_pParam))
			{
				return;
			}
			m_posx = p.param[0];
			m_posy = p.param[1];
			m_scale = p.param[2] / 100f;
			m_width = p.param[3];
			m_height = p.param[4];
			m_state0frame = p.param[5];
			m_state1frame = p.param[6];
			m_state2frame = p.param[7];
			m_state3frame = p.param[8];
			m_state4frame = p.param[9];
			m_vPlaneBase.x = p.screen_width / 2f;
			m_vPlaneBase.y = p.screen_height / 2f;
			m_vPlaneBase.z = 0f;
			if (m_pBase != null)
			{
				// State 5 falls to the default case, so each particle is reset the first time Exec
				// includes it.
				m_num = 0;
				for (int i = 0; i < m_numBase; i++)
				{
					m_pParam[i].state = 5;
				}
			}
		}

		public override void Exec(EXECPARAM p, int before, int frame)
		{
			if (m_pBase == null)
			{
				return;
			}
			float elapsedFrames = frame - before;
			// One more particle joins on updates where rand() % 2 is 0, capped at m_numBase.
			if (rand() % 2 == 0)
			{
				m_num++;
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
				// Grows from 0 to 1.3 times the target scale while alpha rises to 255 over
				// m_state0frame. Age alone is the state time here because ResetPos sets it to 0.
				case 0:
				{
					float scale = LinearInt(0f, param.scale * 1.3f, 0f, m_state0frame, param.age);
					pPtcl.scale.x = scale;
					pPtcl.scale.y = scale;
					pPtcl.scale.z = 1f;
					int alpha = (int)LinearInt(0f, 255f, 0f, m_state0frame, param.age);
					pPtcl.col.a = (byte)alpha;
					if (param.age > m_state0frame)
					{
						param.state = 1;
						param.age_temp = param.age;
					}
					break;
				}
				case 1:
				{
					int stateAge = param.age - param.age_temp;
					// Adds 0.1 to rot.z on every update, independent of the elapsed frames, while
					// the scale settles from 1.3 to 1.0 times the target.
					pPtcl.rot.z += 0.1f;
					float scale = LinearInt(param.scale * 1.3f, param.scale, 0f, m_state1frame, stateAge);
					pPtcl.scale.x = scale;
					pPtcl.scale.y = scale;
					pPtcl.scale.z = 1f;
					if (stateAge > m_state1frame)
					{
						param.state = 2;
						param.age_temp = param.age;
					}
					break;
				}
				case 2:
					// After m_state2frame frames the four corners move to the tbl_uv[1] quarter,
					// with u and v from 0.5 to 1.
					if (param.age - param.age_temp > m_state2frame)
					{
						pPtcl.p[0].tx.x = tbl_uv[1].x;
						pPtcl.p[0].tx.y = tbl_uv[1].y;
						pPtcl.p[1].tx.x = tbl_uv[1].x + 0.5f;
						pPtcl.p[1].tx.y = tbl_uv[1].y;
						pPtcl.p[2].tx.x = tbl_uv[1].x;
						pPtcl.p[2].tx.y = tbl_uv[1].y + 0.5f;
						pPtcl.p[3].tx.x = tbl_uv[1].x + 0.5f;
						pPtcl.p[3].tx.y = tbl_uv[1].y + 0.5f;
						param.state = 3;
						param.age_temp = param.age;
					}
					break;
				case 3:
				{
					int stateAge = param.age - param.age_temp;
					// Pulses from 0.8 to 1.2 times the target scale while alpha runs from 0 to 255
					// again.
					float scale = LinearInt(param.scale * 0.8f, param.scale * 1.2f, 0f, m_state3frame, stateAge);
					pPtcl.scale.x = scale;
					pPtcl.scale.y = scale;
					pPtcl.scale.z = 1f;
					int alpha = (int)LinearInt(0f, 255f, 0f, m_state3frame, stateAge);
					pPtcl.col.a = (byte)alpha;
					if (stateAge > m_state3frame)
					{
						param.state = 4;
						param.age_temp = param.age;
					}
					break;
				}
				case 4:
				{
					int stateAge = param.age - param.age_temp;
					// Spins more slowly, shrinks to a tenth of the target and fades out; state 5
					// then resets the particle on its next update.
					pPtcl.rot.z += 0.05f;
					float scale = LinearInt(param.scale * 1.2f, param.scale * 0.1f, 0f, m_state4frame, stateAge);
					pPtcl.scale.x = scale;
					pPtcl.scale.y = scale;
					pPtcl.scale.z = 1f;
					int alpha = (int)LinearInt(255f, 0f, 0f, m_state4frame, stateAge);
					pPtcl.col.a = (byte)alpha;
					if (stateAge > m_state4frame)
					{
						param.state = 5;
						param.age_temp = param.age;
					}
					break;
				}
				default:
					ResetPos(i, p.width, p.height);
					break;
				}
				param.age += (int)elapsedFrames;
			}
		}

		public override void Stop(STOPPARAM p)
		{
		}

		/// <summary>
		/// Places particle no at a new random spot and restarts it. It captures the current offset,
		/// sets the corners to tbl_uv[0], starts the scale at 0 with a target of m_scale * frand()
		/// + m_scale / 2 (m_scale 1 and frand() 0.4 give 0.9), and makes the colour white with
		/// alpha 0. The starting rotation is frand() * 0.02 + 0.02 with a random sign.
		/// </summary>
		private void ResetPos(long no, float tx, float ty)
		{
			m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
			m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;
			float baseZ = m_vPlaneBase.z + 50f;
			PARAM_T param = (PARAM_T)m_pBase[no].pParam;
			PARTICLE pPtcl = m_pBase[no].pPtcl;
			pPtcl.anchor.x = tx * 0.5f;
			pPtcl.anchor.y = ty * 0.5f;
			pPtcl.p[0].tx.x = tbl_uv[0].x;
			pPtcl.p[0].tx.y = tbl_uv[0].y;
			pPtcl.p[1].tx.x = tbl_uv[0].x + 0.5f;
			pPtcl.p[1].tx.y = tbl_uv[0].y;
			pPtcl.p[2].tx.x = tbl_uv[0].x;
			pPtcl.p[2].tx.y = tbl_uv[0].y + 0.5f;
			pPtcl.p[3].tx.x = tbl_uv[0].x + 0.5f;
			pPtcl.p[3].tx.y = tbl_uv[0].y + 0.5f;
			param.scale = m_scale * frand() + m_scale / 2f;
			pPtcl.scale.x = 0f;
			pPtcl.scale.y = 0f;
			pPtcl.scale.z = 1f;
			param.rot = (frand() * 0.02f + 0.02f) * (float)((rand() % 2 == 0) ? (-1) : 1);
			pPtcl.rot.x = 0f;
			pPtcl.rot.y = 0f;
			pPtcl.rot.z = param.rot;
			pPtcl.col.r = byte.MaxValue;
			pPtcl.col.g = byte.MaxValue;
			pPtcl.col.b = byte.MaxValue;
			pPtcl.col.a = 0;
			cs2ParticleVector3 dir;
			dir = default(cs2ParticleVector3);
			// Makes up to ten tries for a normalized random direction whose dot product with (0,
			// -1, 0) is above -0.7, meaning dir.y is below 0.7. If every try fails, the last one
			// is kept.
			for (int i = 0; i < 10; i++)
			{
				dir.x = frand() - 0.5f;
				dir.y = frand() - 0.5f;
				dir.z = 0f;
				dir.normalize();
				cs2ParticleVector3 up = new cs2ParticleVector3(0f, -1f, 0f);
				if (dir.dot(up) > -0.7f)
				{
					break;
				}
			}
			// The direction is scaled by the width or height and by frand(), then added to the
			// centre and the offset.
			pPtcl.pos.x = dir.x * m_width * frand() + m_posx + m_vAdjust.x;
			pPtcl.pos.y = dir.y * m_height * frand() + m_posy + m_vAdjust.y;
			// Depth grows with the index and the target scale above 50; for example no 3 with
			// scale 0.9 gives 51.2.
			pPtcl.pos.z = (float)no * 0.1f + param.scale + baseZ;
			// State 0 measures time with age itself, so age_temp is left as it is here.
			param.age = 0;
			param.state = 0;
		}
	}
}
