/*
 * Four additive-style particle effects built on Cs2ParticleBaseEx share one life cycle. Init
 * allocates a per-particle PARAM_T array once, hands it to Attach, reads its settings from
 * p.param, and then calls ResetPos on every base entry. Exec runs each call with the frame span
 * frame-before. It grows the number of live particles step by step, and drives each particle
 * through a small age-based state machine whose last state either stops or re-seeds through
 * ResetPos. s_arrow and a_080101 also manage sub-particles under each base entry, as spline sparks
 * and motion-trail copies.
 */
using UnityEngine;
using DalraDor.Utility;

namespace DalraDor.Particle.Cs2Particle
{
	/// <summary>
	/// An arrow quad travels from a start point to an end point and sheds sparks that follow random
	/// four-point splines while it travels.
	/// </summary>
	public class s_arrow : Cs2ParticleBaseEx
	{
		/// <summary>
		/// Start and end points of the arrow; Init forces both z values to 0, so the effect stays
		/// in the x/y plane.
		/// </summary>
		private cs2ParticleVector3	m_start;
		private cs2ParticleVector3	m_end;
		private float				m_scale;
		/// <summary>
		/// Number of age units the arrow takes to travel from m_start to m_end.
		/// </summary>
		private int					m_frame;

		/// <summary>
		/// Static, so it is shared by every s_arrow instance; it counts how many base particles
		/// Exec updates, and each Init sets it back to 1.
		/// </summary>
		private static int s_num = 1;

		/// <summary>
		/// Entry 0 is used for the arrow body with a width of 1 and a height of 0.5. Entries 1 to 4
		/// are the corners of 0.25 by 0.25 cells that sparks pick at random.
		/// </summary>
		Vector2[] tbl_uv = 
		{
			new Vector2( 0f    , 0f    ),
			new Vector2( 0f    , 0.5f  ),	
			new Vector2( 0.25f , 0.5f  ),
			new Vector2( 0f    , 0.75f ),	
			new Vector2( 0.25f , 0.75f ),
		};

		/// <summary>
		/// The same record type holds state for base particles and for sub-particles; age counts in
		/// frame units and state selects the Exec branch.
		/// </summary>
		private class PARAM_T
		{
			public int				age;
			public int				age_temp;
			public int				state;
			public Vector3			pos_old;
			public float			rot;
			public cs2ParticleSpline	spline = new cs2ParticleSpline();
		};
		private PARAM_T[]			m_pParam;

		public s_arrow()
		{
			m_pParam = null;
		}

		~s_arrow()
		{
		}

		/// <summary>
		/// Settings come from p.param: [0] is passed to Attach, [1],[2] start, [3],[4] end, [5]
		/// scale in percent, [6] travel frames.
		/// </summary>
		public override void Init(Cs2ParticleBase.INITPARAM p)
		{
			//	パラメータを割り当てる
			if (m_pParam==null)
			{
				// Allocated only when m_pParam is still null, so a second Init reuses the array
				// sized by the first p.count.
				m_pParam = new PARAM_T[p.count];
				for (int i=0; i<p.count; i++)
				{
					m_pParam[i] = new PARAM_T();
				}
			}

			//	割り当てて初期化

			if (!Attach(p.count, (int)p.param[0], m_pParam))
			{
				// If Attach fails, the start, end, scale and frame fields keep their earlier
				// values and no particle is reset.
				return;
			}

			//	パーティクルのブレンドモードを設定
			BlendMode = Cs2ParticleBase.BLENDMODE.BM_ADD1;

			//	矢印の始点を設定
			m_start.x = p.param[1];
			m_start.y = p.param[2];
			m_start.z = 0;

			//	矢印の終点を設定
			m_end.x = p.param[3];
			m_end.y = p.param[4];
			m_end.z = 0;

			//	大きさ
			m_scale = p.param[5]/100;

			// This must be set before the ResetPos loop below, because ResetPos reads m_start,
			// m_end and m_scale.
			m_frame	= (int)p.param[6];

			if (m_pBase!=null)
			{
				for (int i=0; i<m_numBase; i++)
				{
					ResetPos(i, p.width, p.height);
				}
			}

			s_num = 1;
		}

