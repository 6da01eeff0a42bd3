/*
 * Runs a looping pulse on base particles fixed at m_pos, with sub-particles that shoot outward and
 * fade. Each base particle grows from a tenth of its scale while fading in, settles, then repeats
 * a small swell and shrink for as long as Exec runs. Sub-particles launch at random along eased
 * paths and fade out. Init reads the position, scale and phase lengths from p.param, then calls
 * ResetPos on every base particle. Exec then advances every age by the frames elapsed since the
 * previous call, rebuilding positions from m_pos before adding m_vAdjust so the offset never
 * accumulates.
 */
namespace DalraDor.Particle.Cs2Particle
{
    public class em_kyupin : Cs2ParticleBaseEx
    {
        private cs2ParticleVector3 m_pos;
        private float m_scale;
        /// <summary>
        /// Phase lengths in frames, read from param[4] onward; Exec leaves a state on the first
        /// call where the frames spent in it exceed the matching value.
        /// </summary>
        private int m_state0frame;
        private int m_state1frame;
        private int m_state2frame;
        private int m_state3frame;
        private int m_state4frame;
        private int m_state5frame;
        private PARAM_T[] m_pParam;
        private int m_num;
        /// <summary>
        /// Offset of the attach point from the screen centre, recomputed at the start of every Exec
        /// and added to each particle position after that position has been rewritten.
        /// </summary>
        private cs2ParticleVector3 m_vAdjust;
        private cs2ParticleVector3 m_vTemp;
        /// <summary>
        /// Screen centre set in Init; the reference point that m_vAdjust is measured from.
        /// </summary>
        private cs2ParticleVector3 m_vPlaneBase;

        public em_kyupin() {
            m_pParam = null;
        }

        ~em_kyupin() { }

        override public void Init(INITPARAM p)
        {
            // The PARAM_T array is built only on the first Init; later calls reuse it, so its
            // length stays the count given to that first call.
            if (m_pParam == null)
            {
                m_pParam = new PARAM_T[p.count];
                for (int i = 0; i < p.count; i++)
                {
                    m_pParam[i] = new PARAM_T();
                }
            }
            // If Attach fails, Init returns with every field below left as it was.
            if (!Attach(p.count, p.count, m_pParam))
                return;

            m_pos.x = p.param[0];
            m_pos.y = p.param[1];
            m_pos.z = 0.0f;

            // param[3] is a percentage, e.g. 150 gives 1.5; zero or negative input is raised to
            // 0.001 so the scale products below never reach zero.
            m_scale = p.param[3] / 100.0f;
            if (m_scale < 0.001f)
                m_scale = 0.001f;

            m_state0frame = (int)p.param[4];
            m_state1frame = (int)p.param[5];
            m_state2frame = (int)p.param[6];
            m_state3frame = (int)p.param[7];
            m_state4frame = (int)p.param[8];
            m_state5frame = (int)p.param[9];

            // Half the screen size; e.g. a 1280x720 screen gives (640, 360), so an attach point at
            // (700, 360) later yields m_vAdjust (60, 0).
            m_vPlaneBase.x = p.screen_width / 2.0f;
            m_vPlaneBase.y = p.screen_height / 2.0f;
            m_vPlaneBase.z = 0.0f;

            // This must come after m_pos, m_scale and m_state0frame are set, because ResetPos
            // reads all three.
            if (m_pBase != null)
            {
                for (int i = 0; i < m_numBase; i++)
                {
                    ResetPos(i, p.width, p.height);
                }
            }
        }

