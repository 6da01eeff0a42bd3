/*
 * Sends particles out one at a time from m_pos along randomized spline paths, each fading in,
 * holding and fading out, then starting again on a new path. Init reads parameters and calls
 * ResetPos on every base particle, which builds its path and its randomized phase lengths. Exec
 * randomly raises m_num, the count of particles it updates, and samples each one's spline at its
 * age. Positions are rebuilt every Exec before m_vAdjust is added, so the offset never
 * accumulates.
 */
namespace DalraDor.Particle.Cs2Particle
{
    public class em_note : Cs2ParticleBaseEx
    {
        private cs2ParticleVector3 m_pos;
        private int m_flip;
        private float m_scale;
        private float m_length;
        private int m_chance;
        private int m_create;
        private int m_state0frame;
        private int m_state1frame;
        private int m_state2frame;
        private PARAM_T[] m_pParam;
        private int m_num;
        private float m_halfsize;
        private cs2ParticleVector3 m_vAdjust;
        private cs2ParticleVector3 m_vTemp;
        private cs2ParticleVector3 m_vPlaneBase;

        public em_note()
        {
            m_pParam = null;
        }

        ~em_note() { }

        override public void Init(INITPARAM p)
        {
            if (m_pParam == null)
            {
                m_pParam = new PARAM_T[p.count];
                // Each PARAM_T owns its own spline, created once with the array and reset by
                // ResetPos for every new path.
                for (int i = 0; i < p.count; i++)
                {
                    m_pParam[i] = new PARAM_T();
                    m_pParam[i].spline = new cs2ParticleSpline();
                }
            }
            if (!Attach(p.count, 1, m_pParam))
                return;

            m_pos.x = p.param[1];
            m_pos.y = p.param[2];
            m_pos.z = 0.0f;

            m_flip = (int)p.param[3];

            m_scale = p.param[4] / 100.0f;
            if (m_scale < 0.001f)
                m_scale = 0.001f;

            m_state0frame = (int)p.param[5];
            m_state1frame = (int)p.param[6];
            m_state2frame = (int)p.param[7];

            m_chance = 51; // 出現確率(1〜60) 高いほど出現少ない
            if (m_chance < 1) m_chance = 1;
            if (m_chance > 60) m_chance = 60;

            m_create = 1;   // 1個ずつ生成

            m_num = 1; // 最初は1個出しておく

            // m_halfsize scales both the path length and the value passed to spline build: heights
            // above 256 use 1.0, and 256 or less use 0.5.
            if (p.height > 256)
                m_halfsize = 1.0f;
            else
                m_halfsize = 0.5f;

            m_vPlaneBase.x = p.screen_width / 2.0f;
            m_vPlaneBase.y = p.screen_height / 2.0f;
            m_vPlaneBase.z = 0.0f;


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
                float difframe = frame - before;

                m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
                m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;

                // Each Exec has a 1-in-m_chance roll to extend the updated range by m_create,
                // capped at m_numBase; particles beyond m_num keep the hidden pose ResetPos gave
                // them.
                if ((rand() % m_chance) == 0)
                {
                    m_num += m_create;
                }
                if (m_num > m_numBase)
                {
                    m_num = m_numBase;
                }

                for (int p1 = 0; p1 < m_num; p1++)
                {
                    PARAM_T pParam = (PARAM_T)m_pBase[p1].pParam;
                    Cs2ParticleBase.PARTICLE pPtcl = m_pBase[p1].pPtcl;

                    // Every state samples the spline at the particle's full age, not dif, so the
                    // path runs continuously across all three phases.
                    switch (pParam.state)
                    {
                        case 0:
                            {
                                int dif = pParam.age - pParam.age_temp;

                                //位置
                                m_vTemp = pParam.spline.getPosition(pParam.age);
                                pPtcl.pos.x = m_vTemp.x;
                                pPtcl.pos.y = m_vTemp.y;

                                //透明
                                int num = (int)LinearInt(0.0f, 255.0f, 0.0f, pParam.state0frame, dif);
                                pPtcl.col.a = (byte)num;
                                if (dif > pParam.state0frame)
                                {
                                    pParam.state++;
                                    pParam.age_temp = pParam.age;
                                }
                            }
                            break;
                        case 1:
                            {
                                int dif = pParam.age - pParam.age_temp;

                                //位置
                                m_vTemp = pParam.spline.getPosition(pParam.age);
                                pPtcl.pos.x = m_vTemp.x;
                                pPtcl.pos.y = m_vTemp.y;

                                if (dif > pParam.state1frame)
                                {
                                    pParam.state++;
                                    pParam.age_temp = pParam.age;
                                }
                            }
                            break;
                        case 2:
                            {
                                int dif = pParam.age - pParam.age_temp;

                                //位置
                                m_vTemp = pParam.spline.getPosition(pParam.age);
                                pPtcl.pos.x = m_vTemp.x;
                                pPtcl.pos.y = m_vTemp.y;

                                //透明
                                int num = (int)LinearInt(255.0f, 0.0f, 0.0f, pParam.state2frame, dif);
                                pPtcl.col.a = (byte)num;
                                if (dif > pParam.state2frame)
                                {
                                    // State 10 only marks the end of the cycle; the next Exec
                                    // falls to the default branch.
                                    pParam.state = 10;
                                    pParam.age_temp = pParam.age;
                                }
                            }
                            break;
                        // ResetPos draws a new path and sets age to 0, but the offset and age
                        // increment below still run in this pass, so the new cycle begins at age
                        // difframe.
                        default:
                            ResetPos(p1, p.width, p.height);
                            break;
                    }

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
        /// Re-rolls one particle: quad corners, depth, scale, phase lengths, tilt and a six-point
        /// spline path starting at m_pos, ending hidden in state 0.
        /// </summary>
        private void ResetPos(long no, float tx, float ty)
        {
            PARAM_T p = (PARAM_T)m_pBase[no].pParam;
            Cs2ParticleBase.PARTICLE pPtcl = m_pBase[no].pPtcl;

            // Quad corners are centred on the particle, half of tx and ty each way.
            pPtcl.p[0].v.x = -1 * (tx / 2);
            pPtcl.p[0].v.y = -1 * (ty / 2);
            pPtcl.p[0].v.z = 0;

            pPtcl.p[1].v.x = +1 * (tx / 2);
            pPtcl.p[1].v.y = -1 * (ty / 2);
            pPtcl.p[1].v.z = 0;

            pPtcl.p[2].v.x = -1 * (tx / 2);
            pPtcl.p[2].v.y = +1 * (ty / 2);
            pPtcl.p[2].v.z = 0;

            pPtcl.p[3].v.x = +1 * (tx / 2);
            pPtcl.p[3].v.y = +1 * (ty / 2);
            pPtcl.p[3].v.z = 0;



            pPtcl.pos.x = m_pos.x;
            pPtcl.pos.y = m_pos.y;
            // Depth steps by 0.1 per index, so higher indices get more negative z.
            pPtcl.pos.z = -(no * 0.1f);

            // 0.6*m_scale plus 0.4*m_scale*frand().
            pPtcl.scale.x = m_scale * frand() * 0.4f + m_scale * 0.6f;
            pPtcl.scale.y = pPtcl.scale.x;
            pPtcl.scale.z = 1.0f;

            // Each phase length is half its base value plus frand() times the other half; e.g.
            // m_state0frame 40 with frand() 0.5 gives 20 + 10 = 30.
            p.state0frame = (int)(m_state0frame * frand() * 0.5f + m_state0frame * 0.5f);
            p.state1frame = (int)(m_state1frame * frand() * 0.5f + m_state1frame * 0.5f);
            p.state2frame = (int)(m_state2frame * frand() * 0.5f + m_state2frame * 0.5f);
            p.rot = frand() * 1.0f - 0.5f;
            pPtcl.rot.z = p.rot;

            pPtcl.col.a = 0;

            cs2ParticleVector3 start = m_pos;
            cs2ParticleVector3 end;
            // m_flip 0 aims the first segment along (-1,-1) and any other value along (1,-1),
            // normalized before scaling.
            if (m_flip == 0)
            {
                end.x = -1.0f;
                end.y = -1.0f;
            }
            else
            {
                end.x = 1.0f;
                end.y = -1.0f;
            }

            end.z = 0.0f;
            end.normalize();
            // Shared field recomputed on every reset; e.g. m_scale 1 and m_halfsize 0.5 give 40,
            // and each segment is m_length plus frand()*m_length long.
            m_length = 80.0f * m_scale * m_halfsize;

            p.spline.reset();

            end *= m_length + frand() * m_length;
            end += start;
            cs2ParticleVector3 mid = end;
            p.spline.addSpline(start);
            p.spline.addSpline(mid);

            // vel is the first segment's direction and is not changed in the loop, so each of the
            // four later segments deviates from that first direction rather than from the previous
            // segment.
            p.vel = mid - start;
            p.vel.normalize();

            for (int i = 0; i < 4; i++)
            {
                // Rotating vel by -50 and +50 degrees gives ev1 and ev2, and the gap between their
                // components bounds the jitter. For vel (-0.707, -0.707), ev1 is about (-0.996,
                // 0.087) and ev2 about (0.087, -0.996), so each component shifts by frand()*1.083
                // - 0.54.
                float angle = 50.0f;
                cs2ParticleVector3 ev1;
                ev1.x = p.vel.x * cos(Deg2Rad(-angle)) - p.vel.y * sin(Deg2Rad(-angle));
                ev1.y = p.vel.x * sin(Deg2Rad(-angle)) + p.vel.y * cos(Deg2Rad(-angle));
                ev1.z = 0;

                cs2ParticleVector3 ev2;
                ev2.x = p.vel.x * cos(Deg2Rad(angle)) - p.vel.y * sin(Deg2Rad(angle));
                ev2.y = p.vel.x * sin(Deg2Rad(angle)) + p.vel.y * cos(Deg2Rad(angle));
                ev2.z = 0;

                cs2ParticleVector3 wk;

                float wkdist = sqrt(pow((ev2.x - ev1.x), 2));
                wk.x = frand() * wkdist - wkdist / 2;
                wk.x += p.vel.x;

                wkdist = sqrt(pow((ev2.y - ev1.y), 2));
                wk.y = frand() * wkdist - wkdist / 2;
                wk.y += p.vel.y;

                wk.z = 0;
                wk.normalize();

                wk *= m_length + frand() * m_length;
                end = mid + wk;
                p.spline.addSpline(end);
                start = mid;
                mid = end;
            }
            // build receives the sum of the three randomized phase lengths, the same age span over
            // which Exec samples getPosition.
            p.spline.build((int)p.state0frame + (int)p.state1frame + (int)p.state2frame, 120.0f * m_scale * m_halfsize);

            p.age = 0;
            p.age_temp = 0;
            p.state = 0;
        }


        /// <summary>
        /// Per-particle path and timing; state0frame to state2frame are randomized copies of the
        /// shared phase lengths.
        /// </summary>
        private class PARAM_T
        {
            public int age;
            public int age_temp;
            public int state;
            public float rot;
            public cs2ParticleVector3 vel;
            public cs2ParticleSpline spline;
            public int state0frame;
            public int state1frame;
            public int state2frame;
        }
    }
}
