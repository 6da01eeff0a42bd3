/*
 * Drives a pool of sprites that start at y -50, follow random splines, then switch to a burst
 * texture and finish. Init seeds the pool through ResetPos. Exec steps each of the first m_num
 * particles through states 0 to 5 by age and moves their subs along; m_num grows by two on random
 * calls. Unlike ice, no code here writes vertex colors or alpha or sets a blend mode, and only
 * ResetPos returns subs to idle.
 */
using UnityEngine;
using UnityEngine.UI;


namespace DalraDor.Particle.Cs2Particle
{
	public class ice2 : Cs2ParticleBaseEx
	{
		/// <summary>
		/// Per-particle state, allocated on the first Init and reached through pParam.
		/// </summary>
		private PARAM_T[] m_pParam;
		private int m_num;
		private COLOR_T[] color = new COLOR_T[]
		{
			new COLOR_T(255,255,255),
			new COLOR_T(0,255,255),
			new COLOR_T(255,0,255),
			new COLOR_T(255,255,0),
			new COLOR_T(0,0,255),
			new COLOR_T(0,255,0),
			new COLOR_T(255,0,0)
		};
		/// <summary>
		/// Atlas quadrant corners: 0 and 1 for the sprite, 2 for subs, 3 for the burst.
		/// </summary>
		private Vector2[] tbl_uv = new Vector2[]
		{
			new Vector2(0.0f,0.0f),
			new Vector2(0.5f,0.0f),
			new Vector2(0.0f,0.5f),
			new Vector2(0.5f,0.5f)
		};

		public ice2()
		{
			m_pParam = null;
		}
		~ice2()
		{

		}

		public override void Init(INITPARAM p)
		{
			int loop;
			if (m_pParam == null)
			{
				m_pParam = new PARAM_T[p.count];
				for (loop = 0; loop < p.count; loop++)
				{
					m_pParam[loop] = new PARAM_T();
				}
			}
			if (Attach(p.count, (int)p.param[0], m_pParam) == false) return;
			if (m_pBase != null)
			{
				// A nonzero param[3] starts half the pool mid-flight; for example, m_numBase 20
				// puts ten in flight with random ages.
				if ((int)p.param[3] != 0)
				{
					m_num = m_numBase / 2;
					for (int i = 0; i < m_num; i++) InitPos(i, p.param, p.width, p.height);
					for (int i = m_num; i < m_numBase; i++) ResetPos(i, p.param, p.width, p.height);
				}
				else
				{
					m_num = 0;
					for (int i = 0; i < m_numBase; i++) ResetPos(i, p.param, p.width, p.height);
				}
			}
		}