        override public void Exec(EXECPARAM p, int before, int frame)
        {
            if (m_pBase != null)
            {
                // Frames elapsed since the previous Exec; every age below advances by this amount
                // truncated to int, so a gap of 2 frames moves each age by 2.
                float difframe = frame - before;

                m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
                m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;


                for (int p1 = 0; p1 < m_numBase; p1++)
                {
                    // age counts frames since ResetPos and age_temp is the age at which the
                    // current state began, so dif in each case is the time spent in that state.
                    PARAM_T pParam = (PARAM_T)m_pBase[p1].pParam;
                    Cs2ParticleBase.PARTICLE pPtcl = m_pBase[p1].pPtcl;

                    switch (pParam.state)
                    {
                        // State 0 scales from 0.1 to 1.1 times m_scale and alpha from 0 to 255,
                        // the endpoints handed to LinearInt over m_state0frame. The test is
                        // strict, so at one frame per call with m_state0frame 10 the switch
                        // happens at dif 11.
                        case 0:
                            {
                                int dif = pParam.age - pParam.age_temp;

                                //位置と拡大
                                pPtcl.pos.x = m_pos.x;
                                pPtcl.pos.y = m_pos.y;
                                float progress = LinearInt(m_scale * 0.1f, m_scale * 1.1f, 0.0f, m_state0frame, dif);
                                pPtcl.scale.x = progress;
                                pPtcl.scale.y = progress;

                                //透明
                                int num = (int)LinearInt(0.0f, 255.0f, 0.0f, m_state0frame, dif);
                                pPtcl.col.a = (byte)num;
                                if (dif > m_state0frame)
                                {
                                    // Rotation is cleared as the grow-in ends.
                                    pPtcl.rot.z = 0.0f;
                                    pParam.state++;
                                    pParam.age_temp = pParam.age;
                                }
                            }
                            break;
                        // State 1 shrinks back from the 1.1 overshoot to exactly m_scale.
                        case 1:
                            {
                                int dif = pParam.age - pParam.age_temp;

                                //位置と拡大
                                pPtcl.pos.x = m_pos.x;
                                pPtcl.pos.y = m_pos.y;
                                float progress = LinearInt(m_scale * 1.1f, m_scale, 0.0f, m_state1frame, dif);
                                pPtcl.scale.x = progress;
                                pPtcl.scale.y = progress;

                                if (dif > m_state1frame)
                                {
                                    pParam.state++;
                                    pParam.age_temp = pParam.age;
                                }
                            }
                            break;
                        // State 2 holds position and the last scale for m_state2frame frames;
                        // state 4 also returns here.
                        case 2:
                            {
                                int dif = pParam.age - pParam.age_temp;

                                //位置
                                pPtcl.pos.x = m_pos.x;
                                pPtcl.pos.y = m_pos.y;

                                if (dif > m_state2frame)
                                {
                                    pParam.state++;
                                    pParam.age_temp = pParam.age;
                                }
                            }
                            break;
                        // State 3 swells from m_scale toward 1.05 times m_scale and leaves after
                        // m_state3frame frames.
                        case 3:
                            {
                                int dif = pParam.age - pParam.age_temp;

                                //位置と拡大
                                pPtcl.pos.x = m_pos.x;
                                pPtcl.pos.y = m_pos.y;
                                float progress = LinearInt(m_scale, m_scale * 1.05f, 0.0f, m_state1frame, dif);
                                pPtcl.scale.x = progress;
                                pPtcl.scale.y = progress;

                                if (dif > m_state3frame)
                                {
                                    pParam.state++;
                                    pParam.age_temp = pParam.age;
                                }
                            }
                            break;
                        // State 4 eases from 1.05 times back to m_scale, then jumps to state 2, so
                        // states 2, 3 and 4 cycle for as long as Exec runs.
                        case 4:
                            {
                                int dif = pParam.age - pParam.age_temp;

                                //位置と拡大
                                pPtcl.pos.x = m_pos.x;
                                pPtcl.pos.y = m_pos.y;
                                float progress = LinearInt(m_scale * 1.05f, m_scale, 0.0f, m_state1frame, dif);
                                pPtcl.scale.x = progress;
                                pPtcl.scale.y = progress;

                                if (dif > m_state4frame)
                                {
                                    //態勢を戻して再度プレス状態へ
                                    pParam.state = 2;
                                    pParam.age_temp = pParam.age;
                                }
                            }

                            break;
                        // Any other state only pins the position.
                        default:
                            {
                                //位置
                                pPtcl.pos.x = m_pos.x;
                                pPtcl.pos.y = m_pos.y;
                            }
                            break;
                    }

                    // Each idle sub-particle, in order, gets a 1-in-300 rand() roll; the break
                    // means at most one burst starts per base particle per Exec.
                    for (int i = 0; i < m_pBase[p1].numSub; i++)
                    {
                        PARAM_T ptPParam = (PARAM_T)m_pBase[p1].pSub[i].pParam;
                        if (ptPParam.state == 0)
                        {
                            if (rand() % 300 == 0)
                            {
                                //衝撃波生成
                                ptPParam.vec.x = frand();
                                ptPParam.vec.y = frand();
                                ptPParam.vec.z = 0.0f;
                                ptPParam.vec.normalize();
                                ptPParam.vec.x *= ((rand() % 2 != 0) ? 1 : -1);
                                ptPParam.vec.y *= ((rand() % 2 != 0) ? 1 : -1);

                                // Start is m_pos pushed along vec by 30 plus 30*frand(), times the
                                // base particle's current x scale; the target lies another such
                                // distance further out, so burst size follows the pulse.
                                ptPParam.pos = ptPParam.vec * (30.0f + frand() * 30.0f) * pPtcl.scale.x;
                                ptPParam.pos += m_pos;
                                ptPParam.target = ptPParam.vec * (30.0f + frand() * 30.0f) * pPtcl.scale.x;
                                ptPParam.target += ptPParam.pos;

                                // The sub-particle copies the base anchor and position, which at
                                // this point is still m_pos without m_vAdjust, and starts at a
                                // tenth of m_scale.
                                m_pBase[p1].pSub[i].pPtcl.anchor = pPtcl.anchor;
                                m_pBase[p1].pSub[i].pPtcl.pos = pPtcl.pos;
                                m_pBase[p1].pSub[i].pPtcl.scale.x = m_scale * 0.1f;
                                m_pBase[p1].pSub[i].pPtcl.scale.y = m_pBase[p1].pSub[i].pPtcl.scale.x;
                                ptPParam.state = 1;
                                break;
                            }
                        }
                    }
                    // Active sub-particles, including one just launched above, move from pos to
                    // target and fade from 255 to 0. numSub doubles as their lifetime in frames,
                    // e.g. 20 sub-particles live 20 frames each.
                    for (int i = 0; i < m_pBase[p1].numSub; i++)
                    {
                        PARAM_T ptPParam = (PARAM_T)m_pBase[p1].pSub[i].pParam;
                        if (ptPParam.state != 0)
                        {
                            // Position and alpha are sampled before age advances, so a new burst
                            // is drawn at its start point, fully opaque, on its first frame.
                            cs2ParticleVector3 posA = amove1(ptPParam.pos, ptPParam.target, ptPParam.age, m_pBase[p1].numSub);
                            m_pBase[p1].pSub[i].pPtcl.pos.x = posA.x;
                            m_pBase[p1].pSub[i].pPtcl.pos.y = posA.y;

                            //消滅
                            int num = (int)LinearInt(255.0f, 0.0f, 0.0f, m_pBase[p1].numSub, ptPParam.age);
                            m_pBase[p1].pSub[i].pPtcl.col.a = (byte)num;

                            ptPParam.age += (int)difframe;
                            // Once the lifetime is reached, the sub-particle goes idle and fully
                            // transparent, ready for another roll.
                            if (ptPParam.age >= m_pBase[p1].numSub)
                            {
                                ptPParam.age = 0;
                                ptPParam.state = 0;
                                m_pBase[p1].pSub[i].pPtcl.col.a = 0;
                            }


                            // Added after amove1 has rewritten the position, so the offset never
                            // builds up over frames.
                            m_pBase[p1].pSub[i].pPtcl.pos.x += m_vAdjust.x;
                            m_pBase[p1].pSub[i].pPtcl.pos.y += m_vAdjust.y;
                        }
                    }

                    // The base position was set from m_pos in the switch above, so adding the
                    // offset here is also non-cumulative.
                    pPtcl.pos.x += m_vAdjust.x;
                    pPtcl.pos.y += m_vAdjust.y;

                    pParam.age += (int)difframe;
                }

            }
        }

