/*
 * Animates three spinning cubes, each drawn as six textured quads, that glide from a start point
 * toward an end point while their faces fade in, hold, and fade out. Init reads seven parameters
 * per cube into m_parent and places each face's corners from tbl_vertex. Each Exec call first
 * rebuilds a cube's matrix from its accumulated position and angles. It then pushes every corner
 * of that cube's six faces through the matrix, shades each face by its normal, and hides faces
 * turned away from a fixed view point.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.Particle.Cs2Particle {
public class o_150101 : Cs2ParticleBaseEx
{
	/// <summary>
	/// Per-face state, allocated once on the first Init and handed to Attach so that each base
	/// entry's pParam refers to one of these objects.
	/// </summary>
	private PARAM_T[] m_pParam;
	class PARAM_T {
        public int		age;
        public int		age_temp;
        public int		state;
        public cs2ParticleMatrix3 mat = new cs2ParticleMatrix3();
        /// <summary>
        /// Untransformed corners of the face, copied from one tbl_vertex row by ResetPos and
        /// re-transformed on every Exec call.
        /// </summary>
        public cs2ParticleVector3[]	org = new cs2ParticleVector3[4];
    };
	
	/// <summary>
	/// Motion and orientation of one whole cube; all six of its faces take their matrix from
	/// mat_parent.
	/// </summary>
	class BOXPARAM
	{
		public cs2ParticleVector3		pos;
		public cs2ParticleVector3		start;
		public cs2ParticleVector3		end;
		public float					scale;
		public cs2ParticleVector3		rot;
		public float					rot_speed;
		public float					age;
		public int						move_frame;
		public cs2ParticleMatrix3		mat_parent = new cs2ParticleMatrix3();
	}
	/// <summary>
	/// Init and Exec both loop over exactly three entries, so these three cubes need 18 base
	/// entries in all.
	/// </summary>
	private BOXPARAM[] m_parent = new BOXPARAM[3];
	
	public o_150101() {
		m_pParam = null;
		
		for (int i=0; i<m_parent.Length; i++) {
			m_parent[i] = new BOXPARAM();
		}
	}

	~o_150101()
	{
	}

	private Vector2[] tbl_uv = new Vector2[] {
		new Vector2( 0.0f, 0.0f ),new Vector2(0.5f,0.0f),
		new Vector2( 0.0f ,0.5f ),new Vector2(0.5f,0.5f)
	};

	/// <summary>
	/// Six faces of a cube spanning -100..100 on each axis, four corners per row. Exec builds each
	/// face normal from the edges p1-p0 and p2-p0, so the corner order in a row decides which side
	/// counts as front.
	/// </summary>
	private Vector3[ ,] tbl_vertex = new Vector3[,]
	{
		{
			new Vector3(-100f,-100f,100) ,new Vector3(100f,-100f,100) ,
			new Vector3(-100f,100f,100) ,new Vector3(100f,100f,100) 
		},
		{
			new Vector3(-100f,-100f,-100) ,new Vector3(-100f,-100f,100) ,
			new Vector3(-100f,100f,-100) ,new Vector3(-100f,100f,100) 
		},
		{
			new Vector3(100f,-100f,-100) ,new Vector3(-100f,-100f,-100) ,
			new Vector3(100f,100f,-100) ,new Vector3(-100f,100f,-100) 
		},
		{
			new Vector3(100f,-100f,100) ,new Vector3(100f,-100f,-100) ,
			new Vector3(100f,100f,100) ,new Vector3(100f,100f,-100) 
		},
		{
			new Vector3(-100f,-100f,-100) ,new Vector3(100f,-100f,-100) ,
			new Vector3(-100f,-100f,100) ,new Vector3(100f,-100f,100) 
		},
		{
			new Vector3(-100f,100f,100) ,new Vector3(100f,100f,100) ,
			new Vector3(-100f,100f,-100) ,new Vector3(100f,100f,-100) 
		}
	};

	public override void Init (INITPARAM p)
	{
		int i;

		if( m_pParam == null )
		{
			m_pParam = new PARAM_T [p.count];
			for(i=0;i<p.count;i++)
			{
				m_pParam [i] = new PARAM_T ();
			}
		}

		// If Attach fails, the method returns before any cube or face is set up, and m_pBase is
		// left for Exec to check.
		if( ! Attach( p.count , 1 , m_pParam ) ) return;

		for(i=0;i<3;i++)
		{
			// Cube i reads param[7*i] to param[7*i+6]: start x and y, end x and y, scale in
			// thousandths, spin speed in hundredths, and move frames. For example, cube 2 reads
			// param[14]..param[20], so at least 21 values are needed.
			m_parent[i].start.x = p.param[0+7*i];
			m_parent[i].start.y = p.param[1+7*i];
			m_parent[i].start.z = 0;
			m_parent[i].end.x = p.param[2+7*i];
			m_parent[i].end.y = p.param[3+7*i];
			m_parent[i].end.z = 0;
			// Starting tilt of PI/5 about X and a quarter turn about Y; only Y and Z change
			// afterwards.
			m_parent[i].rot.x = 0.62831855f;
			m_parent[i].rot.y = 1.5707964f;
			m_parent[i].rot.z = 0;
			m_parent[i].scale = p.param[4+7*i]/1000;
			m_parent[i].rot_speed = p.param[5+7*i]/100;
			m_parent[i].move_frame = (int)p.param[6+7*i];
			
			m_parent[i].age = 0;
			// The cube starts at its start point and then advances by its own steps in Exec; end
			// only supplies the direction.
			m_parent[i].pos = m_parent[i].start;
		}

		//サブの初期化
		if( m_pBase != null )
		{
			for(i=0;i<m_numBase;i++) ResetPos(i,p.width,p.height );
		}
	}

	public override void Exec ( EXECPARAM p , int before , int frame)
	{
		if (m_pBase == null) return;
		int i , j , k;

		var a = frame - before;
		float x;
		int alpha , bright;
		
		for(i=0;i<3;i++) {
			// r comes from LinearInt with end values PI/2 at age 0 and 0 at move_frame, and sin(r)
			// scales the step taken this call.
			float r = LinearInt(Mathf.PI*0.5f,0,0, m_parent[i].move_frame, m_parent[i].age);
 			float delta_x = sin(r);
			
			cs2ParticleVector3 dir = m_parent[i].end - m_parent[i].start;
			// Normalising and then multiplying by 12 makes the largest step 12 units, whatever the
			// distance from start to end.
			dir.normalize();
			dir*=12;
			
			// The step is applied once per call and is not multiplied by the elapsed frame count
			// a.
			m_parent[i].pos.x += dir.x*delta_x;
			m_parent[i].pos.y += dir.y*delta_x;
			
			// Y spins at twice the rate of Z.
			m_parent[i].rot.y += m_parent[i].rot_speed*2;
			m_parent[i].rot.z += m_parent[i].rot_speed;
			
			// The matrix is rebuilt from identity every call, so only the angles and position
			// accumulate. The steps run in order: scale, rotate X, rotate Y, rotate Z, then
			// translate.
			m_parent[i].mat_parent.identity();
			m_parent[i].mat_parent.Scale( m_parent[i].scale , m_parent[i].scale , m_parent[i].scale );
			m_parent[i].mat_parent.RotateX( m_parent[i].rot.x );
			m_parent[i].mat_parent.RotateY( m_parent[i].rot.y );
			m_parent[i].mat_parent.RotateZ( m_parent[i].rot.z );
			m_parent[i].mat_parent.Translate( m_parent[i].pos );
			
			
			Vector3 normal;
			Vector3 v1,v2;
			cs2ParticleVector3 v_pos;
			// Fixed, unnormalised light direction, used only for face brightness.
			cs2ParticleVector3 cam_in = new cs2ParticleVector3( 1 , 1 , -1 );
			cs2ParticleVector3 target,v,normal_n;
			const int targetx = 640;
			const int targety = 360;
			// Cube i owns base entries 6i..6i+5. Because ResetPos picks the face row with no % 6,
			// entry 6i+f always gets face f.
			for(j=i*6;j<(6+(6*i));j++)
			{
				var pParam = (PARAM_T)m_pBase [j].pParam;
 				var pPart = m_pBase [j].pPtcl;
				
 				switch (pParam.state)
 				{
				// Fade in over the first 5 frames of age.
				case 0:
  				alpha = (int)LinearInt ( 0 , 255 , 0 , 5 , pParam.age );
  				pPart.p[0].col.a = (byte)alpha;
  				pPart.p[1].col.a = (byte)alpha;
  				pPart.p[2].col.a = (byte)alpha;
  				pPart.p[3].col.a = (byte)alpha;

 					if (pParam.age > 5) {
  					pParam.state++;
  					// age_temp records the age at which each state starts, so later states measure
  					// time since they were entered.
  					pParam.age_temp = pParam.age;
				}
 				break;
				// Full alpha is held while the cube is still moving, for move_frame frames after
				// the fade-in.
				case 1:
  				x = pParam.age - pParam.age_temp;
  				alpha = 255;
  				pPart.p[0].col.a = (byte)alpha;
  				pPart.p[1].col.a = (byte)alpha;
  				pPart.p[2].col.a = (byte)alpha;
  				pPart.p[3].col.a = (byte)alpha;
 					if (x > m_parent[i].move_frame) {
  					pParam.state++;
  					pParam.age_temp = pParam.age;
				}
 				break;
				case 2:
  				x = pParam.age - pParam.age_temp;
  				alpha = 255;
  				pPart.p[0].col.a = (byte)alpha;
  				pPart.p[1].col.a = (byte)alpha;
  				pPart.p[2].col.a = (byte)alpha;
  				pPart.p[3].col.a = (byte)alpha;
 					// After moving, the face stays fully visible for 10 more frames.
 					if( x > 10 ){
  					pParam.state++;
  					pParam.age_temp = pParam.age;
 					}
 				break;
				// Fade from 255 down to 10 over 10 frames. Once state reaches 4 no case matches,
				// and alpha keeps its last value.
				case 3:
  				x = pParam.age - pParam.age_temp;
  				alpha = (int)LinearInt (255 , 10 , 0 , 10 , x);
  				pPart.p[0].col.a = (byte)alpha;
  				pPart.p[1].col.a = (byte)alpha;
  				pPart.p[2].col.a = (byte)alpha;
  				pPart.p[3].col.a = (byte)alpha;
  				
 					if( x > 10 ){
  					pParam.state++;
  					pParam.age_temp = pParam.age;
					}
 				break;
 				}

				// 位置の計算

 				pParam.mat.identity();
				// Every face of a cube uses a copy of the same parent matrix, so the six faces
				// move together as one solid.
				pParam.mat *= m_parent[i].mat_parent;
				
				//4頂点
 				for(k=0;k<4;k++)
 				{
   				cs2ParticleVector3 org;
   				org.x = pParam.org[k].x;
   				org.y = pParam.org[k].y;
   				org.z = pParam.org[k].z;
   				pParam.mat.transform( org , out v_pos );
   				pPart.p[k].v.x = v_pos.x;
   				pPart.p[k].v.y = v_pos.y;
  				pPart.p[k].v.z = v_pos.z;
 				}

				// Each face normal is the cross product of its two edges from corner 0, taken in
				// the corner order from tbl_vertex.
				v1 = vec_minus(pPart.p[1].v, pPart.p[0].v);
				v2 = vec_minus(pPart.p[2].v, pPart.p[0].v);
				normal = vec_cross( v1 , v2 );
				
				// v is the direction from the cube's position toward the point (640, 360, 970):
				// (0,0,970) + (640,360,0) - pos.
				v = new cs2ParticleVector3( 0 , 0 , 970 );
 				target = new cs2ParticleVector3( targetx , targety , 0 ) - m_parent[i].pos;
				v += target;
				v.normalize();
 				normal_n.x = normal.x;
 				normal_n.y = normal.y;
  				normal_n.z = normal.z;
  				normal_n.normalize();
				
  				// The LinearInt arguments pair 255 with a dot product of -1 and 60 with +1, and
  				// the same grey is written to all four corners.
  				bright = (int)LinearInt (255 , 60 , -1 , 1 , cam_in.dot(normal_n) );
 				for(k=0;k<4;k++)
  				{
   				pPart.p[k].col.r = (byte)bright;
   				pPart.p[k].col.g = (byte)bright;
   				pPart.p[k].col.b = (byte)bright;
  				}

  				//裏面だったら表示しない
				normal = VecNormalize(normal);
  				// This check runs after the state switch and overrides its alpha. Because the
  				// switch rewrites alpha on every call, a hidden face reappears once it turns back
  				// toward v.
  				if(0 >= (v.dot(normal)) )
  				{
   				pPart.p[0].col.a = 0;
   				pPart.p[1].col.a = 0;
   				pPart.p[2].col.a = 0;
   				pPart.p[3].col.a = 0;
  				}
   				
				// Age is advanced after it is used, so the first Exec call sees age 0.
				pParam.age += (int)a;
			}

			m_parent[i].age += (int)a;
		}
	}

	public override void Stop ( STOPPARAM p )
	{
	}

	//--------------------------------------
	private void ResetPos ( int no , float tx , float ty )
	{
		// With an identity matrix the initial corners equal the table corners. Faces start white
		// and fully transparent, in state 0.
		var pParam = (PARAM_T)m_pBase [no].pParam;
		var pPart = m_pBase [no].pPtcl;

		int i;
 		for(i=0;i<4;i++)
 		{
  		pPart.p[i].col.r = 255;
  		pPart.p[i].col.g = 255;
  		pPart.p[i].col.b = 255;
  		pPart.p[i].col.a = 0;
 		}

 		//行列リセット
 		pParam.mat.identity();
 		for(i=0;i<4;i++)
 		{
  		cs2ParticleVector3 v_pos;
  		int v_no = no % 6;

			pParam.org[i].x = tbl_vertex[v_no,i].x;
			pParam.org[i].y = tbl_vertex[v_no,i].y;
  		pParam.org[i].z = tbl_vertex[v_no,i].z;
  		pParam.mat.transform( pParam.org[i] , out v_pos );
  		pPart.p[i].v.x = v_pos.x;
  		pPart.p[i].v.y = v_pos.y;
  		pPart.p[i].v.z = v_pos.z;
 		}
 	
		pParam.age = 0;
		pParam.state = 0;
	}
};
}