		/// <summary>
		/// Ages advance by the frame span, but the ramp of s_num and the spline sampling happen
		/// once per call.
		/// </summary>
		public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
		{
			if (m_pBase!=null)
			{
				// Example: before 10 and frame 12 give diff 2, so every age below grows by 2.
				float diff = (float)(frame-before);

				// About one call in ten adds one more active arrow, and the count is then clamped
				// to m_numBase.
				if (rand()%10==0)
				{
					s_num ++;
				}
				if (s_num>m_numBase)
				{
					s_num = m_numBase;
				}

				for (int i=0; i<s_num; i++)
				{
					PARAM_T param = (PARAM_T)m_pBase[i].pParam;
					Cs2ParticleBase.PARTICLE particle = m_pBase[i].pPtcl;

					// State 0 travels, state 1 waits, and state 2 has no case, so from then on
					// only sparks that are already alive keep animating.
					switch (param.state)
					{
					case 0://出現中
						{
							// Position is interpolated by age between start and end over
							// 0..m_frame.
							particle.pos.x = LinearInt(m_start.x, m_end.x,  0,  m_frame,  param.age);
							particle.pos.y = LinearInt(m_start.y, m_end.y,  0,  m_frame,  param.age);
							particle.pos.z = 0;

							// Switches once age passes m_frame; age_temp records the age at the
							// switch.
							if (param.age>m_frame)
							{
								param.state = 1;
								param.age_temp = param.age;
							
							}
						}
						break;

					case 1://してい中
						{
							// The age here is the total age, not time spent in state 1, so the
							// wait ends at absolute age 60.
							if (param.age>60)//してい時間は 1秒
							{
								param.state = 2;
								param.age_temp = param.age;
							}
						}
						break;
					}

					//枝
					for (int no2=0; no2<m_pBase[i].numSub; no2++)
					{
						PARAM_T param2 = (PARAM_T)m_pBase[i].pSub[no2].pParam;

						// New sparks are spawned only while the parent is still travelling.
						if (param.state!=0)
						{
							break;
						}

						// Only idle sparks (state 0) are re-seeded. The loop keeps going after a
						// spawn, so one call can start several sparks.
						if (param2.state==0)
						{
							m_pBase[i].pSub[no2].pPtcl.pos.x = particle.pos.x;
							m_pBase[i].pSub[no2].pPtcl.pos.y = particle.pos.y;
							m_pBase[i].pSub[no2].pPtcl.pos.z = particle.pos.z;

							//	スプラインの初期化
							cs2ParticleVector3	temp;
							temp.x = m_pBase[i].pSub[no2].pPtcl.pos.x;
							temp.y = m_pBase[i].pSub[no2].pPtcl.pos.y;
							temp.z = m_pBase[i].pSub[no2].pPtcl.pos.z; 

							// The spline is rebuilt from four control points. It starts at the
							// arrow's current position and then adds three random forward offsets,
							// each offset stacked on the one before.
							param2.spline.reset();
							param2.spline.addSpline(temp);

							temp.x = particle.pos.x + frand()*60;
							temp.y = particle.pos.y + frand()*20;
							temp.z = 0;
							param2.spline.addSpline(temp);

							temp.x += frand()*80;
							temp.y += frand()*80;
							temp.z = 0;
							param2.spline.addSpline(temp);

							temp.x += frand()*80;
							temp.y += frand()*80;
							temp.z = 0;
							param2.spline.addSpline(temp);

							// The spline is built with numSub, and the loop below samples it by
							// age up to numSub, so both use the same range.
							param2.spline.build(m_pBase[i].numSub, 20);

							m_pBase[i].pSub[no2].pPtcl.anchor = particle.anchor;
							m_pBase[i].pSub[no2].pPtcl.scale.x = m_scale*0.1f;
							m_pBase[i].pSub[no2].pPtcl.scale.y = m_scale*0.1f;

							param.rot = frand() * 3.1415927f - 1.5707964f;
							param2.state = 1;

							// One chance in five stops spawning for this call, so sparks are
							// released in small random bursts.
							if (rand()%5==0)
							{
								break;
							}
						}
					}

					//枝の処理
					for (int no2=0; no2<m_pBase[i].numSub; no2++)
					{
						// Every active spark is moved along its spline and faded. When its age
						// reaches numSub it goes back to idle, so it can be re-spawned.
						PARAM_T param2 = (PARAM_T)m_pBase[i].pSub[no2].pParam;

						if (param2.state==0)
						{
							continue;
						}

						cs2ParticleVector3 temp = param2.spline.getPosition(param2.age);

						m_pBase[i].pSub[no2].pPtcl.pos.x = temp.x;
						m_pBase[i].pSub[no2].pPtcl.pos.y = temp.y;
						m_pBase[i].pSub[no2].pPtcl.pos.z = temp.z;

						// Each call shrinks the spark by 1 percent, independent of diff.
						m_pBase[i].pSub[no2].pPtcl.scale.x	*= 0.99f;
						m_pBase[i].pSub[no2].pPtcl.scale.y	*= 0.99f;

						// Alpha falls from 255 toward 0 as age approaches numSub.
						int vtxcol = (int)LinearInt(255, 0, 0, m_pBase[i].numSub, param2.age);
						m_pBase[i].pSub[no2].pPtcl.p[0].col.a = (byte)vtxcol;
						m_pBase[i].pSub[no2].pPtcl.p[1].col.a = (byte)vtxcol;
						m_pBase[i].pSub[no2].pPtcl.p[2].col.a = (byte)vtxcol;
						m_pBase[i].pSub[no2].pPtcl.p[3].col.a = (byte)vtxcol;

						param2.age += (int)diff;
						// Alpha is forced to 0 on expiry, so an idle spark stays invisible until
						// it is spawned again.
						if (param2.age>=m_pBase[i].numSub)
						{
							param2.age = 0;
							param2.state = 0;

							m_pBase[i].pSub[no2].pPtcl.p[0].col.a = 0;
							m_pBase[i].pSub[no2].pPtcl.p[1].col.a = 0;
							m_pBase[i].pSub[no2].pPtcl.p[2].col.a = 0;
							m_pBase[i].pSub[no2].pPtcl.p[3].col.a = 0;
						}
					}

					// pos_old holds this call's position, and age then advances by the frame span.
					param.pos_old = particle.pos;
					param.age += (int)diff;
				}
			}
		}

		public override void Stop(Cs2ParticleBase.STOPPARAM p)
		{
		}