        override public void Stop(STOPPARAM p)
        {
        }

        /// <summary>
        /// Puts one base particle into the pose state 0 starts from: anchor at half of tx and ty,
        /// position m_pos, scale 0.1*m_scale, alpha 0, and age, age_temp and state at zero.
        /// </summary>
        private void ResetPos(long no, float tx, float ty)
        {
            PARAM_T p = (PARAM_T)m_pBase[no].pParam;
            Cs2ParticleBase.PARTICLE pPtcl = m_pBase[no].pPtcl;


            pPtcl.anchor.x = tx * 0.5f;
            pPtcl.anchor.y = ty * 0.5f;

            pPtcl.pos.x = m_pos.x;
            pPtcl.pos.y = m_pos.y;
            pPtcl.pos.z = 0.0f;

            pPtcl.scale.x = m_scale * 0.1f;
            pPtcl.scale.y = m_scale * 0.1f;
            pPtcl.scale.z = 1.0f;

            // Guards the division; e.g. m_state0frame 30 gives pi/30.
            if (m_state0frame > 0)
            {
                p.rot_delta = (float)System.Math.PI / m_state0frame;
            }
            else {
                p.rot_delta = 0.0f;
            }

            pPtcl.col.a = 0;

            // Sub-particles restart idle and hidden at the base position with the base anchor,
            // waiting for a burst roll.
            for (int t = 0; t < m_pBase[no].numSub; t++)
            {
                PARAM_T ptp = (PARAM_T)m_pBase[no].pSub[t].pParam;

                ptp.age = 0;
                ptp.state = 0;

                m_pBase[no].pSub[t].pPtcl.pos = m_pBase[no].pPtcl.pos;

                m_pBase[no].pSub[t].pPtcl.col.a = 0;
                m_pBase[no].pSub[t].pPtcl.anchor.x = pPtcl.anchor.x;
                m_pBase[no].pSub[t].pPtcl.anchor.y = pPtcl.anchor.y;
            }

            p.age = 0;
            p.age_temp = 0;
            p.state = 0;
        }

