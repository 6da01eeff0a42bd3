/*
 * Blinks particles fixed at m_pos: each one shows, hides, shows, hides and shows again, with every
 * step lasting its own phase length from p.param. After the last step it stays visible. Init reads
 * position, flip, scale and phase lengths, then calls ResetPos on every base particle. Exec
 * advances each age by the frames elapsed and walks the states in order, rebuilding the position
 * from m_pos before adding m_vAdjust so it follows the attach point without drift.
 */
namespace DalraDor.Particle.Cs2Particle
{
    public class em_notice : Cs2ParticleBaseEx
    {
        private cs2ParticleVector3 m_pos;
        private int m_flip;
        private float m_scale;
        private int m_state0frame;
        private int m_state1frame;
        private int m_state2frame;
        private int m_state3frame;
        private int m_state4frame;
        private int m_state5frame;
        private PARAM_T[] m_pParam;
        private cs2ParticleVector3 m_vAdjust;
        private cs2ParticleVector3 m_vTemp;
        private cs2ParticleVector3 m_vPlaneBase;

        public em_notice() {
            m_pParam = null;
        }

        ~em_notice() { }

        override public void Init(INITPARAM p)
        {
            // The PARAM_T array, with a spline per entry, is created only on the first Init and
            // reused afterwards.
            if (m_pParam == null)
            {
                m_pParam = new PARAM_T[p.count];
                for (int i = 0; i < p.count; i++)
                {
                    m_pParam[i] = new PARAM_T();
                    m_pParam[i].spline = new cs2ParticleSpline();
                }
            }
            if (!Attach(p.count, 1, m_pParam))
                return;

            m_pos.x = p.param[0];
            m_pos.y = p.param[1];
            m_pos.z = 0.0f;

            // m_flip 0 keeps the normal corner layout; any other value mirrors it in ResetPos.
            m_flip = (int)p.param[2];

            // param[3] is a percentage: 80 gives 0.8, and anything under 0.1 percent is raised to
            // 0.001.
            m_scale = p.param[3] / 100.0f;
            if (m_scale < 0.001f)
                m_scale = 0.001f;

            m_state0frame = (int)p.param[4];
            m_state1frame = (int)p.param[5];
            m_state2frame = (int)p.param[6];
            m_state3frame = (int)p.param[7];
            m_state4frame = (int)p.param[8];
            m_state5frame = (int)p.param[9];

            // Screen centre used as the reference for m_vAdjust; e.g. a 960x540 screen gives (480,
            // 270).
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

                // Offset of the attach point from the screen centre, added to each position after
                // the switch.
                m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
                m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;

                for (int p1 = 0; p1 < m_numBase; p1++)
                {
                    PARAM_T pParam = (PARAM_T)m_pBase[p1].pParam;
                    Cs2ParticleBase.PARTICLE pPtcl = m_pBase[p1].pPtcl;

                    // States 0 to 4 alternate alpha 255 and 0, each held for its own phase length.
                    // The strict test means a phase of N frames lasts until dif reaches N+1 at one
                    // frame per call.
                    switch (pParam.state)
                    {
                        case 0:
                            {
                                int dif = pParam.age - pParam.age_temp;

                                //位置
                                pPtcl.pos.x = m_pos.x;
                                pPtcl.pos.y = m_pos.y;

                                //透明
                                pPtcl.col.a = (byte)255;
                                if (dif > m_state0frame)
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
                                pPtcl.pos.x = m_pos.x;
                                pPtcl.pos.y = m_pos.y;

                                //透明
                                pPtcl.col.a = (byte)0;
                                if (dif > m_state1frame)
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
                                pPtcl.pos.x = m_pos.x;
                                pPtcl.pos.y = m_pos.y;

                                //透明
                                pPtcl.col.a = (byte)255;
                                if (dif > m_state2frame)
                                {
                                    pParam.state++;
                                    pParam.age_temp = pParam.age;
                                }
                            }
                            break;
                        case 3:
                            {
                                int dif = pParam.age - pParam.age_temp;

                                //位置
                                pPtcl.pos.x = m_pos.x;
                                pPtcl.pos.y = m_pos.y;

                                //透明
                                pPtcl.col.a = (byte)0;
                                if (dif > m_state3frame)
                                {
                                    pParam.state++;
                                    pParam.age_temp = pParam.age;
                                }
                            }
                            break;
                        case 4:
                            {
                                int dif = pParam.age - pParam.age_temp;

                                //位置
                                pPtcl.pos.x = m_pos.x;
                                pPtcl.pos.y = m_pos.y;

                                //透明
                                pPtcl.col.a = (byte)255;
                                if (dif > m_state4frame)
                                {
                                    pParam.state++;
                                    pParam.age_temp = pParam.age;
                                }
                            }
                            break;
                        // Past state 4 only the position is kept; alpha stays at the 255 written
                        // by state 4, so the particle remains visible.
                        default:
                            {
                                //位置
                                pPtcl.pos.x = m_pos.x;
                                pPtcl.pos.y = m_pos.y;
                            }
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
        /// Sets the corner layout, position, scale and hidden alpha for one particle and restarts
        /// its timing at state 0.
        /// </summary>
        private void ResetPos(long no, float tx, float ty)
        {
            PARAM_T p = (PARAM_T)m_pBase[no].pParam;
            Cs2ParticleBase.PARTICLE pPtcl = m_pBase[no].pPtcl;

            // With m_flip 0 the corners run -x-y, +x-y, -x+y, +x+y. Otherwise every corner's x
            // sign is swapped, mirroring the quad across its vertical centre line, and the stored
            // tilt changes sign.
            if (m_flip == 0)
            {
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

                p.rot = -0.6f;
            }
            else
            {
                pPtcl.p[0].v.x = +1 * (tx / 2);
                pPtcl.p[0].v.y = -1 * (ty / 2);
                pPtcl.p[0].v.z = 0;

                pPtcl.p[1].v.x = -1 * (tx / 2);
                pPtcl.p[1].v.y = -1 * (ty / 2);
                pPtcl.p[1].v.z = 0;

                pPtcl.p[2].v.x = +1 * (tx / 2);
                pPtcl.p[2].v.y = +1 * (ty / 2);
                pPtcl.p[2].v.z = 0;

                pPtcl.p[3].v.x = -1 * (tx / 2);
                pPtcl.p[3].v.y = +1 * (ty / 2);
                pPtcl.p[3].v.z = 0;
                p.rot = 0.6f;
            }
            pPtcl.pos.x = m_pos.x;
            pPtcl.pos.y = m_pos.y;
            pPtcl.pos.z = 0.0f;

            pPtcl.scale.x = m_scale;
            pPtcl.scale.y = m_scale;
            pPtcl.scale.z = 1.0f;
            // Starts hidden; state 0 sets alpha 255 on the first Exec.
            pPtcl.col.a = 0;

            p.age = 0;
            p.age_temp = 0;
            p.state = 0;
        }


        /// <summary>
        /// Per-particle timing; age_temp is the age at which the current state began.
        /// </summary>
        private class PARAM_T
        {
            public int age;
            public int age_temp;
            public int state;
            public float rot;
            public cs2ParticleSpline spline;
        }

    }
}
