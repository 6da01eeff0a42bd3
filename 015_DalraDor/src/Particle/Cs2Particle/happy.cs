/*
 * Bursts sprites out from a fixed point. Each particle starts at (m_posx, m_posy) and takes a
 * random direction whose y stays below 0.5. It jumps ahead along that direction, then moves one
 * fixed step per call while spinning, fading in, holding and fading out. Exec activates one more
 * particle on roughly one call in fifteen. Finished particles restart at the origin unless param 0
 * of the execute parameters is below -9000.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
	public class happy : Cs2ParticleBaseEx
	{
	    /// <summary>
	    /// vel is the per-call step, set in ResetPos from a random direction scaled by m_speed. rot
	    /// is the per-call spin around z.
	    /// </summary>
	    private class PARAM_T																// パーティクル毎の個別情報
	    {
			public int											age = 0;
			public int											age_temp = 0;
			public int											state = 0;
			public Vector3										vel;
			public float										rot;
	    }
		
		private PARAM_T[]										m_pParam;			// const
		public happy()
		{
		    m_pParam 										= null;
		}
		~happy()
		{
		}
		
		private int												m_num = 0;
		private float											m_posx;				// const
		private float											m_posy;				// const
		private float											m_scale;			// const
		private float											m_speed;			// const
		private float											m_startframe;		// const
		private float											m_state1frame;		// const
		private float											m_state2frame;		// const
		private float											m_endframe;			// const
		
		private UnityEngine.Vector2[] tbl_uv = new UnityEngine.Vector2[4] {
			new UnityEngine.Vector2( 0.0f, 0.0f ),
			new UnityEngine.Vector2( 0.5f, 0.0f ),
			new UnityEngine.Vector2( 0.0f, 0.5f ),
			new UnityEngine.Vector2( 0.5f, 0.5f ),
		};
		
		/// <summary>
		/// Param 0 and 1 are the emitter position, and 2 and 3 are scale and speed in percent.
		/// Param 4 multiplies the first jump, and 5..7 are the ages that end the fade-in, hold and
		/// fade-out. Every slot is reset but none is active yet.
		/// </summary>
		public override void Init(Cs2ParticleBase.INITPARAM p)
		{
			if( m_pParam == null )
			{
			    m_pParam = new PARAM_T[ p.count ];
				for( int p2 = 0; p2 < p.count; p2++ )
				{
					m_pParam[ p2 ] 								= new PARAM_T();
				}
			}
		    if( false == Attach( p.count, 1, m_pParam ) )
			{
		        return;
			}
		    m_posx											= p.param[0];
		    m_posy											= p.param[1];
		    m_scale 										= (p.param[2]/100.0f);
		    m_speed	 										= (p.param[3]/100.0f);
		    m_startframe									= p.param[4];
	        m_state1frame									= p.param[5];
	        m_state2frame									= p.param[6];
		    m_endframe	 									= p.param[7];
			if( null != m_pBase )
			{
			    m_num											= 0;
			    for( int c = 0; c < m_numBase; c++ )
			    {
			        ResetPos( c, p.width, p.height );
			    }
			}
		}
		
		/// <summary>
		/// Phase thresholds are compared with the particle's total age, not with the age since the
		/// phase began, so m_state1frame, m_state2frame and m_endframe should rise in that order.
		/// For example, 10, 40 and 60 give a fade-in to age 10, a hold to 40 and a fade-out to 60.
		/// </summary>
		public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
		{
			float 												fMulti;
		    int													loop	= 0;
			if( p.param[ 0 ] < -9000 )
			{
			    loop											= 1;
			}
			if(null != m_pBase)
			{
			    fMulti 											= ( frame - before );
				// About one call in fifteen activates one more particle, capped at m_numBase.
				if( 0 == ( (int)rand() % 15 ) )
				{
				    m_num++;
				}
				if( m_num > m_numBase )
				{
				    m_num 											= m_numBase;
				}
				for( int c = 0; c < m_num; c++ )											// 描画可能な数だけ処理
				{
				    PARAM_T 										pp = (PARAM_T)m_pBase[ c ].pParam;
				    Cs2ParticleBase.PARTICLE						pt = m_pBase[ c ].pPtcl;
					switch( pp.state )
					{
					// Phase 0 runs for a single call. It moves the particle m_startframe steps
					// along vel, so the burst starts away from the origin, then moves on without
					// touching alpha.
					case 0:
					    {
						    pt.pos.x += pp.vel.x * m_startframe;
						    pt.pos.y += pp.vel.y * m_startframe;
						    pp.state 								= 1;
					    }
						break;
					// Movement is one vel step per call and is not scaled by the elapsed frames,
					// while the fade-in follows age.
					case 1:
					    {
						    int										v = (int)LinearInt( 0.0f, 255.0f, 0.0f, m_state1frame, pp.age );
						    pt.pos.x += pp.vel.x;
						    pt.pos.y += pp.vel.y;
						    pt.pos.z += pp.vel.z;
						    pt.rot.z += pp.rot;
						    pt.p[ 0 ].col.a 						= (byte)v;
						    pt.p[ 1 ].col.a 						= (byte)v;
						    pt.p[ 2 ].col.a 						= (byte)v;
						    pt.p[ 3 ].col.a 						= (byte)v;
					    }
						if( pp.age > m_state1frame )
						{
							pp.state 								= 2;
							pp.age_temp 							= pp.age;
						}
						break;
					case 2:
					    pt.pos.x += pp.vel.x;
					    pt.pos.y += pp.vel.y;
					    pt.pos.z += pp.vel.z;
					    pt.rot.z += pp.rot;
						if( pp.age > m_state2frame )
						{
							pp.state 								= 3;
							pp.age_temp 							= pp.age;
						}
						break;
					case 3:
					    pt.pos.x += pp.vel.x;
					    pt.pos.y += pp.vel.y;
					    pt.pos.z += pp.vel.z;
					    pt.rot.z += pp.rot;
						{
						    int										v = (int)LinearInt( 255.0f, 0.0f, pp.age_temp, m_endframe, pp.age );
						    pt.p[ 0 ].col.a 						= (byte)v;
						    pt.p[ 1 ].col.a 						= (byte)v;
						    pt.p[ 2 ].col.a 						= (byte)v;
						    pt.p[ 3 ].col.a 						= (byte)v;
						}
						// Alpha is zeroed on leaving the fade-out, so the particle stays hidden
						// while it waits in phase 4.
						if( pp.age > m_endframe )
						{
							pp.state 								= 4;
							pp.age_temp 							= pp.age;
						    pt.p[ 0 ].col.a 						= (byte)0;
						    pt.p[ 1 ].col.a 						= (byte)0;
						    pt.p[ 2 ].col.a 						= (byte)0;
						    pt.p[ 3 ].col.a 						= (byte)0;
						}
						break;
					case 4:
						// loop is re-read from the execute parameters on every call. When it is
						// set, finished particles stay hidden in phase 4 instead of restarting.
						if( loop == 0 )
						{
						    ResetPos( c, p.width, p.height );
						}
						break;
					}
				    pp.age += (int)fMulti;
				}
			}
		}
		
		public override void Stop(Cs2ParticleBase.STOPPARAM p)
		{
		}
		
		/// <summary>
		/// Restarts slot no at the emitter with scale m_scale, a random z, no rotation, a pale tint
		/// and alpha 0. Its spin size is frand() * 0.02 + 0.02 with a random sign.
		/// </summary>
		private void ResetPos(int no, float tx, float ty)
		{
		    PARAM_T 										pp 					= (PARAM_T)m_pBase[ no ].pParam;
		    Cs2ParticleBase.PARTICLE						pt 					= m_pBase[ no ].pPtcl;
		    pt.pos 											= m_pBase[ no ].pPtcl.pos;
		    pt.pos.z 										= 0.0f;
			pt.anchor.x 									= tx * 0.5f;
			pt.anchor.y 									= ty * 0.5f;
			pt.scale.x 										= m_scale;
			pt.scale.y 										= pt.scale.x;
			pt.scale.z 										= 1.0f;
			pt.pos.x 										= m_posx;
			pt.pos.y 										= m_posy;
			pt.pos.z 										= frand() * 50.0f;
			pt.rot.x 										= 0.0f;
			pt.rot.y 										= 0.0f;
			pt.rot.z 										= 0.0f;
			for( int c = 0; c < 4; c++ )
			{
				pt.p[ c ].col.r 							= (byte)235;
				pt.p[ c ].col.g 							= (byte)255;
				pt.p[ c ].col.b 							= (byte)255;
				pt.p[ c ].col.a 							= (byte)0x00;
			}
			pp.rot 											= ( frand() * 0.02f + 0.02f ) * ( rand() % 2 != 0 ? 1 : -1);
			pp.age 											= 0;
			pp.state 										= 0;
			// Tries up to ten random directions and keeps the first whose dot product with (0,-1)
			// exceeds -0.5, which means its normalized y is below 0.5. If none passes, the tenth
			// direction is kept anyway.
			for( int c = 0; c < 10; c++ )														// はじけ飛ぶ方向決め
			{
				pp.vel.x 									= ( frand() - 0.5f );
				pp.vel.y 									= ( frand() - 0.5f );
				pp.vel.z 									= 0.0f;
				pp.vel 										= VecNormalize( pp.vel );
				cs2ParticleVector3								v = new cs2ParticleVector3();
				v.x = 0;
				v.y = -1;
				v.z = 0;
				if( v.dot(pp.vel) > ( -0.5f ) )
				{
					break;
				}
			}
		    // Only x and y are scaled. z is 0, so the particle keeps its spawn depth.
		    pp.vel.x 										*= m_speed;
		    pp.vel.y 										*= m_speed;
		}
	}
}
