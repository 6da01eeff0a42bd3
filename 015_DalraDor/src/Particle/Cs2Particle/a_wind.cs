/*
 * Drives heads along wavy spline paths that start from random points on a line, and leaves bursts
 * of red streaks behind them. The heads stay at alpha 0, since ResetPos sets it to 0 and nothing
 * in this class raises it. Init reads the settings, builds the start-line spline and resets every
 * slot. ResetPos gives each head a six-point path and a random starting age. Each frame Exec moves
 * the active heads, sometimes starts a burst that stretches one sub per frame between the head's
 * previous and current positions, fades each sub out within 60 frames, and respawns a head 60
 * frames after its path ends.
 */
using System;
using UnityEngine;
namespace DalraDor.Particle.Cs2Particle
{
	public class a_wind : Cs2ParticleBaseEx
	{
		private class PARAM_T
		{
			public int age;
			public int age_temp;
			public int state;
			public Vector3 pos_old;
			public cs2ParticleVector3 vel;
			public int visible;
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
		private int m_num;
		private cs2ParticleSpline m_start_pos = new cs2ParticleSpline();
		private Vector2[] tbl_uv = new Vector2[4]
		{
			new Vector2(0f, 0f),
			new Vector2(0.5f, 0f),
			new Vector2(0f, 0.5f),
			new Vector2(0.5f, 0.5f)
		};
		public a_wind()
		{
			m_pParam = null;
		}
		~a_wind()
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
			if (Attach(p.count, (int)p.param[0], m_pParam))
			{
				BlendMode = BLENDMODE.BM_ADD1;
				m_scale = p.param[5] / 100f;
				m_length = p.param[6];
				m_visibleframe = (int)p.param[7];
				m_moveframe = (int)p.param[8];
				m_outframe = (int)p.param[9];
				m_round = p.param[10];
				m_vel_x = p.param[11] / 100f;
				m_rand_x = p.param[12] / 100f;
				m_vel_y = (int)p.param[13];
				m_rand_y = p.param[14] / 100f;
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
			// Releases one more head when rand() % 10 is zero, up to m_numBase.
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
				if (param.state == 0)
				{
					cs2ParticleVector3 position = param.spline.getPosition(param.age);
					pPtcl.pos.x = position.x;
					pPtcl.pos.y = position.y;
					pPtcl.pos.z = position.z;
					// visible is 0 when idle, 1 while emitting streaks and 2 once a burst is
					// finished. An idle head starts a burst when rand() % 40 is zero.
					if (param.visible == 0 && rand() % 40 == 0)
					{
						param.visible = 1;
					}
					// After the path ends the head stops moving and waits 60 more frames, the sub
					// lifetime, before respawning, so its last streaks can fade.
					if (param.age > param.spline.getEndframe())
					{
						param.state = 1;
						param.age_temp = param.age;
					}
				}
				else if (param.age > param.spline.getEndframe() + 60f)
				{
					ResetPos(i, p.width, p.height);
				}
				for (int j = 0; j < m_pBase[i].numSub; j++)
				{
					PARAM_T subParam = (PARAM_T)m_pBase[i].pSub[j].pParam;
					// Streaks are emitted only during a burst. At most one inactive sub is used
					// per frame, and using the last index ends the burst.
					if (param.visible != 1)
					{
						break;
					}
					if (subParam.state == 0)
					{
						// pos_old still holds last frame's head position here, because it is
						// updated at the end of the loop, so the streak spans this frame's move.
						Vector3 move = vec_minus(pPtcl.pos, param.pos_old);
						if (j == m_pBase[i].numSub - 1)
						{
							param.visible = 2;
						}
						if (vec_length(move) != 0f)
						{
							Vector3 direction = VecNormalize(move);
							Vector3 right = Vector3.right;
							Vector3 up = Vector3.up;
							// rot.z is the angle from +y to the move direction, negated when the
							// move has a positive x. Moving along (1, 0) gives acos(0) = π/2,
							// which becomes -π/2.
							float angle = acos(vec_dot(direction, up));
							if (vec_dot(move, right) > 0f)
							{
								angle *= -1f;
							}
							m_pBase[i].pSub[j].pPtcl.rot.z = angle;
							float distance = VecGetDistance(pPtcl.pos, param.pos_old);
							// The streak sits at the midpoint and is stretched in y by 0.7 per
							// unit moved, so a 10-unit move makes scale.y 7 times the head's.
							m_pBase[i].pSub[j].pPtcl.pos.x = (pPtcl.pos.x + param.pos_old.x) / 2f;
							m_pBase[i].pSub[j].pPtcl.pos.y = (pPtcl.pos.y + param.pos_old.y) / 2f;
							m_pBase[i].pSub[j].pPtcl.pos.z = (pPtcl.pos.z + param.pos_old.z) / 2f;
							m_pBase[i].pSub[j].pPtcl.anchor = pPtcl.anchor;
							m_pBase[i].pSub[j].pPtcl.scale = pPtcl.scale;
							m_pBase[i].pSub[j].pPtcl.scale.y *= distance * 0.7f;
						}
						else
						{
							// With no movement there is no direction to normalise, so an
							// unstretched sub sits at the head.
							m_pBase[i].pSub[j].pPtcl.pos = pPtcl.pos;
							m_pBase[i].pSub[j].pPtcl.anchor = pPtcl.anchor;
							m_pBase[i].pSub[j].pPtcl.scale = pPtcl.scale;
						}
						subParam.state = 1;
						break;
					}
				}
				for (int k = 0; k < m_pBase[i].numSub; k++)
				{
					PARAM_T subParam = (PARAM_T)m_pBase[i].pSub[k].pParam;
					if (subParam.state == 0)
					{
						continue;
					}
					// Alpha comes from LinearInt over 255 to 0 across sub ages 30 to 60. At age 60
					// or more the sub is hidden and freed for reuse.
					int alpha = (int)LinearInt(255f, 0f, 30f, 60f, subParam.age);
					m_pBase[i].pSub[k].pPtcl.p[0].col.a = (byte)alpha;
					m_pBase[i].pSub[k].pPtcl.p[1].col.a = (byte)alpha;
					m_pBase[i].pSub[k].pPtcl.p[2].col.a = (byte)alpha;
					m_pBase[i].pSub[k].pPtcl.p[3].col.a = (byte)alpha;
					subParam.age += (int)delta;
					if (subParam.age >= 60)
					{
						subParam.age = 0;
						subParam.state = 0;
						m_pBase[i].pSub[k].pPtcl.p[0].col.a = 0;
						m_pBase[i].pSub[k].pPtcl.p[1].col.a = 0;
						m_pBase[i].pSub[k].pPtcl.p[2].col.a = 0;
						m_pBase[i].pSub[k].pPtcl.p[3].col.a = 0;
						// When sub 0 expires the head returns to idle, so another burst can start;
						// other subs keep fading.
						if (k == 0)
						{
							param.visible = 0;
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
			// The start age is random within the fade-in and move span, so heads begin partway
			// along their paths. The position is read from the spline at that age once it is
			// built.
			param.age = (int)(frand() * (float)(m_visibleframe + m_moveframe));
			param.state = 0;
			param.pos_old = pPtcl.pos;
			param.spline.reset();
			param.spline.addSpline(point);
			cs2ParticleVector3 prev = point;
			// First segment: m_vel_y 1 gives a negative y, 2 a y centred on zero, and any other
			// value a positive y. The segment length is between m_length and twice m_length.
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
			point.normalize();
			point *= m_length + frand() * m_length;
			point += prev;
			param.spline.addSpline(point);
			cs2ParticleVector3 current = point;
			param.vel = current - prev;
			param.vel.normalize();
			// Always adds four more points within ±50 degrees of the first direction, so every
			// path has six points.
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
			}
			// Exec compares the age against this spline's getEndframe to decide when the path is
			// over.
			param.spline.build(m_visibleframe + m_moveframe + m_outframe, m_round);
			point = param.spline.getPosition(param.age);
			pPtcl.pos.x = point.x;
			pPtcl.pos.y = point.y;
			pPtcl.pos.z = point.z;
			// Subs start inactive and hidden at the head, tinted (255, 30, 30).
			for (int i = 0; i < m_pBase[no].numSub; i++)
			{
				PARAM_T subParam = (PARAM_T)m_pBase[no].pSub[i].pParam;
				subParam.age = 0;
				subParam.state = 0;
				m_pBase[no].pSub[i].pPtcl.pos = pPtcl.pos;
				for (int j = 0; j < 4; j++)
				{
					m_pBase[no].pSub[i].pPtcl.p[j].col.b = 30;
					m_pBase[no].pSub[i].pPtcl.p[j].col.g = 30;
					m_pBase[no].pSub[i].pPtcl.p[j].col.r = byte.MaxValue;
					m_pBase[no].pSub[i].pPtcl.p[j].col.a = 0;
				}
			}
		}
	}
}