		/// <summary>
		/// Puts base particle no back at m_start, aims it toward m_end, and clears all its sparks
		/// to idle and transparent.
		/// </summary>
		private void ResetPos(int no, float tx, float ty)
		{
			PARAM_T param = (PARAM_T)m_pBase[no].pParam;
			Cs2ParticleBase.PARTICLE particle = m_pBase[no].pPtcl;

			// The body uses tbl_uv[0] as its origin with a width of 1 and a height of 0.5.
			particle.p[0].tx.x = tbl_uv[0].x * 1;
			particle.p[0].tx.y = tbl_uv[0].y * 1;
			particle.p[1].tx.x = tbl_uv[0].x * 1 + 1;
			particle.p[1].tx.y = tbl_uv[0].y * 1;
			particle.p[2].tx.x = tbl_uv[0].x * 1;
			particle.p[2].tx.y = tbl_uv[0].y * 1 + 0.5f;
			particle.p[3].tx.x = tbl_uv[0].x * 1 + 1;
			particle.p[3].tx.y = tbl_uv[0].y * 1 + 0.5f;

			// The anchor is half of the given width and height.
			particle.anchor.x = tx*0.5f;
			particle.anchor.y = ty*0.5f;

			// The body is stretched 20 times wider than tall. For example, a param[5] of 100 gives
			// m_scale 1, so the scale is 2 by 0.1.
			particle.scale.x = m_scale*2;
			particle.scale.y = m_scale*0.1f;
			particle.scale.z = 1;

			particle.p[0].col.a = 128;
			particle.p[1].col.a = 128;
			particle.p[2].col.a = 128;
			particle.p[3].col.a = 128;

			particle.pos.x = m_start.x;
			particle.pos.y = m_start.y;
			particle.pos.z = 0;

			cs2ParticleVector3 vec;
			vec.x = m_end.x;
			vec.y = m_end.y;
			vec.z = 0;

			Vector3 vec1, vec2;

			vec2.x = vec.x;
			vec2.y = vec.y;
			vec2.z = vec.z;

			// The direction is end minus start. It is normalized to measure the angle against the
			// +y axis.
			vec1 = vec_minus(vec2, particle.pos);

			Vector3 normal = VecNormalize(vec1);

			Vector3 vec1x;
			vec1x.x = 1.0f;
			vec1x.y = 0.0f;
			vec1x.z = 0.0f;

			Vector3 vec1y;
			vec1y.x = 0.0f;
			vec1y.y = 1.0f;
			vec1y.z = 0.0f;

			// Worked case: start (0,0) and end (10,0) give a normal of (1,0,0) and a dot of 0 with
			// y, so the angle is π/2. It is negated because x is positive, giving -π/2. Adding π/2
			// below then yields a rotation of 0.
			float kakudo = acos(vec_dot(normal, vec1y));

			if (vec_dot(vec1, vec1x) > 0)
			{
				kakudo = kakudo * -1;
			}

			particle.rot.z = (kakudo + 1.5707964f);

			param.state		= 0;
			param.age		= 0;
			param.age_temp	= 0;

			for (int i=0; i<m_pBase[no].numSub; i++)
			{
				PARAM_T a_param = (PARAM_T)m_pBase[no].pSub[i].pParam;
				Cs2ParticleBase.PARTICLE a_particle = m_pBase[no].pSub[i].pPtcl;

				a_param.age		= 0;
				a_param.state	= 0;
				a_param.rot		= 0;

				// pat is from 1 to 4, so each spark gets one of the four 0.25-sized cells; entry 0
				// is never picked here.
				int pat = rand()%4 + 1;
				a_particle.p[0].tx.x = tbl_uv[pat].x * 1;
				a_particle.p[0].tx.y = tbl_uv[pat].y * 1;
				a_particle.p[1].tx.x = tbl_uv[pat].x * 1 + 0.25f;
				a_particle.p[1].tx.y = tbl_uv[pat].y * 1;
				a_particle.p[2].tx.x = tbl_uv[pat].x * 1;
				a_particle.p[2].tx.y = tbl_uv[pat].y * 1 + 0.25f;
				a_particle.p[3].tx.x = tbl_uv[pat].x * 1 + 0.25f;
				a_particle.p[3].tx.y = tbl_uv[pat].y * 1 + 0.25f;

				a_particle.anchor.x = tx*0.5f;
				a_particle.anchor.y = ty*0.5f;

				for (int no2=0; no2<4; no2++)
				{
					a_particle.p[no2].col.r = (byte)255;
					a_particle.p[no2].col.g = (byte)255;
					a_particle.p[no2].col.b = (byte)255;
					// Sparks start white and fully transparent; the spawn loop in Exec makes them
					// visible.
					a_particle.p[no2].col.a = (byte)0;
				}
			}
		}
	}

	/// <summary>
	/// Particles burst outward from a circle of radius 40, fade in, and then shrink out. Each one
	/// leaves a trail of sub-particles stretched along its motion.
	/// </summary>
	public class a_080101 : Cs2ParticleBaseEx
	{
		private class PARAM_T
		{
			public int age;
			public int age_temp;
			public int state;
			public Vector3 pos_old;
			/// <summary>
			/// Unit direction pointing outward from the centre, set by ResetPos and multiplied by
			/// m_length on every call.
			/// </summary>
			public cs2ParticleVector3 vel;
			/// <summary>
			/// 1 lets the trail spawn, 2 means every trail slot has been used, and 0 is set when
			/// the first trail slot expires; only 1 allows new trail pieces.
			/// </summary>
			public int visible;
			public cs2ParticleSpline spline = new cs2ParticleSpline();
		};
		private PARAM_T[] m_pParam;

