/*
 * Drops sparks from random x positions along the row y = -50. Each spark follows a ten-point
 * wiggly spline for m_frame frames and fades out near the end. Init reads the timing, scale and
 * spawn settings, attaches param[0] sub particles per spark and resets every slot. Exec randomly
 * grows the active count m_num and advances only the first m_num sparks, resetting finished ones
 * when that is enabled. While a spark is in its first phase, its sub particles launch one per call
 * as short-lived copies that drift, shrink and fade.
 */
using System;
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	public class fall_spark : Cs2ParticleBaseEx
	{
		/// <summary>
		/// age counts frames, state selects the phase, and age_temp marks when the phase began. Sub
		/// particles use only age and state.
		/// </summary>
		private class PARAM_T																// パーティクル毎の個別情報
		{
			public int											age = 0;
			public int											age_temp = 0;
			public int											state = 0;
			public Vector3										pos_old;
			public cs2ParticleVector3							vel;
			public cs2ParticleSpline							spline = new cs2ParticleSpline();
		}
		private PARAM_T[]										m_pParam;			// const
		public fall_spark()
		{
			m_pParam 												= null;
		}
		~fall_spark()
		{
		}
		
		private struct COLOR_T
		{
			public int											r;
			public int											g;
			public int											b;
			public									COLOR_T( int r, int g, int b )
			{
				this.r												= r;
				this.g												= g;
				this.b												= b;
			}
		};
		private COLOR_T[]										color = {
																		new COLOR_T( 255, 255, 255 )
																		,new COLOR_T( 0x00, 0xff, 0xff )
																		,new COLOR_T( 0xff, 0x00, 0xff )
																		,new COLOR_T( 0xff, 0xff, 0x00 )
																		,new COLOR_T( 0x00, 0x00, 0xff )
																		,new COLOR_T( 0x00, 0xff, 0x00 )
																		,new COLOR_T( 0xff, 0x00, 0x00 )
																		};
		
		private int												m_frame;			// const
		private float											m_scale;			// const
		private int												m_chance;			// const
		private int												m_create;			// const
		private int												m_add;				// const
		private int												m_reset;			// const
		private int												m_num = 0;
		
		/// <summary>
		/// Param 0 is the number of sub particles per spark, 1 the lifetime in frames, and 2 the
		/// scale in percent. Param 3 is the spawn rate and 4 the number of sparks each spawn event
		/// activates. Param 5 starts half the sparks pre-aged and active, and param 6 resets
		/// finished sparks.
		/// </summary>
		public override void Init(Cs2ParticleBase.INITPARAM p)
		{
			if( null == m_pParam )
			{
			    m_pParam 											= new PARAM_T[ p.count ];
				for( int p2 = 0; p2 < p.count; p2++ )
				{
					m_pParam[ p2 ] 										= new PARAM_T();
				}
			}
		    if( false == Attach( p.count, (int)p.param[ 0 ], m_pParam ) )
			{
		        return;
			}
		    BlendMode 												= Cs2ParticleBase.BLENDMODE.BM_ADD1;
			m_frame 												= (int)p.param[ 1 ];
			m_scale 												= ( p.param[ 2 ] / 100.0f );
		    // A higher param 3 means more frequent spawns: 60 gives an m_chance of 1 (every call),
		    // 1 gives 60, and 70 gives -9, which is clamped to 1. The clamp keeps the modulo
		    // divisor used in Exec at 1 or more.
		    m_chance 												= 61 - (int)p.param[ 3 ];
			if( m_chance < 1 )
			{
			    m_chance 											= 1;
			}
			if( m_chance > 60 )
			{
			    m_chance 											= 60;
			}
			m_create 												= (int)p.param[ 4 ];
		    m_reset 												= (int)p.param[ 5 ];
		    m_add 													= (int)p.param[ 6 ];
			if( null != m_pBase )
			{
				// With m_reset set, the first half start active with random ages. Otherwise m_num
				// is 0 and nothing advances until Exec's first spawn event.
				if( 0 != m_reset )
				{
					m_num 												= m_numBase / 2;
				    for( int c = 0; c < m_num; c++ )
				    {
				        InitPos( c, p.width, p.height );
				    }
				    for( int c = m_num; c < m_numBase; c++ )
				    {
				        ResetPos( c, p.width, p.height );
				    }
				}
				else
				{
				    m_num 												= 0;
				    for( int c = 0; c < m_numBase; c++ )
				    {
				        ResetPos( c, p.width, p.height );
				    }
				}
			}
		}
		
		/// <summary>
		/// Each call may add m_create to the active count, capped at m_numBase. Sparks at or beyond
		/// m_num are not touched, and m_num never decreases.
		/// </summary>
		public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
		{
			if(null != m_pBase)
			{
			    float												fMulti = ( frame - before );
			    // 毎フレームの生成数
				if( 0 == ( (int)rand() % m_chance ) )
				{
				    m_num											+= m_create;
				}
				if( m_num > m_numBase )
				{
				    m_num 											= m_numBase;
				}
				cs2ParticleVector3									pos;
				for( int c = 0; c < m_num; c++ )													// 描画可能な数だけ処理
				{
				    PARAM_T 											pp = (PARAM_T)m_pBase[ c ].pParam;
				    Cs2ParticleBase.PARTICLE							pt = m_pBase[ c ].pPtcl;
					// Phase 0 follows the spline at a constant alpha of 190 and spins rot.y. It
					// ends once age passes 90 percent of m_frame, rounded, for example 54 when
					// m_frame is 60.
					switch( pp.state )
					{
					case 0:
						pos = pp.spline.getPosition(pp.age);
						pt.pos.x = pos.x;
						pt.pos.y = pos.y;
					    {
						    int										v = 136 + 54;
						    pt.p[ 0 ].col.a 						= (byte)v;
						    pt.p[ 1 ].col.a 						= (byte)v;
						    pt.p[ 2 ].col.a 						= (byte)v;
						    pt.p[ 3 ].col.a 						= (byte)v;
					    }
					    pt.rot.y += ( frand() / 10.0f );
						if( pp.age > round( m_frame * 0.9f ) )
						{
							pp.state 								= 1;
							pp.age_temp 							= pp.age;
						}
						break;
					// Phase 1 keeps following the spline and fades alpha from 190 toward 0 as age
					// runs from age_temp to m_frame. Past m_frame the state becomes 10, which
					// matches no numbered case and falls to default.
					case 1:
					    {
							pos = pp.spline.getPosition(pp.age);
							pt.pos.x = pos.x;
							pt.pos.y = pos.y;
						    int										v = (int)LinearInt( 190.0f, 0.0f, pp.age_temp, m_frame, pp.age );
						    pt.p[ 0 ].col.a 						= (byte)v;
						    pt.p[ 1 ].col.a 						= (byte)v;
						    pt.p[ 2 ].col.a 						= (byte)v;
						    pt.p[ 3 ].col.a 						= (byte)v;
					    }
						pt.rot.y += ( frand() / 10.0f );
						if( pp.age > m_frame )
						{
							pp.state 								= 10;
							pp.age_temp 							= pp.age;
						}
						break;
					// Phases 2 to 4 take alpha from age - age_temp. Phase 2 ramps up over 5 frames
					// and ends with a random jump of up to ±5 units in x and y. Phase 3 ramps up
					// over 10 frames, and phase 4 ramps down over 20 frames before moving to state
					// 5. Phases 2 and 3 also drift y upward.
					case 2:
						{
						    float									del = pp.age - pp.age_temp;
						    int										v = (int)LinearInt( 0.0f, 255.0f, 0.0f, 5.0f, del );
						    pt.p[ 0 ].col.a 						= (byte)v;
						    pt.p[ 1 ].col.a 						= (byte)v;
						    pt.p[ 2 ].col.a 						= (byte)v;
						    pt.p[ 3 ].col.a 						= (byte)v;
						    pt.pos.y += frand();
						    if( del > 5.0f )
						    {
						    	pp.state 							= 3;
						    	pp.age_temp 						= pp.age;
						    	pt.pos.x 							+= ( ( frand() * 10.0f ) - 5.0f );
						    	pt.pos.y 							+= ( ( frand() * 10.0f ) - 5.0f );
						    }
						}
						break;
					case 3:
						{
						    float									del = pp.age - pp.age_temp;
						    int										v = (int)LinearInt( 0.0f, 255.0f, 0.0f, 10.0f, del );
						    pt.p[ 0 ].col.a 						= (byte)v;
						    pt.p[ 1 ].col.a 						= (byte)v;
						    pt.p[ 2 ].col.a 						= (byte)v;
						    pt.p[ 3 ].col.a 						= (byte)v;
						    pt.pos.y += frand();
						    if( del > 10.0f )
						    {
						    	pp.state 							= 4;
						    	pp.age_temp 						= pp.age;
						    }
						}
						break;
					case 4:
						{
						    float									del = pp.age - pp.age_temp;
						    int										v = (int)LinearInt( 255.0f, 0.0f, 0.0f, 20.0f, del );
						    pt.p[ 0 ].col.a 						= (byte)v;
						    pt.p[ 1 ].col.a 						= (byte)v;
						    pt.p[ 2 ].col.a 						= (byte)v;
						    pt.p[ 3 ].col.a 						= (byte)v;
						    if( del > 20.0f )
						    {
						    	pp.state 							= 5;
						    	pp.age_temp 						= pp.age;
						    }
						}
						break;
					// Finished sparks are reset only when m_add is set. Otherwise they keep their
					// state and the alpha last written to them.
					default:
						if( m_add != 0)
						{
							ResetPos(c, p.width, p.height);
						}
						break;
					}
				    // Sub particles launch only while the parent is in phase 0. The first idle one
				    // copies the parent's position, rotation, scale and anchor and is marked
				    // active, at most one per call.
				    for( int i = 0; i < m_pBase[ c ].numSub; i++ )
				    {
				        PARAM_T 										subp = (PARAM_T)m_pBase[ c ].pSub[ i ].pParam;
				        if( pp.state != 0 )
				        {
							break;
						}
						if( subp.state == 0 )
						{
							m_pBase[ c ].pSub[ i ].pPtcl.pos.x 				= pt.pos.x;
							m_pBase[ c ].pSub[ i ].pPtcl.pos.y 				= pt.pos.y;
							m_pBase[ c ].pSub[ i ].pPtcl.pos.z 				= pt.pos.z;
							m_pBase[ c ].pSub[ i ].pPtcl.rot.x 				= pt.rot.x;
							m_pBase[ c ].pSub[ i ].pPtcl.rot.y 				= pt.rot.y;
							m_pBase[ c ].pSub[ i ].pPtcl.rot.z 				= pt.rot.z;
							m_pBase[ c ].pSub[ i ].pPtcl.scale.x 			= pt.scale.x;
							m_pBase[ c ].pSub[ i ].pPtcl.scale.y 			= pt.scale.y;
							m_pBase[ c ].pSub[ i ].pPtcl.scale.z 			= pt.scale.z;
							m_pBase[ c ].pSub[ i ].pPtcl.anchor = pt.anchor;
							subp.state = 1;
							break;
						}
					}
				    // Each active sub particle drifts in y, shrinks by 1 percent per call, and
				    // takes its alpha from LinearInt over 100..0 by its own age. That age rises by
				    // 1 per call, whatever the elapsed frames. Once its age passes 5 it goes idle
				    // and invisible, so a sub particle lives six calls before it can launch again.
				    for( int i = 0; i < m_pBase[ c ].numSub; i++ )
				    {
				        PARAM_T 										subp = (PARAM_T)m_pBase[ c ].pSub[ i ].pParam;
				        if( subp.state != 0 )
				        {
				            m_pBase[ c ].pSub[ i ].pPtcl.pos.y += ( frand() * 0.5f );
				            m_pBase[ c ].pSub[ i ].pPtcl.scale.x *= 0.99f;
				            m_pBase[ c ].pSub[ i ].pPtcl.scale.y *= 0.99f;
					    	int											v = (byte)LinearInt( 100.0f, 0.0f, 0.0f, 30.0f, subp.age );
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 0 ].col.a = (byte)v;
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 1 ].col.a = (byte)v;
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 2 ].col.a = (byte)v;
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 3 ].col.a = (byte)v;
				            subp.age ++;
							if( subp.age > 5 )
							{
					        	subp.age = 0;
					        	subp.state = 0;
				                m_pBase[ c ].pSub[ i ].pPtcl.p[ 0 ].col.a = 0;
				                m_pBase[ c ].pSub[ i ].pPtcl.p[ 1 ].col.a = 0;
				                m_pBase[ c ].pSub[ i ].pPtcl.p[ 2 ].col.a = 0;
				                m_pBase[ c ].pSub[ i ].pPtcl.p[ 3 ].col.a = 0;
							}
				        }
				    }
				    // Age is advanced after the phase checks, so the thresholds compare against
				    // the age at the start of this call.
				    pp.pos_old = pt.pos;
				    pp.age += (int)fMulti;
				}
			}
		}
		
		public override void Stop(Cs2ParticleBase.STOPPARAM p)
		{
		}
		
		/// <summary>
		/// Restarts slot no as a red spark with a random green share below 50 and alpha 0. It is
		/// placed at x = frand() * 1280 and y = -50, and its path is rebuilt. The first step takes
		/// x from frand() * 0.4 - 0.2 and y from frand() * 0.8 + 0.2 before normalizing, and eight
		/// more steps are jittered around that heading.
		/// </summary>
		private void ResetPos(int no, float tx, float ty)
		{
		    PARAM_T 										pp 					= (PARAM_T)m_pBase[ no ].pParam;
		    Cs2ParticleBase.PARTICLE						pt 					= m_pBase[ no ].pPtcl;
			pt.anchor.x = tx * 0.5f;
			pt.anchor.y = ty * 0.5f;
			pt.scale.x 											= ( 0.01f * frand() ) + m_scale;
			pt.scale.y 											= pt.scale.x;
			pt.scale.z 											= 1.0f;
			int												v					= (int)( rand() % 7 );
			for( int c = 0; c < 4; c++ )
			{
				pt.p[ c ].col.b 									= 10;
				pt.p[ c ].col.g 									= (byte)( rand() % 50 );
				pt.p[ c ].col.r 									= (byte)255;
				pt.p[ c ].col.a 									= (byte)0;
			}
			pt.pos.x 											= (float)( frand() * 1280.0f );
			pt.pos.y 											= -50.0f;
			pt.pos.z 											= (float)( frand() * 100.0f );
			pt.rot.y 											= frand() * (float)Mathf.PI;
			pp.age 												= 0;
			pp.state 											= 0;
			pp.pos_old 											= pt.pos;
			cs2ParticleVector3									posOld = new cs2ParticleVector3();
			posOld.x = pt.pos.x;
			posOld.y = pt.pos.y;
			posOld.z = pt.pos.z;
			pp.spline.reset();
			pp.spline.addSpline(posOld);
			cs2ParticleVector3									posVecChar = posOld;
			posVecChar.x = frand() * 0.4f - 0.2f;
			posVecChar.y = frand() * 0.8f + 0.2f;
			posVecChar.z = 0;
			posVecChar.normalize();
			// Step length is 50 plus (rand() % 500) / 10. For example, a remainder of 230 gives 50
			// + 23 = 73 units.
			posVecChar *= 50 + ( (int)rand() % 500 ) / 10.0f;
			posVecChar += posOld;
			pp.spline.addSpline(posVecChar);
			cs2ParticleVector3									posLast = posVecChar;
			pp.vel.x = posLast.x - posOld.x;
			pp.vel.y = posLast.y - posOld.y;
			pp.vel.z = posLast.z - posOld.z;
			pp.vel.normalize();
			cs2ParticleVector3									vv = new cs2ParticleVector3();
			// Each of the eight steps adds jitter as wide as the spread between vel rotated by -15
			// and by +15 degrees, so the path always holds ten points.
			for (int i = 0; i < 8; ++i)
			{
				float										s = 15;
				
				cs2ParticleVector3 vLeft;
				vLeft.x = pp.vel.x * (float)Math.Cos(Deg2Rad(-s)) - pp.vel.y * (float)Math.Sin(Deg2Rad(-s));
				vLeft.y = pp.vel.x * (float)Math.Sin(Deg2Rad(-s)) + pp.vel.y * (float)Math.Cos(Deg2Rad(-s));
				vLeft.z = 0;
				
				cs2ParticleVector3 vRight;
				vRight.x = pp.vel.x * (float)Math.Cos(Deg2Rad(s)) - pp.vel.y * (float)Math.Sin(Deg2Rad(s));
				vRight.y = pp.vel.x * (float)Math.Sin(Deg2Rad(s)) + pp.vel.y * (float)Math.Cos(Deg2Rad(s));
				vRight.z = 0;
				
				
				float wh = (float)Math.Sqrt(Math.Pow(vRight.x - vLeft.x, 2));
				vv.x = (float)(frand() * wh - wh / 2);
				vv.x += pp.vel.x;
				
				wh = (float)Math.Sqrt(Math.Pow(vRight.y - vLeft.y, 2));
				vv.y = (float)(frand() * wh - wh / 2);
				vv.y += pp.vel.y;
				
				vv.z = 0;
				vv.normalize();
				vv *= 50 + ( (int)rand() % 500) / 10.0f;
				posVecChar = posLast + vv;
				pp.spline.addSpline(posVecChar);
				posOld = posLast;
				posLast = posVecChar;
			}
			
			// The path is built for m_frame frames, the age scale Exec samples it at, with a
			// rounding value of one seventh of its total distance.
			pp.spline.build( m_frame, ( pp.spline.getDistance() / 7.0f ) );
		    // Sub particles restart idle, offset by -40 in x and y and -5 in z, and copy the
		    // parent's colours including its alpha of 0.
		    for( int i = 0; i < m_pBase[ no ].numSub; i++ )
		    {
		    	PARAM_T 									spp 		= (PARAM_T)m_pBase[ no ].pSub[ i ].pParam;
		    	spp.age = 0;
		    	spp.state = 0;
		    	Cs2ParticleBase.PARTICLE					sPtcl = m_pBase[ no ].pSub[ i ].pPtcl;
		    	sPtcl.pos = m_pBase[ no ].pPtcl.pos;
		    	sPtcl.pos.x -= 40;
		    	sPtcl.pos.y -= 40;
		    	sPtcl.pos.z -= 5;
				for( int c = 0; c < 4; c++ )
				{
		    		sPtcl.p[ c ].col.r 			= pt.p[ c ].col.r;
		    		sPtcl.p[ c ].col.g 			= pt.p[ c ].col.g;
		    		sPtcl.p[ c ].col.b 			= pt.p[ c ].col.b;
		    		sPtcl.p[ c ].col.a 			= pt.p[ c ].col.a;
				}
			}
		}
		
		private UnityEngine.Vector2[] tbl_uv = new UnityEngine.Vector2[4] {
			new UnityEngine.Vector2( 0.0f, 0.0f ),
			new UnityEngine.Vector2( 0.5f, 0.0f ),
			new UnityEngine.Vector2( 0.0f, 0.5f ),
			new UnityEngine.Vector2( 0.5f, 0.5f ),
		};
		
		/// <summary>
		/// Init uses this for pre-aged sparks: a random age within m_frame with state still 0. A
		/// spark already past the 90 percent mark leaves phase 0 on its first Exec.
		/// </summary>
		private void InitPos(int no, float tx, float ty)
		{
			ResetPos( no, tx, ty );
			((PARAM_T)m_pBase[ no ].pParam).age = ( (int)( frand() * m_frame ) );
		}
	}
}
