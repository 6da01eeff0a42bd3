/*
 * Animates a set of base sprites that fade in, travel along their own three-point curves while
 * spinning, and then fade out, while spawning smaller trailing sub sprites along the way. Init
 * reads two guide curves, timing and size from the parameter array, then calls ResetPos for every
 * base. ResetPos derives each base's curve from the guide curves and parks that base's subs idle.
 * Exec advances everything by frame minus before. It steps each base's state machine, launches at
 * most one idle sub per base per call while that base travels, and moves, fades and recycles the
 * active subs. Each base and each sub keeps its own PARAM_T holding its age, state and path.
 */
namespace DalraDor.Particle.Cs2Particle {
	public class s_040103 : Cs2ParticleBaseEx {
		/// <summary>
		/// State records handed to Attach, then read back through each base's and each sub's
		/// pParam.
		/// </summary>
		private s_040103.PARAM_T[] m_pParam;

		/// <summary>
		/// Left and right guide curves built in Init; ResetPos samples both at times 0, 50 and 100
		/// to lay out each base's own path.
		/// </summary>
		private cs2ParticleSpline m_bdLeft = new cs2ParticleSpline();
		private cs2ParticleSpline m_bdRight = new cs2ParticleSpline();
		private float m_scale;
		/// <summary>
		/// Frame counts for fade-in, travel and fade-out; Exec compares ages against them to change
		/// state.
		/// </summary>
		private float m_visibleframe;
		private float m_moveframe;
		private float m_outframe;
		private float m_width;
		private float m_height;
		/// <summary>
		/// Cell origins in a 2x2 grid over a 512-pixel atlas, each cell 256/512 = 0.5 wide; bases
		/// use cell 1 and subs use cell 3.
		/// </summary>
		private UnityEngine.Vector2[] tbl_uv = new UnityEngine.Vector2[] {new UnityEngine.Vector2(0.0F, 0.0F), new UnityEngine.Vector2(256F / 512F, 0.0F), new UnityEngine.Vector2(0.0F, 256F / 512F), new UnityEngine.Vector2(256F / 512F, 256F / 512F)};

		public s_040103() {
			this.m_pParam = null;
		}

		~s_040103() {}

		public override void Init(Cs2ParticleBase.INITPARAM p) {
			// The state array is allocated only on the first Init; later Init calls reuse it as it
			// is.
			if(this.m_pParam == null) {
				this.m_pParam = new s_040103.PARAM_T[p.count];
				for(int i = 0; i < p.count; i++) this.m_pParam[i] = new s_040103.PARAM_T();
			}
			// param[0] is passed to Attach together with the base count; if Attach fails, none of
			// the setup below runs.
			if(!this.Attach(p.count, (int) p.param[0], this.m_pParam)) return;
			base.BlendMode = Cs2ParticleBase.BLENDMODE.BM_ADD1;
			// Parameters 1 to 6 are the three control points of the left curve and 7 to 12 those
			// of the right, all at z 0; reset runs before the points are added.
			this.m_bdLeft.reset();
			cs2ParticleVector3 pos;
			pos.x = p.param[1];
			pos.y = p.param[2];
			pos.z = 0.0F;
			this.m_bdLeft.addSpline(pos);
			pos.x = p.param[3];
			pos.y = p.param[4];
			pos.z = 0.0F;
			this.m_bdLeft.addSpline(pos);
			pos.x = p.param[5];
			pos.y = p.param[6];
			pos.z = 0.0F;
			this.m_bdLeft.addSpline(pos);
			// The 100 passed here is the span that ResetPos samples at 0, 50 and 100.
			this.m_bdLeft.build(100.0F, this.m_bdLeft.getDistance() * 1.5F);
			this.m_bdRight.reset();
			pos.x = p.param[7];
			pos.y = p.param[8];
			pos.z = 0.0F;
			this.m_bdRight.addSpline(pos);
			pos.x = p.param[9];
			pos.y = p.param[10];
			pos.z = 0.0F;
			this.m_bdRight.addSpline(pos);
			pos.x = p.param[11];
			pos.y = p.param[12];
			pos.z = 0.0F;
			this.m_bdRight.addSpline(pos);
			this.m_bdRight.build(100.0F, this.m_bdRight.getDistance() * 1.5F);
			// param[13] is a percentage, so 50 gives a scale of 0.5.
			this.m_scale = p.param[13] / 100.0F;
			this.m_visibleframe = p.param[14];
			this.m_moveframe = p.param[15];
			this.m_outframe = p.param[16];
			this.m_width = p.param[17];
			this.m_height = p.param[18];
			if(this.m_pBase != null) {
				for(int i = 0;i<this.m_numBase; i++) this.ResetPos(i, p.width, p.height);
			}
		}