		private float m_posx;
		private float m_posy;
		private float m_scale;
		private float m_length;
		private int m_visibleframe;
		private int m_moveframe;
		private int m_outframe;
		private float m_round;		

		private int m_num;//デバッグ用パーティクル出現数
		private cs2ParticleSpline m_start_pos = new cs2ParticleSpline();

		/// <summary>
		/// Four 32-pixel quadrants of a 64-pixel texture, each 0.5 wide in UV space.
		/// </summary>
		private Vector2[] tbl_uv = 
		{
			new Vector2(  0/64f ,  0/64f ),
			new Vector2( 32/64f ,  0/64f ),	
			new Vector2(  0/64f , 32/64f ),
			new Vector2( 32/64f , 32/64f ),
		};

		public a_080101()
		{
			m_pParam = null;
		}
		~a_080101()
		{
		}
		public override void Init(Cs2ParticleBase.INITPARAM p)
		{
			//	パラメータを割り当てる
			if (m_pParam==null)
			{
				m_pParam = new PARAM_T[p.count];
				for (int i=0; i<p.count; i++)
				{
					m_pParam[i] = new PARAM_T();
				}
			}

			//	割り当てて初期化
			if (!Attach(p.count, 1, m_pParam))
			{
				// On failure, none of the settings below are read.
				return;
			}

			//	座標
			m_posx = p.param[0];
			m_posy = p.param[1];

			//	大きさ
			m_scale = p.param[2]/100;

			//	長さ
			m_length = p.param[3]/10;

			// The active count restarts at 1 on each Init; the step per call is 0.1 of p.param[3],
			// since m_length is param[3]/10.
			m_num = 1;
			if (m_pBase!=null)
			{
				for (int i=0; i<m_numBase; i++)
				{
					ResetPos(i, p.width, p.height);
				}
			}
		}

