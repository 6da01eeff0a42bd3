/*
 * Spawns glowing particles on the surface of an ellipsoid around a centre point and draws each one
 * inward to that centre, fading in, travelling and fading out. Init allocates one PARAM_T per
 * particle, reads the settings and calls ResetPos for every slot. ResetPos builds each particle's
 * two-point spline. Exec then runs a per-particle state machine each frame, sampling that spline
 * and advancing each age by the frame delta. Particles are released in batches, and a particle
 * that has faded out stays hidden.
 */
using UnityEngine;
namespace DalraDor.Particle.Cs2Particle
{
	public class a_photon : Cs2ParticleBaseEx
	{
		/// <summary>
		/// Per-particle state: age counts frames since ResetPos, age_temp holds the age at the last
		/// state change, and state runs 0 fade-in, 1 move, 2 move with fade-out, 3 done.
		/// </summary>
		private class PARAM_T
		{
			public int age;
			public int age_temp;
			public int state;
			public Vector3 pos_old;
			public float end;
			public cs2ParticleSpline spline = new cs2ParticleSpline();
		}
		private PARAM_T[] m_pParam;
		private float m_pos_x;
		private float m_pos_y;
		private float m_size_x;
		private float m_size_y;
		private float m_size_z;
		private float m_scale;
		private float m_visibleframe;
		private float m_moveframe;
		private float m_outframe;
		private int m_add_per_sec;
		private int m_addnum;
		private int m_num;
		private Vector2[] tbl_uv = new Vector2[4]
		{
			new Vector2(0f, 0f),
			new Vector2(0.5f, 0f),
			new Vector2(0f, 0.5f),
			new Vector2(0.5f, 0.5f)
		};
		public a_photon()
		{
			m_pParam = null;
		}
		~a_photon()
		{
		}
		public override void Init(INITPARAM p)
		{
			// Allocated only once, so a repeated Init reuses the same PARAM_T objects and Attach
			// receives the same array.
			if (m_pParam == null)
			{
				m_pParam = new PARAM_T[p.count];
				for (int i = 0; i < p.count; i++)
				{
					m_pParam[i] = new PARAM_T();
				}
			}
			if (Attach(p.count, (int)p.param[0], m_pParam))
			{
				BlendMode = BLENDMODE.BM_ADD1;
				m_pos_x = p.param[1];
				m_pos_y = p.param[2];
				m_size_x = p.param[3];
				m_size_y = p.param[4];
				m_size_z = p.param[5];
				// Percentage to factor: a param of 50 gives 0.5, so ResetPos picks scales between
				// 0.1 and 0.6 for frand values between 0 and 1.
				m_scale = p.param[6] / 100f;
				m_visibleframe = p.param[7];
				m_moveframe = p.param[8];
				m_outframe = p.param[9];
				m_addnum = (int)p.param[11];
				m_add_per_sec = (int)p.param[10];
				// With no release rate every slot is active from the start; otherwise only
				// m_addnum slots are, and Exec adds more in batches. Starting at m_numBase also
				// keeps Exec out of the branch that takes rand() modulo m_add_per_sec.
				if (m_add_per_sec <= 0)
				{
					m_num = m_numBase;
				}
				else
				{
					m_num = m_addnum;
				}
				if (m_pBase != null)
				{
					for (int j = 0; j < m_numBase; j++)
					{
						ResetPos(j, p.width, p.height);
					}
				}
			}
		}
		public override void Exec(EXECPARAM p, int before, int frame)
		{
			if (m_pBase == null)
			{
				return;
			}
			float delta = frame - before;
			// Batch release: with m_numBase 20 and m_addnum 5, the active count goes 5, 10, 15, 20
			// on frames where rand() % m_add_per_sec is zero, then stays clamped.
			if (m_num >= m_numBase)
			{
				m_num = m_numBase;
			}
			else if (rand() % m_add_per_sec == 0)
			{
				m_num = Mathf.Min(m_num + m_addnum, m_numBase);
			}
			for (int i = 0; i < m_num; i++)
			{
				PARAM_T param = (PARAM_T)m_pBase[i].pParam;
				PARTICLE pPtcl = m_pBase[i].pPtcl;
				cs2ParticleVector3 pos;
				switch (param.state)
				{
				// Fade-in in place: alpha comes from LinearInt over 0 to 255 across frames 0 to
				// m_visibleframe; once age passes m_visibleframe, age_temp marks the start of the
				// move.
				case 0:
				{
					int alpha = (int)LinearInt(0f, 255f, 0f, m_visibleframe, param.age);
					pPtcl.p[0].col.a = (byte)alpha;
					pPtcl.p[1].col.a = (byte)alpha;
					pPtcl.p[2].col.a = (byte)alpha;
					pPtcl.p[3].col.a = (byte)alpha;
					if (param.age > m_visibleframe)
					{
						param.state = 1;
						param.age_temp = param.age;
					}
					break;
				}
				case 1:
				{
					float elapsed = param.age - param.age_temp;
					pos = param.spline.getPosition(elapsed);
					pPtcl.pos.x = pos.x;
					pPtcl.pos.y = pos.y;
					pPtcl.pos.z = pos.z;
					if (elapsed > m_moveframe)
					{
						param.state = 2;
						param.age_temp = param.age;
					}
					break;
				}
				case 2:
				{
					float elapsed = param.age - param.age_temp;
					// Adding m_moveframe continues the spline time where state 1 stopped, so the
					// path has no jump. The spline was built over m_moveframe + m_outframe frames
					// to cover both states.
					pos = param.spline.getPosition(elapsed + m_moveframe);
					pPtcl.pos.x = pos.x;
					pPtcl.pos.y = pos.y;
					pPtcl.pos.z = pos.z;
					int alpha = (int)LinearInt(255f, 0f, 0f, m_outframe, elapsed);
					pPtcl.p[0].col.a = (byte)alpha;
					pPtcl.p[1].col.a = (byte)alpha;
					pPtcl.p[2].col.a = (byte)alpha;
					pPtcl.p[3].col.a = (byte)alpha;
					if (elapsed > m_outframe)
					{
						param.state = 3;
						param.age_temp = param.age;
						pPtcl.p[0].col.a = 0;
						pPtcl.p[1].col.a = 0;
						pPtcl.p[2].col.a = 0;
						pPtcl.p[3].col.a = 0;
					}
					break;
				}
				}
				param.pos_old = pPtcl.pos;
				param.age += (int)delta;
			}
		}
		public override void Stop(STOPPARAM p)
		{
		}
		private void ResetPos(int no, float tx, float ty)
		{
			PARAM_T param = (PARAM_T)m_pBase[no].pParam;
			PARTICLE pPtcl = m_pBase[no].pPtcl;
			pPtcl.anchor.x = tx * 0.5f;
			pPtcl.anchor.y = ty * 0.5f;
			pPtcl.scale.x = frand() * m_scale + 0.1f;
			pPtcl.scale.y = pPtcl.scale.x;
			pPtcl.scale.z = 1f;
			pPtcl.p[0].col.a = 0;
			pPtcl.p[1].col.a = 0;
			pPtcl.p[2].col.a = 0;
			pPtcl.p[3].col.a = 0;
			// Spawn on an ellipsoid: a random point in the box is normalised to a direction, then
			// scaled per axis and offset by the centre. For example, (3, 4, 0) becomes (0.6, 0.8,
			// 0), and with sizes 100 and 50 it lands at (60 + m_pos_x, 40 + m_pos_y, 0).
			pPtcl.pos.x = frand() * m_size_x - m_size_x / 2f;
			pPtcl.pos.y = frand() * m_size_y - m_size_y / 2f;
			pPtcl.pos.z = frand() * m_size_z - m_size_z / 2f;
			pPtcl.pos = VecNormalize(pPtcl.pos);
			pPtcl.pos.x = pPtcl.pos.x * m_size_x + m_pos_x;
			pPtcl.pos.y = pPtcl.pos.y * m_size_y + m_pos_y;
			pPtcl.pos.z = pPtcl.pos.z * m_size_z;
			param.age = 0;
			param.state = 0;
			param.pos_old = pPtcl.pos;
			cs2ParticleVector3 p = default(cs2ParticleVector3);
			p.x = pPtcl.pos.x;
			p.y = pPtcl.pos.y;
			p.z = pPtcl.pos.z;
			// The path runs from the spawn point to the centre at z 0.
			param.spline.reset();
			param.spline.addSpline(p);
			p.x = m_pos_x;
			p.y = m_pos_y;
			p.z = 0f;
			param.spline.addSpline(p);
			param.spline.build(m_moveframe + m_outframe, 100f);
			param.end = frand() * 0.2f + 0.6f;
		}
	}
}
