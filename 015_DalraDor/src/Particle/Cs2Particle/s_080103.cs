/*
 * Draws quads at one position that fade in, each spinning about its own axis at a speed and
 * direction set by its index, under a fixed tilt. Init reads the position, scale, peak alpha, tilt
 * angles, spin speed and fade-in length. It then sets z shifts for indices 0 to 3 and calls
 * ResetPos for every base. Exec rebuilds each quad's vertices on every call from its scale, the
 * tilt, its spin and its position. A base in any state other than 0 is reset instead of drawn.
 */
namespace DalraDor.Particle.Cs2Particle {
	public class s_080103 : Cs2ParticleBaseEx {
		private s_080103.PARAM_T[] m_pParam;
		private float m_posx;
		private float m_posy;
		private float m_scale;
		private float m_alpha;
		private float m_rotx;
		private float m_roty;
		private float m_rot_speed;
		private float m_visibleframe;
		private UnityEngine.Vector2[] tbl_uv = new UnityEngine.Vector2[] {new UnityEngine.Vector2(0.0F, 0.0F), new UnityEngine.Vector2(256F / 512F, 0.0F),
																		  new UnityEngine.Vector2(0.0F, 256F / 512F), new UnityEngine.Vector2(256F / 512F, 256F / 512F)};

		public s_080103() {
			this.m_pParam = null;
		}

		~s_080103() {}

		public override void Init(Cs2ParticleBase.INITPARAM p) {
			if(this.m_pParam == null) {
				this.m_pParam = new s_080103.PARAM_T[p.count];
				for(int i = 0; i < p.count; i++) this.m_pParam[i] = new s_080103.PARAM_T();
			}
			if(!this.Attach(p.count, 1, this.m_pParam)) return;
			base.BlendMode = Cs2ParticleBase.BLENDMODE.BM_ADD1;
			// Parameters: 0 and 1 are the position, 2 the scale as a percentage, 3 the peak alpha,
			// 4 and 5 the tilt in degrees, 6 the spin speed in hundredths of a radian per call,
			// and 7 the fade-in frames.
			this.m_posx = p.param[0];
			this.m_posy = p.param[1];
			this.m_scale = p.param[2] / 100.0F;
			this.m_alpha = p.param[3];
			this.m_rotx = this.Deg2Rad(p.param[4]);
			this.m_roty = this.Deg2Rad(p.param[5]);
			this.m_rot_speed = p.param[6] / 100.0F;
			this.m_visibleframe = p.param[7];
			// Indices 0 to 3 each get a different z shift.
			this.SetZShift(0, 0.06F);
			this.SetZShift(1, 0.04F);
			this.SetZShift(2, 0.05F);
			this.SetZShift(3, 0.03F);
			if(this.m_pBase != null) {
				for(int i = 0;i<this.m_numBase; i++) this.ResetPos(i, p.width, p.height);
			}
		}

		public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame) {
			if(this.m_pBase == null) return;
			float exec_num = (float) (frame - before);
			cs2ParticleVector3 org;
			for(int i = 0; i < this.m_numBase; i++) {
				s_080103.PARAM_T pall = (s_080103.PARAM_T) this.m_pBase[i].pParam;
				Cs2ParticleBase.PARTICLE pptcl = this.m_pBase[i].pPtcl;
				if(pall.state == 0) {
					// Alpha rises from 0 at age 0 to m_alpha at m_visibleframe; with m_alpha 200
					// and m_visibleframe 40, age 10 gives 50.
					int alpha = (int) this.LinearInt(0.0F, this.m_alpha, 0.0F, this.m_visibleframe, (float) pall.age);
					pptcl.p[0].col.a = (byte) alpha;
					pptcl.p[1].col.a = (byte) alpha;
					pptcl.p[2].col.a = (byte) alpha;
					pptcl.p[3].col.a = (byte) alpha;
					// Bases 0 and 2 spin twice as fast as 1 and 3; 0 and 1 turn one way and 2 and
					// 3 the other. With param 6 at 5, base 0 turns 0.1 rad per call. Bases from 4
					// up do not spin.
					switch(i) {
					case 0: pall.rot += this.m_rot_speed * 2.0F; break;
					case 1: pall.rot += this.m_rot_speed; break;
					case 2: pall.rot -= this.m_rot_speed * 2.0F; break;
					case 3: pall.rot -= this.m_rot_speed; break;
					}
					// Passing ±2π wraps rot by one turn, which keeps it bounded as long as each
					// step is under one turn.
					if(pall.rot > 6.2831855F) pall.rot -= (2.0F * 3.1415927F);

					if(pall.rot < -6.2831855F) pall.rot += (2.0F * 3.1415927F);
					// Composed in this fixed order from identity on each call and applied to the
					// stored corners; only x and y are written back.
					pall.mat.identity();
					pall.mat.Scale(pall.scale, pall.scale, 1.0F);
					pall.mat.RotateX(this.m_rotx);
					pall.mat.RotateY(this.m_roty);
					pall.mat.RotateZ(pall.rot);
					pall.mat.Translate(pall.pos);
					for(int j = 0; j < 4; j++) {
						cs2ParticleVector3 out1;
						org.x = pall.org[j].x;
						org.y = pall.org[j].y;
						org.z = pall.org[j].z;
						pall.mat.transform(org, out out1);
						pptcl.p[j].v.x = out1.x;
						pptcl.p[j].v.y = out1.y;
					}
					this.updateMesh = true;
				} else {
					this.ResetPos(i, p.width, p.height);
				}
				pall.pos_old = pptcl.pos;
				pall.age += (int) exec_num;
			}
		}