		public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
		{
			if (m_pBase!=null)
			{
				float diff = (float)(frame-before);

				// Two more base particles become active on each call until all m_numBase are in
				// use.
				m_num += 2;
				if (m_num > m_numBase)
				{
					m_num = m_numBase;
				}

				for (int i=0; i<m_num; i++)
				{
					PARAM_T param = (PARAM_T)m_pBase[i].pParam;
					Cs2ParticleBase.PARTICLE particle = m_pBase[i].pPtcl;

					switch (param.state)
					{
					case 0:
						{
							// Alpha ramps up over the first 10 age units of state 0.
							int lum = (int)LinearInt(0, 255, 0, 10, param.age);

							for (int no=0; no<4; no++)
							{
								// RGB decays by a factor per call, with truncation to byte. For
								// example, 255 becomes 251 and then 247.
								particle.p[no].col.r = (byte)(particle.p[no].col.r * 0.985f);
								particle.p[no].col.g = (byte)(particle.p[no].col.g * 0.985f);
								particle.p[no].col.b = (byte)(particle.p[no].col.b * 0.985f);
								particle.p[no].col.a = (byte)lum;
							}

							// The step is vel times m_length on each call; it is not scaled by
							// diff.
							particle.pos.x += param.vel.x * m_length;
							particle.pos.y += param.vel.y * m_length;

							// The scale shrinks from 0.5 and 0.4 of m_scale to 0.3 and 0.2 over
							// ages 0 to 60.
							particle.scale.x = LinearInt(m_scale*0.5f, m_scale*0.3f, 0, 60, param.age);
							particle.scale.y = LinearInt(m_scale*0.4f, m_scale*0.2f, 0, 60, param.age);

							if (param.age>60)
							{
								param.state = 1;
								param.age_temp = param.age;
							}

						}
						break;

					case 1:
						{
							// In state 1 the age is counted from the switch, so the 30-unit
							// fade-out always starts from full.
							int age = param.age - param.age_temp;
							int lum = (int)LinearInt(255, 0, 0, 30, age);

							for (int no=0; no<4; no++)
							{
								particle.p[no].col.r = (byte)(particle.p[no].col.r * 0.95f);
								particle.p[no].col.g = (byte)(particle.p[no].col.g * 0.95f);
								particle.p[no].col.b = (byte)(particle.p[no].col.b * 0.95f);
								particle.p[no].col.a = (byte)lum;
							}

							particle.pos.x += param.vel.x * m_length;
							particle.pos.y += param.vel.y * m_length;

							particle.scale.x = LinearInt(m_scale*0.3f, m_scale*0.01f, 0, 30, age);

							// After state 1 ends, the next call reaches default and re-seeds the
							// particle through ResetPos.
							if (age>30)
							{
								param.state = 2;
								param.age_temp = param.age;
							}
						}
						break;

					default:
						ResetPos(i, p.width, p.height);
						break;

					}

					// Per call, at most one idle trail slot is filled, thanks to the break below.
					// Filling stops as soon as visible is no longer 1.
					for (int no2=0; no2<m_pBase[i].numSub; no2++)
					{
						PARAM_T param2 = (PARAM_T)m_pBase[i].pSub[no2].pParam;

						if (param.visible!=1)
						{
							break;
						}

						if (param2.state==0)
						{
							// The motion during this call, because pos_old still holds the
							// previous call's position.
							Vector3 vec2 = vec_minus(particle.pos, param.pos_old);

							// Filling the last slot sets visible to 2, so no more trail pieces
							// spawn for this particle until it is reset.
							if (no2==(m_pBase[i].numSub-1))
							{
								param.visible = 2;
							}

							// A zero motion vector is not normalized; the else branch just copies
							// position and scale.
							if (vec_length(vec2)!=0)
							{
								Vector3 vec1 = vec2;
								vec1 = VecNormalize(vec1);

								Vector3 vec1x;
								vec1x.x = 1.0f;
								vec1x.y = 0.0f;
								vec1x.z = 0.0f;
								Vector3 vec1y;
								vec1y.x = 0.0f;
								vec1y.y = 1.0f;
								vec1y.z = 0.0f;

								// The angle is measured from +y and negated when moving toward +x.
								// Unlike s_arrow, no π/2 offset is added.
								float VecnaSeki_d = acos(vec_dot(vec1, vec1y));

								if (vec_dot(vec2, vec1x) > 0)
								{
									VecnaSeki_d = VecnaSeki_d * -1;
								}

								m_pBase[i].pSub[no2].pPtcl.rot.z = VecnaSeki_d;

								float dis = VecGetDistance(particle.pos, param.pos_old);

								// The trail piece sits at the midpoint of the old and new
								// positions. Its y scale is stretched by 0.7 of the distance, so
								// it covers the gap.
								m_pBase[i].pSub[no2].pPtcl.pos.x = (particle.pos.x + param.pos_old.x)/2;
								m_pBase[i].pSub[no2].pPtcl.pos.y = (particle.pos.y + param.pos_old.y)/2;
								m_pBase[i].pSub[no2].pPtcl.pos.z = (particle.pos.z + param.pos_old.z)/2;

								m_pBase[i].pSub[no2].pPtcl.anchor = particle.anchor;

								m_pBase[i].pSub[no2].pPtcl.scale = particle.scale;
								m_pBase[i].pSub[no2].pPtcl.scale.y *= dis * 0.7f;
							}
							else//移動距離が無かったら
							{
								m_pBase[i].pSub[no2].pPtcl.pos = particle.pos;
								m_pBase[i].pSub[no2].pPtcl.anchor = particle.anchor;
								m_pBase[i].pSub[no2].pPtcl.scale = particle.scale;
							}
							param2.state = 1;
							break;
						}
					}

					for (int no2=0; no2<m_pBase[i].numSub; no2++)
					{
						PARAM_T param2 = (PARAM_T)m_pBase[i].pSub[no2].pParam;

						if (param2.state==0)
						{
							continue;
						}

						// A trail piece stays fully opaque until age 30 and then fades to 0 by age
						// 60.
						int lum = (int)LinearInt(255, 0, 30, 60, param2.age);

						m_pBase[i].pSub[no2].pPtcl.p[0].col.a = (byte)lum;
						m_pBase[i].pSub[no2].pPtcl.p[1].col.a = (byte)lum;
						m_pBase[i].pSub[no2].pPtcl.p[2].col.a = (byte)lum;
						m_pBase[i].pSub[no2].pPtcl.p[3].col.a = (byte)lum;

						param2.age += (int)diff;
						if (param2.age >= 60)
						{
							param2.age = 0;
							param2.state = 0;

							m_pBase[i].pSub[no2].pPtcl.p[0].col.a = 0;
							m_pBase[i].pSub[no2].pPtcl.p[1].col.a = 0;
							m_pBase[i].pSub[no2].pPtcl.p[2].col.a = 0;
							m_pBase[i].pSub[no2].pPtcl.p[3].col.a = 0;

							// When slot 0 expires, visible drops to 0, which also blocks spawning
							// until ResetPos sets it to 1 again.
							if (no2==0)
							{
								param.visible = 0;
							}
						}
					}

					param.pos_old = particle.pos;
					param.age += (int)diff;
				}
			}
		}

		public override void Stop(Cs2ParticleBase.STOPPARAM p)
		{
		}