		public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame) {
			if(this.m_pBase == null) return;
			// Frames elapsed since the previous call; every age below advances by this amount,
			// truncated to int.
			float exec_num = (float) (frame - before);
			cs2ParticleVector3 pos;
			for(int i = 0; i < this.m_numBase; i++) {
				s_040103.PARAM_T pall = (s_040103.PARAM_T) this.m_pBase[i].pParam;
				Cs2ParticleBase.PARTICLE pptcl = this.m_pBase[i].pPtcl;
				switch(pall.state) {
				// State 0 fades alpha from 0 at age 0 up to 128 at m_visibleframe, so with
				// m_visibleframe 20, age 10 gives 64. Once age passes m_visibleframe the state
				// switches, and age_temp stores that age so later states can count from it.
				case 0:
					{
						int alpha = (int) this.LinearInt(0.0F, 128.0F, 0.0F, this.m_visibleframe, (float) pall.age);
						pptcl.p[0].col.a = (byte) alpha;
						pptcl.p[1].col.a = (byte) alpha;
						pptcl.p[2].col.a = (byte) alpha;
						pptcl.p[3].col.a = (byte) alpha;
						if(pall.age > this.m_visibleframe) {
							pall.state = 1;
							pall.age_temp = pall.age;
						}
					}
					break;
					
				case 1:
					{
						// age_tmp counts frames since travel began and indexes the base's own
						// curve, which ResetPos built over m_moveframe. The spin pall.rot is added
						// once per call, whatever the elapsed frames.
						int age_tmp = pall.age - pall.age_temp;
						pos = pall.spline.getPosition((float) age_tmp);
						pptcl.pos.x = pos.x;
						pptcl.pos.y = pos.y;
						pptcl.pos.z = pos.z;
						pptcl.rot.z = pptcl.rot.z + pall.rot;
						if(age_tmp > this.m_moveframe) {
							pall.state = 2;
							pall.age_temp = pall.age;
						}
					}
					break;
				case 2:
					{
						// State 2 keeps spinning and fades alpha from 128 to 0 over m_outframe
						// frames, counted from the end of travel; the position stays where travel
						// left it.
						int age_tmp = pall.age - pall.age_temp;

						pptcl.rot.z += pall.rot;
						int alpha = (int) LinearInt(128.0F, 0.0F, 0.0F, m_outframe, age_tmp);
						pptcl.p[0].col.a = (byte) alpha;
						pptcl.p[1].col.a = (byte) alpha;
						pptcl.p[2].col.a = (byte) alpha;
						pptcl.p[3].col.a = (byte) alpha;
						// Passing m_outframe forces alpha to exactly 0 and enters state 3. No case
						// handles state 3, so the base stays hidden and still until ResetPos runs
						// again.
						if(age_tmp > this.m_outframe) {
							pall.state = 3;
							pall.age_temp = pall.age;
							pptcl.p[0].col.a = 0;
							pptcl.p[1].col.a = 0;
							pptcl.p[2].col.a = 0;
							pptcl.p[3].col.a = 0;
						}
					}
					break;
				}
				// While the base travels, the first idle sub found is launched and the break ends
				// the search, so at most one sub starts per base per call.
				for(int k = 0; k < this.m_pBase[i].numSub; k ++) {
					s_040103.PARAM_T spall = (s_040103.PARAM_T) this.m_pBase[i].pSub[k].pParam;
					if(pall.state == 1) {
						if(spall.state == 0) {
							this.m_pBase[i].pSub[k].pPtcl.pos.x = pptcl.pos.x;
							this.m_pBase[i].pSub[k].pPtcl.pos.y = pptcl.pos.y;
							this.m_pBase[i].pSub[k].pPtcl.pos.z = pptcl.pos.z;
							this.m_pBase[i].pSub[k].pPtcl.rot.z = pptcl.rot.z;

							cs2ParticleVector3 sp;
							sp.x = this.m_pBase[i].pSub[k].pPtcl.pos.x;
							sp.y = this.m_pBase[i].pSub[k].pPtcl.pos.y;
							sp.z = this.m_pBase[i].pSub[k].pPtcl.pos.z;
							spall.spline.reset();
							spall.spline.addSpline(sp);
							// dir points from the current position back to last call's position,
							// opposite to travel. If the base has not moved, the curve's step from
							// spall.age to spall.age + 1 is used instead; an idle sub always has
							// age 0, so this is the curve's first step.
							cs2ParticleVector3 dir = pall.pos_old - pptcl.pos; /* 方向ベクトル */
							if(dir.length() < 0.001f) dir = pall.spline.getPosition(spall.age + 1) - pall.spline.getPosition(spall.age);
							
							dir.normalize();
							// The sub's path starts at the base and adds three points. Each is the
							// base position plus dir turned by a random angle and scaled to a
							// random length: up to ±50° at 10 to 20 units, then ±80° and ±90° at
							// 20 to 40 units. Every offset starts from the base, not from the
							// previous point.
							cs2ParticleMatrix3 mat = new cs2ParticleMatrix3();
							float fRad = this.Deg2Rad((float) 50.0 );
							// frand() * 100 picks a spot from 0 to 100, which LinearInt maps onto
							// -fRad..fRad; a draw of 0.75 gives +25°.
							fRad = this.LinearInt(-fRad, fRad, (float) 0.0, (float) 100.0, this.frand() * 100.0f);
							
							mat.identity();
							mat.RotateZ( fRad );
							cs2ParticleVector3 svec;
							mat.transform( dir, out svec );
							svec.normalize();
							
							float scalar = 10.0F;
							/* ランダムでブレさせる。0＝scalar　〜　1＝２倍scalar */
							float rdam = scalar + this.frand() * scalar;
							svec *= rdam;

							sp = svec;
							sp = sp + pptcl.pos;
							spall.spline.addSpline(sp);
							//スプラインの方向ベクトルから回転させる角度をラジアン角で指定する
							fRad = this.Deg2Rad((float) 80.0 );
							fRad = this.LinearInt(-fRad, fRad, (float) 0.0, (float) 100.0, this.frand() * 100.0f);
							
							//回転行列算出して回転ベクトルを求める
							mat.identity();
							mat.RotateZ( fRad );
							mat.transform( dir, out svec );
							svec.normalize();
							
							//移動量が大きすぎると毛細血管が先端で動くとおかしいのでスカラーを利用して移動量を決める
							scalar = 20.0F;
							//ランダム演算
							rdam = scalar + this.frand() * scalar;
							//適当にずらす
							svec *= rdam;
							sp = svec;
							sp = sp + pptcl.pos;
							spall.spline.addSpline(sp);

							//スプラインの方向ベクトルから回転させる角度をラジアン角で指定する
							fRad = this.Deg2Rad((float) 90.0 );
							fRad = this.LinearInt(-fRad, fRad, (float) 0.0, (float) 100.0, this.frand() * 100.0f);

							//回転行列算出して回転ベクトルを求める
							mat.identity();
							mat.RotateZ( fRad );
							mat.transform( dir, out svec );
							svec.normalize();
							scalar = 20.0F;
							//ランダム演算
							rdam = scalar + this.frand() * scalar;
							//適当にずらす
							svec *= rdam;

							sp = svec;
							sp = sp + pptcl.pos;
							spall.spline.addSpline(sp);
							// The sub's path is built over numSub, the same count that ends the
							// sub's life below.
							spall.spline.build(this.m_pBase[i].numSub, spall.spline.getDistance() / 10.0F);
							// The sub takes the base's anchor and 0.4 times its scale, so a base
							// scale of 0.5 gives 0.2.
							this.m_pBase[i].pSub[k].pPtcl.anchor = pptcl.anchor;
							this.m_pBase[i].pSub[k].pPtcl.scale = pptcl.scale;
							this.m_pBase[i].pSub[k].pPtcl.scale.x *= 0.4F;
							this.m_pBase[i].pSub[k].pPtcl.scale.y *= 0.4F;

							// Each launch also re-rolls the base's own spin to a random value from
							// -π/2 to π/2 radians per call.
							pall.rot = this.frand() * 3.1415926535F - 3.1415926535F / 2.0F;							
							spall.state = 1;
							break;
						}
					}
				}
				// Active subs shrink by 0.1% per call, follow their path at their age, and fade
				// from 90 to 0 over numSub frames; with numSub 8, age 4 gives 45. Once age reaches
				// numSub, the sub goes idle with alpha 0, so a later launch can reuse it.
				for(int k = 0; k < this.m_pBase[i].numSub; k ++) {
					s_040103.PARAM_T spall = (s_040103.PARAM_T) this.m_pBase[i].pSub[k].pParam;
					if(spall.state != 0) {
						this.m_pBase[i].pSub[k].pPtcl.scale.x *= 0.999F;
						this.m_pBase[i].pSub[k].pPtcl.scale.y *= 0.999F;
						cs2ParticleVector3 spos = spall.spline.getPosition((float) spall.age);
						this.m_pBase[i].pSub[k].pPtcl.pos.x = spos.x;
						this.m_pBase[i].pSub[k].pPtcl.pos.y = spos.y;
						this.m_pBase[i].pSub[k].pPtcl.pos.z = spos.z;
						this.m_pBase[i].pSub[k].pPtcl.rot.z += spall.rot;
						int alpha = (int) this.LinearInt(90.0F, 0.0F, 0.0F, this.m_pBase[i].numSub, (float) spall.age);
						this.m_pBase[i].pSub[k].pPtcl.p[0].col.a = (byte) alpha;
						this.m_pBase[i].pSub[k].pPtcl.p[1].col.a = (byte) alpha;
						this.m_pBase[i].pSub[k].pPtcl.p[2].col.a = (byte) alpha;
						this.m_pBase[i].pSub[k].pPtcl.p[3].col.a = (byte) alpha;
						spall.age += (int) exec_num;
						if(spall.age >= this.m_pBase[i].numSub) {
							spall.age = 0;
							spall.state = 0;
							this.m_pBase[i].pSub[k].pPtcl.p[0].col.a = 0;
							this.m_pBase[i].pSub[k].pPtcl.p[1].col.a = 0;
							this.m_pBase[i].pSub[k].pPtcl.p[2].col.a = 0;
							this.m_pBase[i].pSub[k].pPtcl.p[3].col.a = 0;
						}
					}
				}

				// pos_old keeps this call's position so the next launch can aim dir opposite to
				// the motion.
				pall.age += (int) exec_num;
				pall.pos_old.x = pptcl.pos.x;
				pall.pos_old.y = pptcl.pos.y;
				pall.pos_old.z = pptcl.pos.z;
			}
		}

