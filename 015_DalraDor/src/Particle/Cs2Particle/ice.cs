/*
 * Animates a pool of sprites that start at y -50 and travel along random splines, then burst and
 * fade. Init seeds the pool through ResetPos. Exec runs a per-particle state machine on age (0
 * fly, 1 fade, 2 to 4 burst, 5 done) and drags attached sub-particles along. Only the first m_num
 * particles update, and m_num grows by two on random calls, so sprites join gradually.
 */
using UnityEngine;
using UnityEngine.UI;


namespace DalraDor.Particle.Cs2Particle
{
	public class ice : Cs2ParticleBaseEx
	{
		/// <summary>
		/// Per-particle state, allocated on the first Init and reached later through pParam.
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
		/// Corners of the four 0.5-wide atlas quadrants: 0 and 1 for the falling sprite, 2 for the
		/// sub-particle, 3 for the burst.
		/// </summary>
		private Vector2[] tbl_uv = new Vector2[]
		{
			new Vector2(0.0f,0.0f),
			new Vector2(0.5f,0.0f),
			new Vector2(0.0f,0.5f),
			new Vector2(0.5f,0.5f)
		};

		public ice()
		{
			m_pParam = null;
		}
		~ice()
		{

		}

		/// <summary>
		/// With param[3] nonzero, half the pool starts mid-flight via InitPos; otherwise none are
		/// active until Exec raises m_num.
		/// </summary>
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
			BlendMode = BLENDMODE.BM_ADD1;
			if (m_pBase != null)
			{
				if ((int)p.param[3] != 0)
				{
					// For example, m_numBase 20 gives ten particles that start with random ages
					// and ten that wait, already reset.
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
		/// param[1] is the flight length in frames; a nonzero param[4] respawns finished particles.
		/// </summary>
		public override void Exec(EXECPARAM p, int before, int frame)
		{
			float val;
			int i, no, val_i;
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
						// Alpha stays 64 until age passes 90% of param[1]; with param[1] 100, the
						// fade starts after age 90.
						case 0:
							pos = pm.spline.getPosition(pm.age);
							e.pos.x = pos.x;
							e.pos.y = pos.y;
							val_i = 64;
							e.p[0].col.a = (byte)val_i;
							e.p[1].col.a = (byte)val_i;
							e.p[2].col.a = (byte)val_i;
							e.p[3].col.a = (byte)val_i;
							e.rot.y +=  frand() / 10;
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
							// Alpha falls linearly from 64 at age_temp to 0 at param[1].
							val_i = (int)LinearInt(64, 0, pm.age_temp, p.param[1], pm.age);
							e.p[0].col.a = (byte)val_i;
							e.p[1].col.a = (byte)val_i;
							e.p[2].col.a = (byte)val_i;
							e.p[3].col.a = (byte)val_i;
							e.rot.y +=  frand() / 10;
							// Past the path end the sprite becomes a burst: 1.5 times larger,
							// given a random roll up to a full turn, moved to atlas quadrant 3 and
							// nudged by up to 5 units.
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
						// Burst phases are timed from age_temp: fade in over 5 frames, then again
						// over 10 after another nudge, then fade out over 20.
						case 2:
							var age = pm.age - pm.age_temp;
							val_i = (int)LinearInt(0.0f, 255.0f, 0.0f, 5.0f, age);
							e.p[0].col.a = (byte)val_i;
							e.p[1].col.a = (byte)val_i;
							e.p[2].col.a = (byte)val_i;
							e.p[3].col.a = (byte)val_i;
							e.pos.y = e.pos.y + frand();
							if (age>5.0f)
							{
								pm.state = 3;
								pm.age_temp = pm.age;
								e.pos.x = e.pos.x + frand() * 10 - 5;
								e.pos.y = e.pos.y + frand() * 10 - 5;
							}
							break;
						case 3:
							age = pm.age - pm.age_temp;
							val_i = (int)LinearInt(0.0f, 255.0f, 0.0f, 10.0f, age);
							e.p[0].col.a = (byte)val_i;
							e.p[1].col.a = (byte)val_i;
							e.p[2].col.a = (byte)val_i;
							e.p[3].col.a = (byte)val_i;
							e.pos.y = e.pos.y + frand();
							if (age > 10.0f)
							{
								pm.state = 4;
								pm.age_temp = pm.age;
							}
							break;
						case 4:
							age = pm.age - pm.age_temp;
							val_i = (int)LinearInt(255.0f, 0.0f, 0.0f, 20.0f, age);
							e.p[0].col.a = (byte)val_i;
							e.p[1].col.a = (byte)val_i;
							e.p[2].col.a = (byte)val_i;
							e.p[3].col.a = (byte)val_i;
							if (age > 20.0f)
							{
								pm.state = 5;
								pm.age_temp = pm.age;
							}
							break;
						// Finished particles stay hidden unless param[4] asks ResetPos to restart
						// them at state 0.
						default:
							if (rep != 0)
							{
								ResetPos(no, p.param, p.width, p.height);
							}
							break;
					}
					// While the main sprite flies, at most one idle sub-particle launches per
					// call, at the sprite's position.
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
					// Active subs follow at alpha 32; they are hidden and set idle once the burst
					// starts.
					for (i = 0; i < m_pBase[no].numSub; i++)
					{
						var sub = (PARAM_T)m_pBase[no].pSub[i].pParam;
						if (sub.state != 0)
						{
							m_pBase[no].pSub[i].pPtcl.pos.x = e.pos.x;
							m_pBase[no].pSub[i].pPtcl.pos.y = e.pos.y;
							val_i = 32;
							m_pBase[no].pSub[i].pPtcl.p[0].col.a = (byte)val_i;
							m_pBase[no].pSub[i].pPtcl.p[1].col.a = (byte)val_i;
							m_pBase[no].pSub[i].pPtcl.p[2].col.a = (byte)val_i;
							m_pBase[no].pSub[i].pPtcl.p[3].col.a = (byte)val_i;
							sub.age++;
							if (pm.state > 1)
							{
								sub.age = 0;
								sub.state = 0;
								m_pBase[no].pSub[i].pPtcl.p[0].col.a = 0;
								m_pBase[no].pSub[i].pPtcl.p[1].col.a = 0;
								m_pBase[no].pSub[i].pPtcl.p[2].col.a = 0;
								m_pBase[no].pSub[i].pPtcl.p[3].col.a = 0;
							}
						}
					}
					pm.pos_old = e.pos;
					pm.age += (int)val;
				}
			}
		}