		public override void Stop(Cs2ParticleBase.STOPPARAM p) {
			/* there is nothing to do */
		}

		/// <summary>
		/// Base no gets atlas cell no for 0 to 3 and cell 0 from 4 up. Each cell is 256/512 = 0.5
		/// wide, so base 3 covers (0.5, 0.5) to (1, 1).
		/// </summary>
		private void ResetPos(int no, float tx, float ty) {
			s_080103.PARAM_T pall = (s_080103.PARAM_T) this.m_pBase[no].pParam;
			Cs2ParticleBase.PARTICLE pptcl = this.m_pBase[no].pPtcl;
			int pat = no;
			if(no >= 4) pat = 0;
			float p = 256F / 512F;
			pptcl.p[0].tx.x = this.tbl_uv[pat].x;
			pptcl.p[0].tx.y = this.tbl_uv[pat].y;
			pptcl.p[1].tx.x = this.tbl_uv[pat].x + p;
			pptcl.p[1].tx.y = this.tbl_uv[pat].y;
			pptcl.p[2].tx.x = this.tbl_uv[pat].x;
			pptcl.p[2].tx.y = this.tbl_uv[pat].y + p;
			pptcl.p[3].tx.x = this.tbl_uv[pat].x + p;
			pptcl.p[3].tx.y = this.tbl_uv[pat].y + p;
			for(int i = 0; i < 4; i++) {
				pptcl.p[i].col.r = 255;
				pptcl.p[i].col.g = 255;
				pptcl.p[i].col.b = 255;
				pptcl.p[i].col.a = 0;
			}
			pall.mat.identity();
			pall.pos.x = this.m_posx;
			pall.pos.y = this.m_posy;
			pall.pos.z = 0.0F;
			pall.mat.Translate(pall.pos);
			// Corners sit at ±tx/2, ±ty/2 in org; here they are only translated to the position,
			// and Exec adds the scale, tilt and spin.
			for(int i = 0; i < 4; i++) {
				switch(i) {
				case 0: pall.org[i].x = -(tx / 2.0F); pall.org[i].y = -(ty / 2.0F); pall.org[i].z = 0.0F; break;
				case 1: pall.org[i].x = +(tx / 2.0F); pall.org[i].y = -(ty / 2.0F); pall.org[i].z = 0.0F; break;
				case 2: pall.org[i].x = -(tx / 2.0F); pall.org[i].y = +(ty / 2.0F); pall.org[i].z = 0.0F; break;
				case 3: pall.org[i].x = +(tx / 2.0F); pall.org[i].y = +(ty / 2.0F); pall.org[i].z = 0.0F; break;
				}
				cs2ParticleVector3 out1;
				pall.mat.transform(pall.org[i], out out1);
				pptcl.p[i].v.x = out1.x;
				pptcl.p[i].v.y = out1.y;
				pptcl.p[i].v.z = out1.z;
			}
			pall.scale = this.m_scale;
			pall.rot = 0.0F;
			pall.age = 0;
			pall.state = 0;
			pall.sub_state = 0;
			pall.pos_old = pptcl.pos;
		}

		/// <summary>
		/// Per-base state: org holds the four untransformed corners, mat is scratch for each
		/// rebuild, and rot is the current spin angle in radians.
		/// </summary>
		private class PARAM_T {
			public int age = 0;
			public int state = 0;
			public int sub_state = 0;
			public UnityEngine.Vector3 pos_old;
			public cs2ParticleVector3 pos = new cs2ParticleVector3();
			public float rot = 0.0F;
			public float scale = 0.0F;
			public cs2ParticleSpline spline = new cs2ParticleSpline();
			public cs2ParticleMatrix3 mat = new cs2ParticleMatrix3();
			public cs2ParticleVector3[] org = new cs2ParticleVector3[4];
			
			public PARAM_T() {}
		}
	}
}
