/*
 * Emits short red sparks from random points along a line; each spark follows a jagged spline of
 * three to six points, fading in, holding and fading out, then respawns. Init reads the settings,
 * builds the start-line spline, and either pre-ages half the sparks or starts with one active.
 * Each frame Exec raises the active count a little and steps every spark through its states, and
 * ResetPos builds a fresh path when a spark finishes. Each spark also carries grey sub particles
 * drawn from a separate texture tile; they are picked up one per frame and follow the head until
 * it starts to fade.
 */
using System;
using UnityEngine;
namespace DalraDor.Particle.Cs2Particle
{
	public class a_spark : Cs2ParticleBaseEx
	{
		private class PARAM_T
		{
			public int age;
			public int age_temp;
			public int state;
			public Vector3 pos_old;
			public cs2ParticleVector3 vel;
			public cs2ParticleSpline spline = new cs2ParticleSpline();
		}
		private PARAM_T[] m_pParam;
		private float m_scale;
		private float m_length;
		private int m_visibleframe;
		private int m_moveframe;
		private int m_outframe;
		private float m_round;
		private float m_vel_x;
		private float m_rand_x;
		private int m_vel_y;
		private float m_rand_y;
		private int m_init;
		private int m_num;
		private cs2ParticleSpline m_start_pos = new cs2ParticleSpline();
		private Vector2[] tbl_uv = new Vector2[4]
		{
			new Vector2(0f, 0f),
			new Vector2(0.5f, 0f),
			new Vector2(0f, 0.5f),
			new Vector2(0.5f, 0.5f)
		};
		public a_spark()
		{
			m_pParam = null;
		}
		~a_spark()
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
			if (Attach(p.count, 1, m_pParam))
			{
				BlendMode = BLENDMODE.BM_ADD1;
				m_scale = p.param[5] / 100f;
				m_length = p.param[6];
				m_visibleframe = (int)p.param[7];
				m_moveframe = (int)p.param[8];
				m_outframe = (int)p.param[9];
				m_round = p.param[10];
				// The start line runs from (param1, param2) to (param3, param4) and is built over
				// 100 frames, so ResetPos can sample it with a parameter from 0 to 100 to pick any
				// point on it.
				m_start_pos.reset();
				cs2ParticleVector3 point = default(cs2ParticleVector3);
				point.x = p.param[1];
				point.y = p.param[2];
				point.z = 0f;
				m_start_pos.addSpline(point);
				point.x = p.param[3];
				point.y = p.param[4];
				point.z = 0f;
				m_start_pos.addSpline(point);
				m_start_pos.build(100f, 1f);
				m_num = 1;
				m_vel_x = p.param[11] / 100f;
				m_rand_x = p.param[12] / 100f;
				m_vel_y = (int)p.param[13];
				m_rand_y = p.param[14] / 100f;
				m_init = (int)p.param[15];
				if (m_pBase != null)
				{
					// With m_init set, half the slots start mid-path through InitPos so the effect
					// begins already populated, and the rest are reset to wait for release. For
					// m_numBase 9, m_num is 4.
					if (m_init != 0)
					{
						m_num = m_numBase / 2;
						for (int j = 0; j < m_num; j++)
						{
							InitPos(j, p.width, p.height);
						}
						for (int k = m_num; k < m_numBase; k++)
						{
							ResetPos(k, p.width, p.height);
						}
					}
					else
					{
						m_num = 1;
						for (int l = 0; l < m_numBase; l++)
						{
							ResetPos(l, p.width, p.height);
						}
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
			// Release: when rand() % 10 is zero one more slot becomes active, clamped to
			// m_numBase. Slots past m_num keep their reset state until they are reached.
			if (rand() % 10 == 0)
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
				// States 0 to 2 all sample the spline at the total age, so motion is continuous
				// across states and only alpha handling differs.
				switch (param.state)
				{
				case 0:
				{
					cs2ParticleVector3 position = param.spline.getPosition(param.age);
					pPtcl.pos.x = position.x;
					pPtcl.pos.y = position.y;
					pPtcl.pos.z = position.z;
					// Fade-in: alpha comes from LinearInt over ages 0 to m_visibleframe. State 1
					// leaves alpha untouched, so it keeps the last fade-in value.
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
					cs2ParticleVector3 position = param.spline.getPosition(param.age);
					pPtcl.pos.x = position.x;
					pPtcl.pos.y = position.y;
					pPtcl.pos.z = position.z;
					int elapsed = param.age - param.age_temp;
					if (elapsed > m_moveframe)
					{
						param.state = 2;
						param.age_temp = param.age;
					}
					break;
				}
				case 2:
				{
					cs2ParticleVector3 position = param.spline.getPosition(param.age);
					pPtcl.pos.x = position.x;
					pPtcl.pos.y = position.y;
					pPtcl.pos.z = position.z;
					int elapsed = param.age - param.age_temp;
					// Fade-out from 255 to 0 over m_outframe frames, counted from the end of the
					// hold.
					int alpha = (int)LinearInt(255f, 0f, 0f, m_outframe, elapsed);
					pPtcl.p[0].col.a = (byte)alpha;
					pPtcl.p[1].col.a = (byte)alpha;
					pPtcl.p[2].col.a = (byte)alpha;
					pPtcl.p[3].col.a = (byte)alpha;
					if (elapsed > m_outframe)
					{
						param.state = 3;
						param.age_temp = param.age;
					}
					break;
				}
				// State 3 or beyond: the spark respawns on the next frame with a new start point
				// and path.
				default:
					ResetPos(i, p.width, p.height);
					break;
				}
				// Picks up at most one inactive sub per frame. It is placed at the head's x and y,
				// made 20% larger and hidden, then marked active. Its z stays as ResetPos set it.
				for (int j = 0; j < m_pBase[i].numSub; j++)
				{
					PARAM_T subParam = (PARAM_T)m_pBase[i].pSub[j].pParam;
					if (subParam.state == 0)
					{
						m_pBase[i].pSub[j].pPtcl.pos.x = pPtcl.pos.x;
						m_pBase[i].pSub[j].pPtcl.pos.y = pPtcl.pos.y;
						m_pBase[i].pSub[j].pPtcl.anchor = pPtcl.anchor;
						m_pBase[i].pSub[j].pPtcl.scale = pPtcl.scale;
						m_pBase[i].pSub[j].pPtcl.scale.x *= 1.2f;
						m_pBase[i].pSub[j].pPtcl.scale.y *= 1.2f;
						m_pBase[i].pSub[j].pPtcl.p[0].col.a = 0;
						m_pBase[i].pSub[j].pPtcl.p[1].col.a = 0;
						m_pBase[i].pSub[j].pPtcl.p[2].col.a = 0;
						m_pBase[i].pSub[j].pPtcl.p[3].col.a = 0;
						subParam.state = 1;
						break;
					}
				}
				for (int k = 0; k < m_pBase[i].numSub; k++)
				{
					PARAM_T subParam = (PARAM_T)m_pBase[i].pSub[k].pParam;
					// While the head fades in or holds, every sub follows its x and y. During
					// fade-in the subs get half the head's alpha (200 gives 100), and during the
					// hold they take its full alpha. From state 2 on the subs are not updated and
					// keep their last values until the spark respawns.
					if (param.state <= 1)
					{
						m_pBase[i].pSub[k].pPtcl.pos.x = pPtcl.pos.x;
						m_pBase[i].pSub[k].pPtcl.pos.y = pPtcl.pos.y;
						int halfAlpha = pPtcl.p[0].col.a / 2;
						m_pBase[i].pSub[k].pPtcl.p[0].col.a = (byte)halfAlpha;
						m_pBase[i].pSub[k].pPtcl.p[1].col.a = (byte)halfAlpha;
						m_pBase[i].pSub[k].pPtcl.p[2].col.a = (byte)halfAlpha;
						m_pBase[i].pSub[k].pPtcl.p[3].col.a = (byte)halfAlpha;
						subParam.age++;
						if (param.state == 1)
						{
							m_pBase[i].pSub[k].pPtcl.p[0].col.a = pPtcl.p[3].col.a;
							m_pBase[i].pSub[k].pPtcl.p[1].col.a = pPtcl.p[3].col.a;
							m_pBase[i].pSub[k].pPtcl.p[2].col.a = pPtcl.p[3].col.a;
							m_pBase[i].pSub[k].pPtcl.p[3].col.a = pPtcl.p[3].col.a;
						}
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
			// rand() % 3 picks one of the first three quarter tiles of the texture; the fourth,
			// tbl_uv[3], is kept for the subs. The corners add 0.5 to u, v or both, so index 1
			// maps to u 0.5 to 1 and v 0 to 0.5.
			int uvIndex = rand() % 3;
			pPtcl.p[0].tx.x = tbl_uv[uvIndex].x;
			pPtcl.p[0].tx.y = tbl_uv[uvIndex].y;
			pPtcl.p[1].tx.x = tbl_uv[uvIndex].x + 0.5f;
			pPtcl.p[1].tx.y = tbl_uv[uvIndex].y;
			pPtcl.p[2].tx.x = tbl_uv[uvIndex].x;
			pPtcl.p[2].tx.y = tbl_uv[uvIndex].y + 0.5f;
			pPtcl.p[3].tx.x = tbl_uv[uvIndex].x + 0.5f;
			pPtcl.p[3].tx.y = tbl_uv[uvIndex].y + 0.5f;
			// For frand between 0 and 1, the scale lies between m_scale and twice m_scale.
			pPtcl.scale.x = frand() * m_scale + m_scale;
			pPtcl.scale.y = pPtcl.scale.x;
			pPtcl.scale.z = 1f;
			for (int i = 0; i < 4; i++)
			{
				pPtcl.p[i].col.b = 0;
				pPtcl.p[i].col.g = 0;
				pPtcl.p[i].col.r = byte.MaxValue;
				pPtcl.p[i].col.a = 0;
			}
			float p = frand() * 100f;
			cs2ParticleVector3 point = m_start_pos.getPosition(p);
			pPtcl.pos.x = point.x;
			pPtcl.pos.y = point.y;
			pPtcl.pos.z = point.z;
			pPtcl.rot.z = frand() * (float)Math.PI;
			param.age = 0;
			param.state = 0;
			param.pos_old = pPtcl.pos;
			param.spline.reset();
			param.spline.addSpline(point);
			cs2ParticleVector3 prev = point;
			// First segment direction: x is spread by m_rand_x and shifted by -m_vel_x. m_vel_y
			// selects y: 1 gives a negative y of at least 0.05 in size, 2 gives a y centred on
			// zero, and any other value gives a positive y of at least 0.05.
			point.x = frand() * m_rand_x - m_vel_x;
			if (m_vel_y == 1)
			{
				point.y = (frand() * m_rand_y + 0.05f) * -1f;
			}
			else if (m_vel_y == 2)
			{
				point.y = frand() * m_rand_y - m_rand_y / 2f;
			}
			else
			{
				point.y = frand() * m_rand_y + 0.05f;
			}
			point.z = 0f;
			// The direction is normalised, given a length between m_length and twice m_length, and
			// added to the start point.
			point.normalize();
			point *= m_length + frand() * m_length;
			point += prev;
			param.spline.addSpline(point);
			cs2ParticleVector3 current = point;
			param.vel = current - prev;
			param.vel.normalize();
			// Adds up to four more points, each deviating from param.vel, which this loop never
			// changes. left and right are vel rotated by -50 and +50 degrees, and the offset
			// varies within their per-axis difference. For vel (1, 0), left is (0.643, -0.766) and
			// right is (0.643, 0.766), so spreadX is 0, x stays 1, and offset.y ranges over
			// ±0.766.
			for (int i = 0; i < 4; i++)
			{
				float angle = 50f;
				cs2ParticleVector3 left = default(cs2ParticleVector3);
				left.x = param.vel.x * cos(Deg2Rad(0f - angle)) - param.vel.y * sin(Deg2Rad(0f - angle));
				left.y = param.vel.x * sin(Deg2Rad(0f - angle)) + param.vel.y * cos(Deg2Rad(0f - angle));
				left.z = 0f;
				cs2ParticleVector3 right = default(cs2ParticleVector3);
				right.x = param.vel.x * cos(Deg2Rad(angle)) - param.vel.y * sin(Deg2Rad(angle));
				right.y = param.vel.x * sin(Deg2Rad(angle)) + param.vel.y * cos(Deg2Rad(angle));
				right.z = 0f;
				float spreadX = sqrt(pow(right.x - left.x, 2f));
				cs2ParticleVector3 offset = default(cs2ParticleVector3);
				offset.x = frand() * spreadX - spreadX / 2f;
				offset.x += param.vel.x;
				float spreadY = sqrt(pow(right.y - left.y, 2f));
				offset.y = frand() * spreadY - spreadY / 2f;
				offset.y += param.vel.y;
				offset.z = 0f;
				offset.normalize();
				offset *= m_length + frand() * m_length;
				point = current + offset;
				param.spline.addSpline(point);
				prev = current;
				current = point;
				point *= m_length * m_length;
				// When rand() % 15 is zero the path ends after this point, so a path has three to
				// six points.
				if (rand() % 15 == 0)
				{
					break;
				}
			}
			// The spline spans the whole life, which matches the ages Exec samples in states 0 to
			// 2.
			param.spline.build(m_visibleframe + m_moveframe + m_outframe, m_round);
			// Subs reset to inactive, hidden and grey at the head's position offset 10 in z, using
			// the fourth tile.
			for (int i = 0; i < m_pBase[no].numSub; i++)
			{
				PARAM_T subParam = (PARAM_T)m_pBase[no].pSub[i].pParam;
				subParam.age = 0;
				subParam.state = 0;
				m_pBase[no].pSub[i].pPtcl.pos = pPtcl.pos;
				m_pBase[no].pSub[i].pPtcl.pos.z += 10f;
				m_pBase[no].pSub[i].pPtcl.p[0].tx.x = tbl_uv[3].x;
				m_pBase[no].pSub[i].pPtcl.p[0].tx.y = tbl_uv[3].y;
				m_pBase[no].pSub[i].pPtcl.p[1].tx.x = tbl_uv[3].x + 0.5f;
				m_pBase[no].pSub[i].pPtcl.p[1].tx.y = tbl_uv[3].y;
				m_pBase[no].pSub[i].pPtcl.p[2].tx.x = tbl_uv[3].x;
				m_pBase[no].pSub[i].pPtcl.p[2].tx.y = tbl_uv[3].y + 0.5f;
				m_pBase[no].pSub[i].pPtcl.p[3].tx.x = tbl_uv[3].x + 0.5f;
				m_pBase[no].pSub[i].pPtcl.p[3].tx.y = tbl_uv[3].y + 0.5f;
				for (int j = 0; j < 4; j++)
				{
					m_pBase[no].pSub[i].pPtcl.p[j].col.r = 128;
					m_pBase[no].pSub[i].pPtcl.p[j].col.g = 128;
					m_pBase[no].pSub[i].pPtcl.p[j].col.b = 128;
					m_pBase[no].pSub[i].pPtcl.p[j].col.a = 0;
				}
			}
		}
		/// <summary>
		/// Respawns and then sets a random age within the full life. Exec still steps the states
		/// from 0 using age_temp, so this shifts where along its path each initial spark is drawn,
		/// which staggers them.
		/// </summary>
		private void InitPos(int no, float tx, float ty)
		{
			ResetPos(no, tx, ty);
			((PARAM_T)m_pBase[no].pParam).age = (int)(frand() * (float)(m_visibleframe + m_moveframe + m_outframe));
		}
	}
}
