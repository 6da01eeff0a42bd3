/*
 * Shows one tilted, textured quad per base that fades in over 80 frames, fades out, and then holds
 * its last look. Init reads the position and scale and calls ResetPos for every base. ResetPos
 * fixes the texture cell, a white colour and the quad's untransformed corners. Exec rebuilds each
 * active base's vertices on every call from a fixed tilt, the base's position and its scale. Bases
 * come in one more per call through a counter that every instance of the class shares.
 */
namespace DalraDor.Particle.Cs2Particle {
	public class s_080102 : Cs2ParticleBaseEx {
		private s_080102.PARAM_T[] m_pParam;
		private float m_posx;
		private float m_posy;
		private float m_scale;
		/// <summary>
		/// Origins of 16 cells in a 4x4 grid over a 512-pixel atlas, each 128/512 = 0.25 wide;
		/// ResetPos uses cell 10, at (0.5, 0.5).
		/// </summary>
		private UnityEngine.Vector2[] tbl_uv = new UnityEngine.Vector2[] {new UnityEngine.Vector2(0.0F, 0.0F), new UnityEngine.Vector2(128F / 512F, 0.0F), new UnityEngine.Vector2(256F / 512F, 0.0F), new UnityEngine.Vector2(384F / 512F, 0.0F),
																		  new UnityEngine.Vector2(0.0F, 128F / 512F), new UnityEngine.Vector2(128F / 512F, 128F / 512F), new UnityEngine.Vector2(256F / 512F, 128F / 512F), new UnityEngine.Vector2(384F / 512F, 128F / 512F),
																		  new UnityEngine.Vector2(0.0F, 256F / 512F), new UnityEngine.Vector2(128F / 512F, 256F / 512F), new UnityEngine.Vector2(256F / 512F, 256F / 512F), new UnityEngine.Vector2(384F / 512F, 256F / 512F),
																		  new UnityEngine.Vector2(0.0F, 384F / 512F), new UnityEngine.Vector2(128F / 512F, 384F / 512F), new UnityEngine.Vector2(256F / 512F, 384F / 512F), new UnityEngine.Vector2(384F / 512F, 384F / 512F)};
		/// <summary>
		/// Static, so all instances share it, and Init does not reset it. Exec raises it by one per
		/// call and caps it at m_numBase, so bases start one call apart. Because it starts at 1,
		/// the first call already updates bases 0 and 1 when there are at least two.
		/// </summary>
		private static int num = 1;
		public s_080102() {
			this.m_pParam = null;
		}

		~s_080102() {}

		public override void Init(Cs2ParticleBase.INITPARAM p) {
			if(this.m_pParam == null) {
				this.m_pParam = new s_080102.PARAM_T[p.count];
				for(int i = 0; i < p.count; i++) this.m_pParam[i] = new s_080102.PARAM_T();
			}
			if(!this.Attach(p.count, 1, this.m_pParam)) return;
			base.BlendMode = Cs2ParticleBase.BLENDMODE.BM_ADD1;
			// param[0] and param[1] give the position, and param[2] is a percentage scale, so 150
			// gives 1.5.
			this.m_posx = p.param[0];
			this.m_posy = p.param[1];
			this.m_scale = p.param[2] / 100.0F;
			if(this.m_pBase != null) {
				for(int i = 0;i<this.m_numBase; i++) this.ResetPos(i, p.param, p.width, p.height);
			}
		}