		/// <summary>
		/// Re-seeds base particle no on the circle, sets its outward velocity and facing, and
		/// clears its trail slots.
		/// </summary>
		private void ResetPos(int no, float tx, float ty)
		{
			PARAM_T param = (PARAM_T)m_pBase[no].pParam;
			Cs2ParticleBase.PARTICLE particle = m_pBase[no].pPtcl;

			particle.anchor.x = tx*0.5f;
			particle.anchor.y = ty*0.5f;

			// pat is from 1 to 3, so tbl_uv[0] is never used for these particles.
			int pat = rand()%3 + 1;

			particle.p[0].tx.x = tbl_uv[pat].x * 1;
			particle.p[0].tx.y = tbl_uv[pat].y * 1;
			particle.p[1].tx.x = tbl_uv[pat].x * 1 + 0.5f;
			particle.p[1].tx.y = tbl_uv[pat].y * 1;
			particle.p[2].tx.x = tbl_uv[pat].x * 1;
			particle.p[2].tx.y = tbl_uv[pat].y * 1 + 0.5f;
			particle.p[3].tx.x = tbl_uv[pat].x * 1 + 0.5f;
			particle.p[3].tx.y = tbl_uv[pat].y * 1 + 0.5f;

			particle.scale.x = m_scale*0.5f;
			particle.scale.y = m_scale*0.4f;
			particle.scale.z = 1;

			for (int no2=0; no2<4; no2++)
			{
				particle.p[no2].col.r = (byte)255;
				particle.p[no2].col.g = (byte)255;
				particle.p[no2].col.b = (byte)255;
				particle.p[no2].col.a = (byte)0;//色は 0にしておく
			}

			//円状に出す
			float kakudo = (float)(360f / m_numBase) * (rand()%m_numBase);
			// The radian value is truncated to three decimals, so 135 degrees becomes 2.356.
			float hen = (int)(Deg2Rad(kakudo)*1000)/1000f;

			// The point is offset by sin for x and cos for y at radius 40, so angle 0 lands
			// straight above in +y, at (m_posx, m_posy+40).
			particle.pos.x = m_posx + sin(hen) * 40;
			particle.pos.y = m_posy + cos(hen) * 40;
			particle.pos.z = frand()*50;

			cs2ParticleVector3	vec;
			cs2ParticleVector3	temp;

			vec.x = particle.pos.x;
			vec.y = particle.pos.y;
			vec.z = particle.pos.z;

			temp.x = m_posx;
			temp.y = m_posy;
			temp.z = vec.z;

			// z is zeroed after the subtraction so the velocity stays in the x/y plane even with
			// the random depth.
			vec = vec - temp;
			vec.z = 0;
			vec.normalize();

			param.vel = vec;

			cs2ParticleVector3	vec_0;
			vec_0 = new cs2ParticleVector3(-1, 0, 0);
			cs2ParticleVector3	vec_90;
			vec_90 = new cs2ParticleVector3(0, -1, 0);

			// Worked case: at angle 0, vel is (0,1,0) and its dot with (0,-1,0) is -1, so the
			// angle is π. The dot with (-1,0,0) is 0, so no negation happens and the rotation is
			// π.
			kakudo = acos(vec.dot(vec_90));

			if (vec.dot(vec_0) > 0)
			{
				kakudo = kakudo * -1;
			}

			particle.rot.z = (kakudo);

			param.age		= 0;
			param.state		= 0;
			param.pos_old	= particle.pos;
			// pos_old equals the start position, so the first trail measure in Exec sees only that
			// call's motion.
			param.visible	= 1;

			for (int i=0; i<m_pBase[no].numSub; i++)
			{
				PARAM_T a_param = (PARAM_T)m_pBase[no].pSub[i].pParam;

				a_param.age	 = 0;
				a_param.state = 0;

				m_pBase[no].pSub[i].pPtcl.pos = (particle.pos);

				for (int no2=0; no2<4; no2++)
				{
					// Trail pieces are tinted blue and start transparent until their fade in Exec.
					m_pBase[no].pSub[i].pPtcl.p[no2].col.r = (byte)10;
					m_pBase[no].pSub[i].pPtcl.p[no2].col.g = (byte)10;
					m_pBase[no].pSub[i].pPtcl.p[no2].col.b = (byte)255;
					m_pBase[no].pSub[i].pPtcl.p[no2].col.a = (byte)0;
				}
			}
		}
	}

	/// <summary>
	/// Particles scattered within a disk rise, fade in, and then fade out while slowing, before
	/// they are re-seeded; the timings come from p.param.
	/// </summary>
	public class a_080102 : Cs2ParticleBaseEx
	{
		private class PARAM_T
		{
			public int age;
			public int age_temp;
			public int state;
			public Vector3 pos_old;
			public cs2ParticleSpline spline = new cs2ParticleSpline();
		};
		private PARAM_T[] m_pParam;

		private float m_posx;
		private float m_posy;
		private float m_scale;
		/// <summary>
		/// The disk radius that ResetPos scales random offsets by.
		/// </summary>
		private float m_size;
		/// <summary>
		/// Upward step per call, from param[4] in percent; state 1 uses 0.4 of it.
		/// </summary>
		private float m_speed;
		private int m_visibleframe;
		private int m_moveframe;
		private int m_outframe;

		private int m_num;//デバッグ用パーティクル出現数
		private cs2ParticleSpline m_start_pos = new cs2ParticleSpline();

		private Vector2[] tbl_uv = 
		{
			new Vector2(  0/64f ,  0/64f ),
			new Vector2( 32/64f ,  0/64f ),	
			new Vector2(  0/64f , 32/64f ),
			new Vector2( 32/64f , 32/64f ),
		};

		public a_080102()
		{
			m_pParam = null;
		}
		~a_080102()
		{
		}
		/// <summary>
		/// Settings come from p.param: [0],[1] centre, [2] scale in percent, [3] disk size, [4]
		/// speed, [5] to [7] frame counts for fade-in, movement and fade-out.
		/// </summary>
		public override void Init(Cs2ParticleBase.INITPARAM p)
		{
			//	パラメータを割り当てる
			if (m_pParam==null)
			{
				m_pParam = new PARAM_T[p.count];
				for (int i=0; i<p.count; i++)
				{
					m_pParam[i] = new PARAM_T();
				}
			}

			//	割り当てて初期化
			if (!Attach(p.count, 1, m_pParam))
			{
				return;
			}

			//	パーティクルのブレンドモードを設定
			BlendMode = Cs2ParticleBase.BLENDMODE.BM_ADD1;

			//	座標
			m_posx = p.param[0];
			m_posy = p.param[1];

			//	大きさ
			m_scale = p.param[2]/100;

			m_size = p.param[3];

			//	速さ
			m_speed = p.param[4] / 100;

			//	可視時間[frame]
			m_visibleframe = (int)p.param[5];

			//	移動時間[frame]
			m_moveframe = (int)p.param[6];

			//	消失時間[frame]
			m_outframe = (int)p.param[7];

			m_num = 1;
			if (m_pBase!=null)
			{
				for (int i=0; i<m_numBase; i++)
				{
					ResetPos(i, p.width, p.height);
				}
			}
		}