        /// <summary>
        /// Moves each axis from start to end along a quarter cosine or sine arc, fast at first and
        /// slowing at the end. frame is clamped to at least 1, and once endframe is not above its
        /// integer part the result is exactly end. For x, r runs from pi/2 to 0, so cos r - cos s
        /// goes from 0 to 1; if LinearInt gives r = pi/4 halfway, start 0 and end 100 put x near
        /// 70.7.
        /// </summary>
        cs2ParticleVector3 amove1(cs2ParticleVector3 start, cs2ParticleVector3 end, float frame, float endframe)
        {
            float wk_frame = frame;

            // Starts as a zero vector, because each axis below is added onto it.
            cs2ParticleVector3 rrc = new cs2ParticleVector3();

            if (frame < 1.0f)
            {
                wk_frame = 1.0f;
            }

            if (endframe <= (int)wk_frame)
            {
                rrc = end;
            }
            else
            {
                float s = (float)System.Math.PI / 2.0f;
                float e = 0.0f;
                float t = end.x - start.x;
                float r = LinearInt(s, e, 0.0f, endframe, wk_frame);

                rrc.x += (cos(r) - cos(s)) * t + start.x;

                // For y, r runs from pi to 3pi/2, and -(sin r - sin pi) also rises from 0 to 1
                // while slowing down.
                s = (float)System.Math.PI;
                e = (float)(System.Math.PI * 3.0) / 2.0f;
                t = end.y - start.y;
                r = LinearInt(s, e, 0.0f, endframe, wk_frame);
                rrc.y += (-((sin(r)) - (sin(s)))) * t + start.y;

                s = (float)System.Math.PI / 2.0f;
                e = 0.0f;
                t = end.z - start.z;
                r = LinearInt(s, e, 0.0f, endframe, wk_frame);
                rrc.z += (cos(r) - cos(s)) * t + start.z;
            }
            return rrc;
        }