		/// <summary>
		/// param[1] is the flight length in frames; param[4] enables respawn.
		/// </summary>
		public override void Exec(EXECPARAM p, int before, int frame)
		{
			float val;
			int i, no;
			cs2ParticleVector3 pos;
			int rep = (int)p.param[4];
			if (m_pBase != null)
			{
				val = frame - before;
				if ((rand() % 10) == 0)
				{
					m_num += 2;
				}
				if (m_num > m_numBase) m_num = m_numBase;
				for (no = 0; no < m_num; no++)
				{
					PARAM_T pm = (PARAM_T)m_pBase[no].pParam;
					var e = m_pBase[no].pPtcl;
					switch (pm.state)
					{
						case 0:
							pos = pm.spline.getPosition(pm.age);
							e.pos.x = pos.x;
							e.pos.y = pos.y;
							e.rot.y += frand() / 10;
							// State 1 begins once age passes 90% of param[1], though here it moves
							// exactly like state 0.
							if (pm.age > round(p.param[1] * (90.0f / 100.0f)))
							{
								pm.state = 1;
								pm.age_temp = pm.age;
							}
							break;
						case 1:
							pos = pm.spline.getPosition(pm.age);
							e.pos.x = pos.x;
							e.pos.y = pos.y;
							e.rot.y += frand() / 10;
							// Past param[1] the sprite is enlarged 1.5 times, given a random roll,
							// moved to quadrant 3 and nudged by up to 5 units.
							if (pm.age > p.param[1])
							{
								pm.state = 2;
								pm.age_temp = pm.age;
								e.scale.x *= 1.5f;
								e.scale.y *= 1.5f;
								e.scale.z = 1.0f;
								e.rot.y = 0.0f;
								e.rot.z = frand() * 6.2831855f;
								e.p[0].tx.x = tbl_uv[3].x; e.p[0].tx.y = tbl_uv[3].y; // 1
								e.p[1].tx.x = tbl_uv[3].x + 0.5f; e.p[1].tx.y = tbl_uv[3].y; // 2
								e.p[2].tx.x = tbl_uv[3].x; e.p[2].tx.y = tbl_uv[3].y + 0.5f; // 3
								e.p[3].tx.x = tbl_uv[3].x + 0.5f; e.p[3].tx.y = tbl_uv[3].y + 0.5f; // 4
								e.pos.x = e.pos.x + frand() * 10 - 5;
								e.pos.y = e.pos.y + frand() * 10 - 5;
							}
							break;
						// States 2 to 4 last 5, 10 and 20 frames counted from age_temp, with a
						// drift in y during the first two.
						case 2:
							var age = pm.age - pm.age_temp;
							e.pos.y = e.pos.y + frand();
							if (age > 5.0f)
							{
								pm.state = 3;
								pm.age_temp = pm.age;
								e.pos.x = e.pos.x + frand() * 10 - 5;
								e.pos.y = e.pos.y + frand() * 10 - 5;
							}
							break;
						case 3:
							age = pm.age - pm.age_temp;
							e.pos.y = e.pos.y + frand();
							if (age > 10.0f)
							{
								pm.state = 4;
								pm.age_temp = pm.age;
							}
							break;
						case 4:
							age = pm.age - pm.age_temp;
							if (age > 20.0f)
							{
								pm.state = 5;
								pm.age_temp = pm.age;
							}
							break;
						// State 5 holds until param[4] lets ResetPos restart the particle.
						default:
							if (rep != 0)
							{
								ResetPos(no, p.param, p.width, p.height);
							}
							break;
					}
					// At most one idle sub launches per call, and only while the sprite is in
					// state 0.
					for (i = 0; i < m_pBase[no].numSub; i++)
					{
						var sub = (PARAM_T)m_pBase[no].pSub[i].pParam;
						if (pm.state != 0) break;
						if (sub.state == 0)
						{
							m_pBase[no].pSub[i].pPtcl.pos.x = e.pos.x;
							m_pBase[no].pSub[i].pPtcl.pos.y = e.pos.y;
							m_pBase[no].pSub[i].pPtcl.anchor = e.anchor;
							m_pBase[no].pSub[i].pPtcl.scale = e.scale;
							m_pBase[no].pSub[i].pPtcl.scale.x *= 1.5f;
							m_pBase[no].pSub[i].pPtcl.scale.y *= 1.5f;
							sub.state = 1;
							break;
						}
					}
					// Launched subs keep following the sprite through every later state, since
					// only ResetPos sets them idle.
					for (i = 0; i < m_pBase[no].numSub; i++)
					{
						var sub = (PARAM_T)m_pBase[no].pSub[i].pParam;
						if (sub.state != 0)
						{
							m_pBase[no].pSub[i].pPtcl.pos.x = e.pos.x;
							m_pBase[no].pSub[i].pPtcl.pos.y = e.pos.y;
							sub.age++;
						}
					}
					pm.pos_old = e.pos;
					// age moves by the whole number of frames elapsed between calls.
					pm.age += (int)val;
				}
			}
		}

		public override void Stop(STOPPARAM p)
		{
		}