		/// <summary>
		/// The same ramp as a_080101, two more particles per call, and there are no sub-particles.
		/// </summary>
		public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
		{
			if (m_pBase!=null)
			{
				float diff = (float)(frame-before);

				m_num += 2;
				if (m_num > m_numBase)
				{
					m_num = m_numBase;
				}

				for (int i=0; i<m_num; i++)
				{
					PARAM_T param = (PARAM_T)m_pBase[i].pParam;
					Cs2ParticleBase.PARTICLE particle = m_pBase[i].pPtcl;

					switch (param.state)
					{
					case 0:
						{
							// The fade-in uses m_visibleframe, but the switch below uses
							// m_moveframe, so the two settings act independently.
							int lum = (int)LinearInt(0, 150, 0, m_visibleframe, param.age);

							for (int no=0; no<4; no++)
							{
								particle.p[no].col.a = (byte)lum;
							}

							// Subtracting from y moves the particle toward smaller y on each call,
							// regardless of diff.
							particle.pos.y -= m_speed;

							if (param.age>m_moveframe)
							{
								param.state = 1;
								param.age_temp = param.age;
							}

						}
						break;

					case 1:
						{
							// The age is relative to the switch, so the m_outframe fade-out starts
							// at 150.
							float age = param.age - param.age_temp;
							int lum = (int)LinearInt(150, 0, 0, m_outframe, age);

							for (int no=0; no<4; no++)
							{
								particle.p[no].col.a = (byte)lum;
							}

							particle.pos.y -= m_speed*0.4f;

							if (age>m_outframe)
							{
								param.state = 2;
								param.age_temp = param.age;
							}
						}
						break;

					default:
						// State 2 is the recycle point: the particle is re-seeded at a new random
						// spot with its age reset to 0.
						ResetPos(i, p.width, p.height);
						break;

					}

					param.pos_old = particle.pos;
					param.age += (int)diff;
				}
			}
		}

		public override void Stop(Cs2ParticleBase.STOPPARAM p)
		{
		}

		/// <summary>
		/// Picks a random point within the disk and colors it by distance from the centre. Alpha is
		/// left at 0 so state 0 can fade it in.
		/// </summary>
		private void ResetPos(int no, float tx, float ty)
		{
			PARAM_T param = (PARAM_T)m_pBase[no].pParam;
			Cs2ParticleBase.PARTICLE particle = m_pBase[no].pPtcl;

			particle.anchor.x = tx*0.5f;
			particle.anchor.y = ty*0.5f;

			// Always the first quadrant of the texture.
			int pat = 0;

			particle.p[0].tx.x = tbl_uv[pat].x * 1;
			particle.p[0].tx.y = tbl_uv[pat].y * 1;
			particle.p[1].tx.x = tbl_uv[pat].x * 1 + 0.5f;
			particle.p[1].tx.y = tbl_uv[pat].y * 1;
			particle.p[2].tx.x = tbl_uv[pat].x * 1;
			particle.p[2].tx.y = tbl_uv[pat].y * 1 + 0.5f;
			particle.p[3].tx.x = tbl_uv[pat].x * 1 + 0.5f;
			particle.p[3].tx.y = tbl_uv[pat].y * 1 + 0.5f;

			particle.scale.x = m_scale;
			particle.scale.y = m_scale;
			particle.scale.z = 1;

			//円
			cs2ParticleVector3	vec;

			// A random direction is taken from a square of offsets and normalized. It is then
			// scaled by frand()*m_size to give the distance from the centre.
			vec.x = frand()*100 - 50;
			vec.y = frand()*100 - 50;
			vec.z = 0;

			vec.normalize();

			vec *= frand() * m_size;

			//	原点測定
			cs2ParticleVector3	pos;

			pos.x = m_posx;
			pos.y = m_posy;
			pos.z = 0;

			vec = vec + pos;

			particle.pos.x = vec.x;
			particle.pos.y = vec.y;
			particle.pos.z = frand()*50;

			for (int no2=0; no2<4; no2++)
			{
				particle.p[no2].col.r = (byte)20;

				// Green depends on the distance from the centre: 150 at the centre, moving toward
				// 40 at a distance of 80.
				particle.p[no2].col.g = (byte)LinearInt(150, 40, 0, 80, pos.distance(vec));

				particle.p[no2].col.b = (byte)150;
				particle.p[no2].col.a = (byte)0;//色は 0にしておく
			}

			// Clears the state machine so the next Exec starts the fade-in again.
			param.age		= 0;
			param.state		= 0;
			param.pos_old	= particle.pos;
		}

	}