        /// <summary>
        /// Same shape as amove1, but each arc starts where the curve is flat, so motion starts slow
        /// and speeds up. For x, r goes from pi to pi/2 and cos r + 1 rises from 0 to 1. For y, r
        /// goes from pi/2 to pi and 1 - sin r rises from 0 to 1.
        /// </summary>
        cs2ParticleVector3 amove2(cs2ParticleVector3 start, cs2ParticleVector3 end, float frame, float endframe)
        {
            float wk_frame = frame;

            cs2ParticleVector3 rrc = new cs2ParticleVector3();

            if (frame < 1.0f)
            {
                wk_frame = 1.0f;
            }

            if (endframe <= (int)wk_frame)
            {
                rrc = end;
            }
            else
            {
                float s = (float)System.Math.PI;
                float e = (float)System.Math.PI / 2.0f;
                float t = end.x - start.x;
                float r = LinearInt(s, e, 0.0f, endframe, wk_frame);

                rrc.x += (cos(r) - cos(s)) * t + start.x;

                s = (float)System.Math.PI / 2.0f;
                e = (float)System.Math.PI;
                t = end.y - start.y;
                r = LinearInt(s, e, 0.0f, endframe, wk_frame);
                rrc.y += (-((sin(r)) - (sin(s)))) * t + start.y;

                s = (float)System.Math.PI;
                e = (float)System.Math.PI / 2.0f;
                t = end.z - start.z;
                r = LinearInt(s, e, 0.0f, endframe, wk_frame);
                rrc.z += (cos(r) - cos(s)) * t + start.z;
            }
            return rrc;
        }

        /// <summary>
        /// Half-period arcs give motion that is slow, then fast, then slow. For x, r goes from pi
        /// to 0, so cos r + 1 rises from 0 to 2; halving each delta t therefore lands exactly on
        /// end.
        /// </summary>
        cs2ParticleVector3 amove3(cs2ParticleVector3 start, cs2ParticleVector3 end, float frame, float endframe)
        {
            float wk_frame = frame;

            cs2ParticleVector3 rrc = new cs2ParticleVector3();

            if (frame < 1.0f)
            {
                wk_frame = 1.0f;
            }

            if (endframe <= (int)wk_frame)
            {
                rrc = end;
            }
            else
            {
                float s = (float)System.Math.PI;
                float e = 0.0f;
                float t = (end.x - start.x) / 2.0f;
                float r = LinearInt(s, e, 0.0f, endframe, wk_frame);

                rrc.x += (cos(r) - cos(s)) * t + start.x;

                s = (float)System.Math.PI / 2.0f;
                e = (float)(System.Math.PI * 3.0) / 2.0f;
                t = (end.y - start.y) / 2.0f;
                r = LinearInt(s, e, 0.0f, endframe, wk_frame);
                rrc.y += (-((sin(r)) - (sin(s)))) * t + start.y;

                s = (float)System.Math.PI;
                e = 0.0f;
                t = (end.z - start.z) / 2.0f;
                r = LinearInt(s, e, 0.0f, endframe, wk_frame);
                rrc.z += (cos(r) - cos(s)) * t + start.z;
            }
            return rrc;
        }

        /// <summary>
        /// Per-particle state shared by base and sub-particles. The base uses age, age_temp, state
        /// and rot_delta; sub-particles use age, state, vec, pos and target.
        /// </summary>
        private class PARAM_T
        {
            public int age;
            public int age_temp;
            public int state;

            public float rot_delta;
            public cs2ParticleVector3 vec;
            public cs2ParticleVector3 pos;
            public cs2ParticleVector3 target;
        }

    }
}