		public override void Stop(Cs2ParticleBase.STOPPARAM p) {
			/* there is nothing to do */
		}

		/// <summary>
		/// Puts base no back at its start: it sets the quad's texture, scale and alpha, builds the
		/// travel path, and parks the base's subs idle at its position.
		/// </summary>
		private void ResetPos(int no, float tx, float ty) {
			s_040103.PARAM_T pall = (s_040103.PARAM_T) this.m_pBase[no].pParam;
			Cs2ParticleBase.PARTICLE pptcl = this.m_pBase[no].pPtcl;
			pptcl.anchor.x = tx * 0.5F;
			pptcl.anchor.y = ty * 0.5F;
			int pat = 1;
			// Cell 1 starts at (0.5, 0); the other corners add the 0.5 cell size, so the quad
			// covers u 0.5 to 1 and v 0 to 0.5.
			pptcl.p[0].tx.x = this.tbl_uv[pat].x;
			pptcl.p[0].tx.y = this.tbl_uv[pat].y;
			pptcl.p[1].tx.x = this.tbl_uv[pat].x + 256F / 512F;
			pptcl.p[1].tx.y = this.tbl_uv[pat].y;
			pptcl.p[2].tx.x = this.tbl_uv[pat].x;
			pptcl.p[2].tx.y = this.tbl_uv[pat].y + 256F / 512F;
			pptcl.p[3].tx.x = this.tbl_uv[pat].x + 256F / 512F;
			pptcl.p[3].tx.y = this.tbl_uv[pat].y + 256F / 512F;
			pptcl.scale.x = this.m_scale;
			pptcl.scale.y = pptcl.scale.x;
			pptcl.scale.z = 1.0F;
			// On the first Exec, the state 0 fade overwrites this alpha, starting from 0 at age 0.
			pptcl.p[0].col.a = 128;
			pptcl.p[1].col.a = 128;
			pptcl.p[2].col.a = 128;
			pptcl.p[3].col.a = 128;
			pall.spline.reset();
			cs2ParticleVector3 left;
			cs2ParticleVector3 right;
			cs2ParticleVector3 output;
			float time = 0.0F;
			left = this.m_bdLeft.getPosition(time);
			right = this.m_bdRight.getPosition(time);
			// Each path point is left plus (left − right) × no / m_numBase at that time. With
			// m_numBase 4, no 2, left x 0 and right x 40, x is 0 + (−40) / 4 × 2 = −20; base 0
			// therefore lies on the left curve.
			output.x = left.x + (left.x - right.x) / this.m_numBase * no;
			output.y = left.y + (left.y - right.y) / this.m_numBase * no;
			output.z = 0.0F;
			pall.spline.addSpline(output);
			pptcl.pos.x = output.x;
			pptcl.pos.y = output.y;
			pptcl.pos.z = 0.0F;
			time = 50.0F;
			left = this.m_bdLeft.getPosition(time);
			right = this.m_bdRight.getPosition(time);
			output.x = left.x + (left.x - right.x) / this.m_numBase * no;
			output.y = left.y + (left.y - right.y) / this.m_numBase * no;
			output.z = 0.0F;
			pall.spline.addSpline(output);
			time = 100.0F;
			left = this.m_bdLeft.getPosition(time);
			right = this.m_bdRight.getPosition(time);
			output.x = left.x + (left.x - right.x) / this.m_numBase * no;
			output.y = left.y + (left.y - right.y) / this.m_numBase * no;
			output.z = 0.0F;
			pall.spline.addSpline(output);
			// Built over m_moveframe because state 1 indexes this path by the frames since travel
			// began.
			pall.spline.build(this.m_moveframe, pall.spline.getDistance() / 2.0F);
			pall.age = 0;
			pall.state = 0;
			pall.pos_old.x = pptcl.pos.x;
			pall.pos_old.y = pptcl.pos.y;
			pall.pos_old.z = pptcl.pos.z;
			pall.rot = this.frand() * 3.1415926535F - 3.1415926535F / 2.0F;
			// Subs start idle and invisible at the base position, with the base's corner colours
			// and atlas cell 3, which spans (0.5, 0.5) to (1, 1).
			for(int i= 0; i < this.m_pBase[no].numSub; i++) {
				s_040103.PARAM_T spll = (s_040103.PARAM_T) this.m_pBase[no].pSub[i].pParam;
				spll.age = 0;
				spll.state = 0;
				this.m_pBase[no].pSub[i].pPtcl.pos = this.m_pBase[no].pPtcl.pos;
				for(int c = 0; c < 4; c++) {
					this.m_pBase[no].pSub[i].pPtcl.p[c].col.r = pptcl.p[c].col.r;
					this.m_pBase[no].pSub[i].pPtcl.p[c].col.g = pptcl.p[c].col.g;
					this.m_pBase[no].pSub[i].pPtcl.p[c].col.b = pptcl.p[c].col.b;
					this.m_pBase[no].pSub[i].pPtcl.p[c].col.a = 0;
					this.m_pBase[no].pSub[i].pPtcl.anchor.x = tx * 0.5F;
					this.m_pBase[no].pSub[i].pPtcl.anchor.y = ty * 0.5F;
					int spat = 3;
					this.m_pBase[no].pSub[i].pPtcl.p[0].tx.x = this.tbl_uv[spat].x;
					this.m_pBase[no].pSub[i].pPtcl.p[0].tx.y = this.tbl_uv[spat].y;
					this.m_pBase[no].pSub[i].pPtcl.p[1].tx.x = this.tbl_uv[spat].x + 0.5F;
					this.m_pBase[no].pSub[i].pPtcl.p[1].tx.y = this.tbl_uv[spat].y;
					this.m_pBase[no].pSub[i].pPtcl.p[2].tx.x = this.tbl_uv[spat].x;
					this.m_pBase[no].pSub[i].pPtcl.p[2].tx.y = this.tbl_uv[spat].y + 0.5F;
					this.m_pBase[no].pSub[i].pPtcl.p[3].tx.x = this.tbl_uv[spat].x + 0.5F;
					this.m_pBase[no].pSub[i].pPtcl.p[3].tx.y = this.tbl_uv[spat].y + 0.5F;
				}
			}
		}

		/// <summary>
		/// State for one base or one sub: age in frames, the age at the last state change, the
		/// state number, the spin added per call, the previous position and the path it follows.
		/// </summary>
		private class PARAM_T {
			public int age = 0;
			public int age_temp = 0;
			public int state = 0;
			public float rot = 0.0F;
			public cs2ParticleVector3 pos_old = new cs2ParticleVector3();
			public cs2ParticleSpline spline = new cs2ParticleSpline();

			public PARAM_T() {}
		}
	}
}