	/// <summary>
	/// Works like a_080102 but with fixed timings, a radius of 100, and a red-dominant color
	/// instead of a blue one.
	/// </summary>
	public class a_light : Cs2ParticleBaseEx
	{
		private class PARAM_T
		{
			public int age;
			public int age_temp;
			public int state;
			public Vector3 pos_old;
			public cs2ParticleSpline spline = new cs2ParticleSpline();
		};
		private PARAM_T[] m_pParam;

		private float m_posx;
		private float m_posy;
		private float m_scale;

		private int m_num;//デバッグ用パーティクル出現数
		private cs2ParticleSpline m_start_pos = new cs2ParticleSpline();

		private Vector2[] tbl_uv = 
		{
			new Vector2(  0/64f ,  0/64f ),
			new Vector2( 32/64f ,  0/64f ),	
			new Vector2(  0/64f , 32/64f ),
			new Vector2( 32/64f , 32/64f ),
		};

		public a_light()
		{
			m_pParam = null;
		}
		~a_light()
		{
		}
		/// <summary>
		/// Only the centre (param[0], param[1]) and the scale in percent (param[2]) are read.
		/// </summary>
		public override void Init(Cs2ParticleBase.INITPARAM p)
		{
			//	パラメータを割り当てる
			if (m_pParam==null)
			{
				m_pParam = new PARAM_T[p.count];
				for (int i=0; i<p.count; i++)
				{
					m_pParam[i] = new PARAM_T();
				}
			}

			//	割り当てて初期化
			if (!Attach(p.count, 1, m_pParam))
			{
				return;
			}

			//	パーティクルのブレンドモードを設定
			BlendMode = Cs2ParticleBase.BLENDMODE.BM_ADD1;

			//	座標
			m_posx = p.param[0];
			m_posy = p.param[1];

			//	大きさ
			m_scale = p.param[2]/100;

			m_num = 1;
			if (m_pBase!=null)
			{
				for (int i=0; i<m_numBase; i++)
				{
					ResetPos(i, p.width, p.height);
				}
			}
		}

		public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
		{
			if (m_pBase!=null)
			{
				float diff = (float)(frame-before);

				m_num += 2;
				if (m_num > m_numBase)
				{
					m_num = m_numBase;
				}

				for (int i=0; i<m_num; i++)
				{
					PARAM_T param = (PARAM_T)m_pBase[i].pParam;
					Cs2ParticleBase.PARTICLE particle = m_pBase[i].pPtcl;

					switch (param.state)
					{
					case 0:
						{
							// Fades in over 20 age units to alpha 180 while rising 0.5 per call.
							int lum = (int)LinearInt(0, 180, 0, 20, param.age);

							for (int no=0; no<4; no++)
							{
								particle.p[no].col.a = (byte)lum;
							}

							particle.pos.y -= 0.5f;

							// After age 120 it switches to the fade-out, which takes 30 age units
							// and rises 0.2 per call.
							if (param.age>120)
							{
								param.state = 1;
								param.age_temp = param.age;
							}

						}
						break;

					case 1:
						{
							float age = param.age - param.age_temp;
							int lum = (int)LinearInt(180, 0, 0, 30, age);

							for (int no=0; no<4; no++)
							{
								particle.p[no].col.a = (byte)lum;
							}

							particle.pos.y -= 0.2f;

							if (age>30)
							{
								param.state = 2;
								param.age_temp = param.age;
							}
						}
						break;

					default:
						// Particles that have finished fading are re-seeded through ResetPos.
						ResetPos(i, p.width, p.height);
						break;

					}

					param.pos_old = particle.pos;
					param.age += (int)diff;
				}
			}
		}

		public override void Stop(Cs2ParticleBase.STOPPARAM p)
		{
		}

		/// <summary>
		/// Texture coordinates are not touched here. Position uses an offset of length frand()*100
		/// around the centre, at a random depth of frand()*50.
		/// </summary>
		private void ResetPos(int no, float tx, float ty)
		{
			PARAM_T param = (PARAM_T)m_pBase[no].pParam;
			Cs2ParticleBase.PARTICLE particle = m_pBase[no].pPtcl;

			particle.anchor.x = tx*0.5f;
			particle.anchor.y = ty*0.5f;

			particle.scale.x = m_scale;
			particle.scale.y = m_scale;
			particle.scale.z = 1;

			//円
			cs2ParticleVector3	vec;

			vec.x = frand()*100 - 50;
			vec.y = frand()*100 - 50;
			vec.z = 0;

			vec.normalize();

			vec *= frand() * 100;

			//	原点測定
			cs2ParticleVector3	pos;

			pos.x = m_posx;
			pos.y = m_posy;
			pos.z = 0;

			vec = vec + pos;

			particle.pos.x = vec.x;
			particle.pos.y = vec.y;
			particle.pos.z = frand()*50;

			for (int no2=0; no2<4; no2++)
			{
				particle.p[no2].col.b = (byte)20;

				// As in a_080102, green runs from 150 at the centre toward 40 at distance 80; red
				// and blue are fixed.
				particle.p[no2].col.g = (byte)LinearInt(150, 40, 0, 80, pos.distance(vec));

				particle.p[no2].col.r = (byte)150;
				particle.p[no2].col.a = (byte)0;//色は 0にしておく
			}

			param.age		= 0;
			param.state		= 0;
			param.pos_old	= particle.pos;
		}

	}

}