		public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame) {
			if(this.m_pBase == null) return;
			float exec_num = (float) (frame - before);
			num ++;
			if (num > m_numBase){
				num = m_numBase;
			}
			for(int i = 0; i < num; i++) {
				s_080102.PARAM_T pall = (s_080102.PARAM_T) this.m_pBase[i].pParam;
				Cs2ParticleBase.PARTICLE pptcl = this.m_pBase[i].pPtcl;
				switch(pall.state) {
				case 0:
					// Alpha rises from 0 at age 0 to 255 at age 80; age 40 gives 127 after the int
					// cast.
					int alpha1 = (int) this.LinearInt(0.0F, 255.0F, 0.0F, 80.0F, (float) pall.age);
					pptcl.p[0].col.a = (byte) alpha1;
					pptcl.p[1].col.a = (byte) alpha1;
					pptcl.p[2].col.a = (byte) alpha1;
					pptcl.p[3].col.a = (byte) alpha1;
					this.updateMesh = true;
					// The matrix is rebuilt from identity on each call: a fixed tilt of 0.15 rad
					// about X and −0.75 rad about Y, then the position and a uniform scale. Only x
					// and y of each transformed corner are written back.
					pall.mat.identity();
					pall.mat.RotateX((float) 0.15);
					pall.mat.RotateY((float) -0.75);
					pall.mat.Translate(pall.pos);
					pall.mat.Scale(pall.scale, pall.scale, 1.0F);
					for(int c = 0; c < 4; c++) {
						cs2ParticleVector3 in1, out1;
						in1.x = pall.org[c].x;
						in1.y = pall.org[c].y;
						in1.z = pall.org[c].z;
						pall.mat.transform(in1, out out1);
						pptcl.p[c].v.x = out1.x;
						pptcl.p[c].v.y = out1.y;
					}
					// State 1 counts the same age, which is already past 80, so its fade is measured
					// from age 80.
					if(pall.age > 80.0F) pall.state = 1;
					break;
				case 1:
					float Time = (float) (pall.age - 80);
					// Time counts from the end of the fade-in.
					int alpha = (int) this.LinearInt(255.0F, 0.0F, 0.0F, 20.0F, Time);
					pptcl.p[0].col.a = (byte) alpha;
					pptcl.p[1].col.a = (byte) alpha;
					pptcl.p[2].col.a = (byte) alpha;
					pptcl.p[3].col.a = (byte) alpha;
					pall.mat.identity();
					pall.mat.RotateX(0.15F);
					pall.mat.RotateY(-0.75F);
					pall.mat.Translate(pall.pos);
					pall.mat.Scale(pall.scale, pall.scale, 1.0F);
					for(int c = 0; c < 4; c++) {
						cs2ParticleVector3 in1, out1;
						in1.x = pall.org[c].x;
						in1.y = pall.org[c].y;
						in1.z = pall.org[c].z;
						pall.mat.transform(in1, out out1);
						pptcl.p[c].v.x = out1.x;
						pptcl.p[c].v.y = out1.y;
					}
					this.updateMesh = true;
					// Leaving at an age over 120 enters state 2, which no case handles, so the
					// quad keeps its last vertices and alpha.
					if(pall.age > 120.0F) pall.state = 2;
				break;
				}
				pall.pos_old = pptcl.pos;
				pall.age += (int) exec_num;
			}
		}

		public override void Stop(Cs2ParticleBase.STOPPARAM p) {
			/* there is nothing to do */
		}

		/// <summary>
		/// Resets base no: the texture cell, white at alpha 0, and the corners at ±tx/2, ±ty/2
		/// stored in org. The vertices get only a translation here, since Exec applies the tilt and
		/// scale later.
		/// </summary>
		private void ResetPos(int no, float[] p, float tx, float ty) {
			s_080102.PARAM_T pall = (s_080102.PARAM_T) this.m_pBase[no].pParam;
			Cs2ParticleBase.PARTICLE pptcl = this.m_pBase[no].pPtcl;
			int pat = 10;
			// Cell 10 spans u and v from 0.5 to 0.75.
			pptcl.p[0].tx.x = this.tbl_uv[pat].x;
			pptcl.p[0].tx.y = this.tbl_uv[pat].y;
			pptcl.p[1].tx.x = this.tbl_uv[pat].x + 128F / 512F;
			pptcl.p[1].tx.y = this.tbl_uv[pat].y;
			pptcl.p[2].tx.x = this.tbl_uv[pat].x;
			pptcl.p[2].tx.y = this.tbl_uv[pat].y + 128F / 512F;
			pptcl.p[3].tx.x = this.tbl_uv[pat].x + 128F / 512F;
			pptcl.p[3].tx.y = this.tbl_uv[pat].y + 128F / 512F;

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
		/// Per-base state: org holds the four untransformed corners, and mat is reused as scratch
		/// for each rebuild.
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
