/*
 * Scatters particles between two boundary curves and moves each one along its own randomly bent
 * spline, fading it in, holding it, then fading it out over a fixed lifetime. Init reads the
 * curves and timing from the parameter array, attaches one sub particle per particle, and resets
 * every slot through ResetPos or InitPos. Exec then adds the elapsed frames to each particle's age
 * and runs a per-particle state machine. Each sub particle is a larger gray copy that follows the
 * parent's position and takes its alpha from the parent.
 */
using System;
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	public class erase : Cs2ParticleBaseEx
	{
	    /// <summary>
	    /// Each particle and each sub particle has one of these. age counts elapsed frames, state
	    /// selects the Exec phase, age_temp holds the age at which the current phase began, and
	    /// spline is the path that is sampled by age.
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
		public erase()
		{
		    m_pParam 					= null;
		}
		~erase()
		{
		}
		
		private float											m_scale;			// const
		private float											m_length;			// const
		private int												m_visibleframe;		// const
		private int												m_moveframe;		// const
		private int												m_outframe;			// const
		private float											m_round;			// const
		private int												m_init;				// const
		/// <summary>
		/// These are the left and right boundary curves. ResetPos samples both at the same spline
		/// parameter and places each particle inside the box spanned by the two sample points.
		/// </summary>
		private cs2ParticleSpline								m_bdLeft = new cs2ParticleSpline();
		private cs2ParticleSpline								m_bdRight = new cs2ParticleSpline();
		private int												m_num = 0;
		
		/// <summary>
		/// Param 1..6 and 7..12 are three x,y control points for the left and right boundaries.
		/// Param 13 is the scale in percent and 14 the segment length. Param 15..17 are the
		/// fade-in, hold and fade-out frame counts, 18 the rounding value passed to spline builds,
		/// and 19 a flag that starts half the particles mid-life.
		/// </summary>
		public override void Init( Cs2ParticleBase.INITPARAM p )
		{
			// The parameter objects are created only once, so a later Init call keeps the array
			// sized by the first call's p.count.
			if( m_pParam == null )
			{
			    m_pParam 										= new PARAM_T[ p.count ];
				for( int p2 = 0; p2 < p.count; p2++ )
				{
					m_pParam[ p2 ] 								= new PARAM_T();
				}
			}
		    // If Attach fails, nothing else is set up and the particles are not reset.
		    if( false == Attach( p.count, 1, m_pParam ) )
			{
		        return;
			}
		    BlendMode 											= Cs2ParticleBase.BLENDMODE.BM_ADD1;
			
			cs2ParticleVector3									v3;
			m_bdLeft.reset();
			v3.x = p.param[ 1 ];
			v3.y = p.param[ 2 ];
			v3.z = 0.0f;
			m_bdLeft.addSpline( v3 );
			v3.x = p.param[ 3 ];
			v3.y = p.param[ 4 ];
			v3.z = 0.0f;
			m_bdLeft.addSpline( v3 );
			v3.x = p.param[ 5 ];
			v3.y = p.param[ 6 ];
			v3.z = 0.0f;
			m_bdLeft.addSpline( v3 );
			// Both boundaries are built over a parameter range of 100, which matches the frand() *
			// 100 sample that ResetPos takes.
			m_bdLeft.build( 100.0f, p.param[ 18 ] );
			
			m_bdRight.reset();
			v3.x = p.param[ 7 ];
			v3.y = p.param[ 8 ];
			v3.z = 0.0f;
			m_bdRight.addSpline( v3 );
			v3.x = p.param[ 9 ];
			v3.y = p.param[ 10 ];
			v3.z = 0.0f;
			m_bdRight.addSpline( v3 );
			v3.x = p.param[ 11 ];
			v3.y = p.param[ 12 ];
			v3.z = 0.0f;
			m_bdRight.addSpline( v3 );
			m_bdRight.build( 100.0f, 100.0f );
			
		    // Scale is given in percent, so a parameter of 50 gives an m_scale of 0.5.
		    m_scale 											= ( p.param[ 13 ] / 100.0f );
		    m_length 											= p.param[ 14 ];
		    m_visibleframe										= (int)p.param[ 15 ];
		    m_moveframe 										= (int)p.param[ 16 ];
		    m_outframe 											= (int)p.param[ 17 ];
		    m_round 											= p.param[ 18 ];
		    m_init 												= (int)p.param[ 19 ];
		    m_num 												= 1;
			if( null != m_pBase )
			{
				// With the flag set, the first m_numBase / 2 slots start at a random age, so the
				// effect begins already populated. With 10 particles, slots 0..4 go through
				// InitPos and slots 5..9 through ResetPos.
				if( 0 != m_init )
				{
					m_num											= m_numBase / 2;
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
				    m_num 											= 1;
				    for( int c = 0; c < m_numBase; c++ )
				    {
				        ResetPos( c, p.width, p.height );
				    }
				}
			}
		}
		
		/// <summary>
		/// Every attached particle is advanced, not just m_num of them. Position always comes from
		/// the particle's spline at its current age, so motion is tied to age rather than to the
		/// number of calls.
		/// </summary>
		public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
		{
			if(null != m_pBase)
			{
			    // This is the elapsed frame count, and every age grows by it each call, so skipped
			    // frames still advance the timing.
			    float											fMulti = ( frame - before );
				cs2ParticleVector3								pos;
				int												v;
				for( int c = 0; c < m_numBase; c++ )											// 描画可能な数だけ処理
				{
				    PARAM_T 										pp = (PARAM_T)m_pBase[ c ].pParam;
				    Cs2ParticleBase.PARTICLE						pt = m_pBase[ c ].pPtcl;
					switch( pp.state )
					{
					// Phase 0 is the fade-in. Alpha comes from LinearInt over 0..128 against age
					// in 0..m_visibleframe, and the phase ends once age passes m_visibleframe.
					case 0:
					    pos = pp.spline.getPosition(pp.age);
					    pt.pos.x = pos.x;
					    pt.pos.y = pos.y;
					    pt.pos.z = pos.z;
					    v = (int)LinearInt( 0.0f, 128.0f, 0.0f, m_visibleframe, pp.age );
					    pt.p[ 0 ].col.a = (byte)v;
					    pt.p[ 1 ].col.a = (byte)v;
					    pt.p[ 2 ].col.a = (byte)v;
					    pt.p[ 3 ].col.a = (byte)v;
						// A particle that InitPos aged beyond m_visibleframe still starts in this
						// phase. It leaves on its first Exec, because the state moves on by at
						// most one phase per call.
						if( pp.age > m_visibleframe )
						{
					        pp.state = 1;
					        pp.age_temp = pp.age;
						}
						break;
					// Phase 1 keeps whatever alpha phase 0 last wrote and only follows the spline,
					// for m_moveframe frames counted from age_temp.
					case 1:
					    int										ageMove = pp.age - pp.age_temp;
					    pos = pp.spline.getPosition(pp.age);
					    pt.pos.x = pos.x;
					    pt.pos.y = pos.y;
					    pt.pos.z = pos.z;
						if( ageMove > m_moveframe )
						{
					        pp.state = 2;
					        pp.age_temp = pp.age;
						}
						break;
					// Phase 2 fades out over m_outframe frames counted from the end of the hold.
					// Afterwards state 3 matches no case, so the particle keeps its last position
					// and alpha and is not reset.
					case 2:
					    ageMove = pp.age - pp.age_temp;
					    pos = pp.spline.getPosition(pp.age);
					    pt.pos.x = pos.x;
					    pt.pos.y = pos.y;
					    pt.pos.z = pos.z;
					    v = (int)LinearInt( 128.0f, 0.0f, 0.0f, m_outframe, ageMove );
					    pt.p[ 0 ].col.a = (byte)v;
					    pt.p[ 1 ].col.a = (byte)v;
					    pt.p[ 2 ].col.a = (byte)v;
					    pt.p[ 3 ].col.a = (byte)v;
						if( ageMove > m_outframe )
						{
					        pp.state = 3;
					        pp.age_temp = pp.age;
						}
						break;
					}
				    // The first idle sub particle receives the parent's x,y and anchor, 1.2 times
				    // the parent's scale and an alpha of 0, and is then marked active. The break
				    // allows at most one activation per parent per call.
				    for( int i = 0; i < m_pBase[ c ].numSub; i++ )
				    {
				        PARAM_T 									subp = (PARAM_T)m_pBase[ c ].pSub[ i ].pParam;
				        if( subp.state == 0 )
				        {
				            m_pBase[ c ].pSub[ i ].pPtcl.pos.x = pt.pos.x;
				            m_pBase[ c ].pSub[ i ].pPtcl.pos.y = pt.pos.y;
				            m_pBase[ c ].pSub[ i ].pPtcl.anchor = pt.anchor;
				            m_pBase[ c ].pSub[ i ].pPtcl.scale = pt.scale;
				            m_pBase[ c ].pSub[ i ].pPtcl.scale.x *= 1.2f;
				            m_pBase[ c ].pSub[ i ].pPtcl.scale.y *= 1.2f;
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 0 ].col.a = 0;
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 1 ].col.a = 0;
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 2 ].col.a = 0;
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 3 ].col.a = 0;
				            subp.state = 1;
							break;
						}
					}
				    // This loop runs after the activation loop, so a sub particle activated this
				    // call gets its alpha in the same call.
				    for( int i = 0; i < m_pBase[ c ].numSub; i++ )
				    {
				        PARAM_T 									subp = (PARAM_T)m_pBase[ c ].pSub[ i ].pParam;
						// While the parent is fading in or holding, the sub particle tracks the
						// parent's x,y at half its alpha, so a parent alpha of 128 gives 64. z
						// keeps the +10 offset set in ResetPos. In the hold phase the halved value
						// is then replaced by the parent's full alpha.
						if( pp.state <= 1 )
						{
				            m_pBase[ c ].pSub[ i ].pPtcl.pos.x = pt.pos.x;
				            m_pBase[ c ].pSub[ i ].pPtcl.pos.y = pt.pos.y;
						    v = (int)( pt.p[ 0 ].col.a / 2 );
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 0 ].col.a = (byte)v;
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 1 ].col.a = (byte)v;
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 2 ].col.a = (byte)v;
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 3 ].col.a = (byte)v;
				            subp.age ++;
						    if( pp.state == 1 )
						    {
				                m_pBase[ c ].pSub[ i ].pPtcl.p[ 0 ].col.a = pt.p[ 3 ].col.a;
				                m_pBase[ c ].pSub[ i ].pPtcl.p[ 1 ].col.a = pt.p[ 3 ].col.a;
				                m_pBase[ c ].pSub[ i ].pPtcl.p[ 2 ].col.a = pt.p[ 3 ].col.a;
				                m_pBase[ c ].pSub[ i ].pPtcl.p[ 3 ].col.a = pt.p[ 3 ].col.a;
						    }
				        }
						else
						{
				            // From the fade-out onward, the sub particle stops following the
				            // parent and only copies its alpha.
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 0 ].col.a = pt.p[ 3 ].col.a;
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 1 ].col.a = pt.p[ 3 ].col.a;
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 2 ].col.a = pt.p[ 3 ].col.a;
				            m_pBase[ c ].pSub[ i ].pPtcl.p[ 3 ].col.a = pt.p[ 3 ].col.a;
						}
				    }
				    // Age is advanced after all the phase checks, so each threshold compares
				    // against the age the particle had at the start of this call.
				    pp.pos_old = pt.pos;
				    pp.age += (int)fMulti;
				}
			}
		}
		
		public override void Stop(Cs2ParticleBase.STOPPARAM p)
		{
		}
		
		/// <summary>
		/// Restarts slot no. It centres the anchor on tx,ty, picks a random scale and spawn point,
		/// builds a new random path, and resets the sub particles. age and state go back to 0.
		/// </summary>
		private void ResetPos(int no, float tx, float ty)
		{
		    PARAM_T 										pp = (PARAM_T)m_pBase[ no ].pParam;
		    Cs2ParticleBase.PARTICLE						pt = m_pBase[ no ].pPtcl;
			pt.anchor.x 										= tx * 0.5f;
			pt.anchor.y 										= ty * 0.5f;
			// x and y share the same random scale, so the sprite keeps its aspect ratio.
			pt.scale.x 											= ( m_scale * ( frand() ) + m_scale );
			pt.scale.y 											= pt.scale.x;
			pt.scale.z 											= 1.0f;
			for (int c = 0; c < 4; c++)
			{
				pt.p[c].col.r = 255;
				pt.p[c].col.g = 255;
				pt.p[c].col.b = 255;
				pt.p[c].col.a = 0x00;
			}
			// The same ftemp is used on both boundaries, so v1 and v2 are matching points. x and y
			// then take separate random blends between them.
			float										ftemp = frand() * 100.0f;
			cs2ParticleVector3							v1 = m_bdLeft.getPosition(ftemp);
			cs2ParticleVector3							v2 = m_bdRight.getPosition(ftemp);
			pt.pos.x 											= LinearInt( v1.x, v2.x, 0.0f, 100.0f, ( frand() * 100.0f ) );
			pt.pos.y 											= LinearInt( v1.y, v2.y, 0.0f, 100.0f, ( frand() * 100.0f ) );
			pt.pos.z 											= frand() * 50.0f;
			pt.rot.z 											= frand() * (float)Mathf.PI;

			pp.age 												= 0;
			pp.state 											= 0;
			pp.pos_old 											= pt.pos;
			
			// The path starts at the spawn point. The second point lies in a random direction at a
			// randomized multiple of m_length, and that first step also fixes pp.vel as the
			// heading for every later step.
			pp.spline.reset();
			pp.spline.addSpline(new cs2ParticleVector3(pt.pos.x, pt.pos.y, pt.pos.z));
			
			cs2ParticleVector3 posOld = new cs2ParticleVector3();
			posOld.x = pt.pos.x;
			posOld.y = pt.pos.y;
			posOld.z = pt.pos.z;
			cs2ParticleVector3 posVecChar = new cs2ParticleVector3(frand() * 30.0f - 15.0f, frand() * 30.0f-15.0f, 0.0f);
			posVecChar.normalize();
			posVecChar *= m_length + frand() * m_length;
			posVecChar += posOld;
			pp.spline.addSpline(posVecChar);
			
			cs2ParticleVector3 posLast = posVecChar;
			pp.vel.x = posLast.x - posOld.x;
			pp.vel.y = posLast.y - posOld.y;
			pp.vel.z = posLast.z - posOld.z;
			pp.vel.normalize();
			
			cs2ParticleVector3 vv = new cs2ParticleVector3();
			// Adds up to four more points. Each step starts from pp.vel, adds a random sideways
			// jitter as wide as the spread between vel rotated by -20 and by +20 degrees, and has
			// a length of m_length plus a random extra.
			for (int i = 0; i < 4; ++i)
			{
				float										s = 20.0f;
				
				cs2ParticleVector3 vLeft;
				vLeft.x = pp.vel.x * (float)Math.Cos(Deg2Rad(-s)) - pp.vel.y * (float)Math.Sin(Deg2Rad(-s));
				vLeft.y = pp.vel.x * (float)Math.Sin(Deg2Rad(-s)) + pp.vel.y * (float)Math.Cos(Deg2Rad(-s));
				vLeft.z = 0;
				
				cs2ParticleVector3 vRight;
				vRight.x = pp.vel.x * (float)Math.Cos(Deg2Rad(s)) - pp.vel.y * (float)Math.Sin(Deg2Rad(s));
				vRight.y = pp.vel.x * (float)Math.Sin(Deg2Rad(s)) + pp.vel.y * (float)Math.Cos(Deg2Rad(s));
				vRight.z = 0;
				
				// The square root of a square is the absolute difference, and subtracting wh / 2
				// centres the jitter on zero.
				float wh = (float)Math.Sqrt(Math.Pow(vRight.x - vLeft.x, 2));
				vv.x = (float)(frand() * wh - wh / 2);
				vv.x += pp.vel.x;
				
				wh = (float)Math.Sqrt(Math.Pow(vRight.y - vLeft.y, 2));
				vv.y = (float)(frand() * wh - wh / 2);
				vv.y += pp.vel.y;
				
				vv.z = 0;
				vv.normalize();
				vv *= m_length + frand() * m_length;
				posVecChar = posLast + vv;
				pp.spline.addSpline(posVecChar);
				
				posOld = posLast;
				posLast = posVecChar;
				
				posVecChar *= m_length * m_length;
				
				// The path ends early when rand() % 15 is 0. Because the check comes after
				// addSpline, a path holds between 3 and 6 points.
				if ((int)rand() % 15 == 0)
					break;
			}
			
			// The path is built over the full lifetime in frames, which is the same age scale Exec
			// samples it at.
			pp.spline.build(m_visibleframe + m_moveframe + m_outframe, m_round);

		    // Each sub particle restarts idle and gray with alpha 0, 10 units further in z than
		    // its parent. It is textured from the quadrant that starts at tbl_uv[3] and spans 0.5
		    // in u and in v.
		    for( int i = 0; i < m_pBase[ no ].numSub; i++ )
		    {
		    	PARAM_T 									spp 	= (PARAM_T)m_pBase[ no ].pSub[ i ].pParam;
		    	spp.age = 0;
		    	spp.state = 0;
		    	
		    	Cs2ParticleBase.PARTICLE					sPtcl = m_pBase[ no ].pSub[ i ].pPtcl;
		    	sPtcl.pos = pt.pos;
		    	sPtcl.pos.z += 10.0f;
		    	
				sPtcl.p[0].tx.x = tbl_uv[3].x;
				sPtcl.p[0].tx.y = tbl_uv[3].y;
				sPtcl.p[1].tx.x = tbl_uv[3].x + 0.5f;
				sPtcl.p[1].tx.y = tbl_uv[3].y;
				sPtcl.p[2].tx.x = tbl_uv[3].x;
				sPtcl.p[2].tx.y = tbl_uv[3].y + 0.5f;
				sPtcl.p[3].tx.x = tbl_uv[3].x + 0.5f;
				sPtcl.p[3].tx.y = tbl_uv[3].y + 0.5f;
				for (int j = 0; j < 4; ++j)
				{
		    		sPtcl.p[j].col.r = 128;
		    		sPtcl.p[j].col.g = 128;
		    		sPtcl.p[j].col.b = 128;
		    		sPtcl.p[j].col.a = 0;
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
		/// This is ResetPos plus a random age within the whole lifetime. Init uses it so that the
		/// particles start spread across their phases.
		/// </summary>
		private void InitPos(int no, float tx, float ty)
		{
		  ResetPos( no, tx, ty );
		  ((PARAM_T)m_pBase[ no ].pParam).age = (int)( frand() * ( m_visibleframe + m_moveframe + m_outframe ) );
		}
	}
}