		/// <summary>
		/// Respawns particle no at a random x in 0 to 1280 and y -50, and rebuilds its ten-point
		/// spline.
		/// </summary>
		private void ResetPos(int no, float[] p, float tx, float ty)
		{
			var pm = (PARAM_T)m_pBase[no].pParam;
			PARTICLE ptcl = m_pBase[no].pPtcl;
			int r = rand() % 2;

			ptcl.p[0].tx.x = tbl_uv[r].x; ptcl.p[0].tx.y = tbl_uv[r].y; // 1
			ptcl.p[1].tx.x = tbl_uv[r].x + 0.5f; ptcl.p[1].tx.y = tbl_uv[r].y; // 2
			ptcl.p[2].tx.x = tbl_uv[r].x; ptcl.p[2].tx.y = tbl_uv[r].y + 0.5f; // 3
			ptcl.p[3].tx.x = tbl_uv[r].x + 0.5f; ptcl.p[3].tx.y = tbl_uv[r].y + 0.5f; // 4

			ptcl.anchor.x = tx * 0.5f;
			ptcl.anchor.y = ty * 0.5f;
			// Scale is param[2] percent plus up to 0.01.
			ptcl.scale.x = frand() * 0.01f + p[2] / 100.0f;
			ptcl.scale.y = ptcl.scale.x;
			ptcl.scale.z = 1.0f;

			ptcl.pos.x = frand() * 1280;
			ptcl.pos.y = -50;
			ptcl.pos.z = frand() * 100 + p[5] / 100.0f;
			ptcl.rot.x = 0.0f;
			ptcl.rot.y = frand() * 3.1415927f;
			ptcl.rot.z = 0.0f;


			pm.age = 0;
			pm.state = 0;
			pm.pos_old = (Vector3)ptcl.pos;

			cs2ParticleVector3 sp, sp_old, sp_old2;

			sp.x = ptcl.pos.x;
			sp.y = ptcl.pos.y;
			sp.z = ptcl.pos.z;
			pm.spline.reset();
			pm.spline.addSpline(sp);
			sp_old = sp;
			sp.x = frand() - 0.5f;
			sp.y = frand();
			sp.z = 0.0f;
			sp.normalize();
			// Segment lengths run from 50 to 99.9, because (rand()%500)/10 adds 0 to 49.9.
			sp *= 50.0f + (rand() % 500) / 10.0f;
			sp += sp_old;
			pm.spline.addSpline(sp);
			sp_old2 = sp;


			pm.vel = sp_old2 - sp_old;
			pm.vel.normalize();

			for (r = 0; r < 8; r++)
			{
				float l = 10;
				cs2ParticleVector3 t;
				cs2ParticleVector3 u;

				// Later segments stay within the spread between vel turned by -10 and +10 degrees,
				// since vel is fixed after the first segment.
				u.x = (float)(pm.vel.x * cos(Deg2Rad(-l)) - pm.vel.y * sin(Deg2Rad(-l)));
				u.y = (float)(pm.vel.x * sin(Deg2Rad(-l)) + pm.vel.y * cos(Deg2Rad(-l)));
				u.z = 0.0f;

				t.x = (float)(pm.vel.x * cos(Deg2Rad(l)) - pm.vel.y * sin(Deg2Rad(l)));
				t.y = (float)(pm.vel.x * sin(Deg2Rad(l)) + pm.vel.y * cos(Deg2Rad(l)));
				t.z = 0.0f;
				var tt = (float)(sqrt(pow(t.x - u.x, 2)));
				sp.x = ((frand() * tt) - tt / 2);
				sp.x += pm.vel.x;
				tt = (float)(sqrt(pow(t.y - u.y, 2)));
				sp.y = ((frand() * tt) - tt / 2);
				sp.y += pm.vel.y;
				sp.z = 0.0f;
				sp.normalize();
				sp *= 50.0f + (rand() % 500) / 10.0f;
				sp = sp_old2 + sp;
				pm.spline.addSpline(sp);
				sp_old = sp_old2;
				sp_old2 = sp;
			}
			pm.spline.build(p[1], 50.0f);

			// Subs go idle at -40 in x and y from the sprite, using quadrant 2.
			for (int i = 0; i < m_pBase[no].numSub; i++)
			{
				var sub = (PARAM_T)m_pBase[no].pSub[i].pParam;
				sub.age = 0;
				sub.state = 0;
				m_pBase[no].pSub[i].pPtcl.pos = m_pBase[no].pPtcl.pos;
				m_pBase[no].pSub[i].pPtcl.pos.x -= 40.0f;
				m_pBase[no].pSub[i].pPtcl.pos.y -= 40.0f;
				m_pBase[no].pSub[i].pPtcl.pos.z -= p[5] / 100.0f;
				/* 4p */
				m_pBase[no].pSub[i].pPtcl.p[0].tx.x = tbl_uv[2].x; m_pBase[no].pSub[i].pPtcl.p[0].tx.y = tbl_uv[2].y; // 1
				m_pBase[no].pSub[i].pPtcl.p[1].tx.x = tbl_uv[2].x + 0.5f; m_pBase[no].pSub[i].pPtcl.p[1].tx.y = tbl_uv[2].y; // 2
				m_pBase[no].pSub[i].pPtcl.p[2].tx.x = tbl_uv[2].x; m_pBase[no].pSub[i].pPtcl.p[2].tx.y = tbl_uv[2].y + 0.5f; // 3
				m_pBase[no].pSub[i].pPtcl.p[3].tx.x = tbl_uv[2].x + 0.5f; m_pBase[no].pSub[i].pPtcl.p[3].tx.y = tbl_uv[2].y + 0.5f; // 4
			}
		}

		/// <summary>
		/// A random starting age spreads the initial particles along their paths.
		/// </summary>
		private void InitPos(int no, float[] p, float tx, float ty)
		{
			ResetPos(no, p, tx, ty);
			((PARAM_T)m_pBase[no].pParam).age = (int)(frand() * p[1]);
		}

		/// <summary>
		/// age_temp holds the age at which the current state began.
		/// </summary>
		private class PARAM_T
		{
			public int age;
			public int age_temp;
			public int state;
			public Vector3 pos_old;
			public cs2ParticleVector3 vel;
			public cs2ParticleSpline spline = new cs2ParticleSpline();
		}
		private struct COLOR_T
		{
			public int r;
			public int g;
			public int b;
			public COLOR_T(int r, int g, int b)
			{
				this.r = r;
				this.g = g;
				this.b = b;
			}
		}

	}
}