		public override void Stop(STOPPARAM p)
		{
		}

		/// <summary>
		/// Respawns particle no at y -50 and a random x in 0 to 1280; tx and ty center the anchor.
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
			// Scale is param[2] percent plus up to 0.01, so param[2] 20 gives 0.20 to 0.21.
			ptcl.scale.x = frand() * 0.01f + p[2] / 100.0f;
			ptcl.scale.y = ptcl.scale.x;
			ptcl.scale.z = 1.0f;

			r = rand() % 7;
			for (int i = 0; i < 4; i++)
			{
				// Alpha 0 keeps the sprite hidden until Exec sets it.
				ptcl.p[i].col.r = (byte)color[0].r;
				ptcl.p[i].col.g = (byte)color[0].g;
				ptcl.p[i].col.b = (byte)color[0].b;
				ptcl.p[i].col.a = 0;
			}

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
			// The first segment has a y that is not negative and a length of 50 to 99.9, from
			// (rand()%500)/10.
			sp.x = frand() - 0.5f;
			sp.y = frand();
			sp.z = 0.0f;
			sp.normalize();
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

				// u and t are the first segment's direction vel turned by -10 and +10 degrees;
				// their spread bounds how far each later segment can turn.
				u.x = (float)(pm.vel.x * cos(Deg2Rad(-l)) - pm.vel.y * sin(Deg2Rad(-l)));
				u.y = (float)(pm.vel.x * sin(Deg2Rad(-l)) + pm.vel.y * cos(Deg2Rad(-l)));
				u.z = 0.0f;

				t.x = (float)(pm.vel.x * cos(Deg2Rad(l)) - pm.vel.y * sin(Deg2Rad(l)));
				t.y = (float)(pm.vel.x * sin(Deg2Rad(l)) + pm.vel.y * cos(Deg2Rad(l)));
				t.z = 0.0f;
				// The sqrt of a square is the absolute difference; for vel (0,1), x may shift by
				// up to ±0.174 and y not at all.
				var tt = (float)(sqrt(pow(t.x - u.x,2)));
				sp.x = ((frand() * tt) - tt / 2) ;
				sp.x += pm.vel.x;
				tt = (float)(sqrt(pow(t.y - u.y ,2)));
				sp.y = ((frand() * tt) - tt / 2);
				sp.y += pm.vel.y;
				sp.z = 0.0f;
				sp.normalize();
				sp *= 50.0f + (rand() % 500) / 10.0f;
				// vel never changes, so all eight added segments stay near the first direction,
				// for ten spline points in all.
				sp = sp_old2 + sp;
				pm.spline.addSpline(sp);
				sp_old = sp_old2;
				sp_old2 = sp;
			}
			pm.spline.build(p[1], 50.0f);

			// Subs go idle at -40 in x and y from the sprite, in quadrant 2, and copy its colors.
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
														/* COLOR */
				for (var u = 0; u < 4; u++)
				{
					m_pBase[no].pSub[i].pPtcl.p[u].col.r = ptcl.p[u].col.r;
					m_pBase[no].pSub[i].pPtcl.p[u].col.g = ptcl.p[u].col.g;
					m_pBase[no].pSub[i].pPtcl.p[u].col.b = ptcl.p[u].col.b;
					m_pBase[no].pSub[i].pPtcl.p[u].col.a = ptcl.p[u].col.a;
				}
			}
		}

		/// <summary>
		/// A random age below param[1] spreads the initial particles along their paths.
		/// </summary>
		private void InitPos(int no, float[] p, float tx, float ty)
		{
			ResetPos(no, p, tx, ty);
			((PARAM_T)m_pBase[no].pParam).age = (int)(frand() * p[1]);
		}

		/// <summary>
		/// Shared by main and sub particles; age_temp holds the age at which the current state
		/// began.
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
