/*
 * Particle effect in which each particle follows its own spline path. Init reads scale, length,
 * direction and frame-count params, builds an entry spline through three points and resets every
 * particle. ResetPos puts a particle near a random point on that entry spline and gives it a path
 * of three to six points. That path is built over the particle's whole lifetime, so the age in
 * frames indexes it directly. Exec lets more particles in on each call and runs a state machine
 * per particle: MAIN fades in, BLINK flickers, OUT fades out and END stops updating.
 */
using MessagePack;
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
    public class s_080107 : Cs2ParticleBaseEx
    {
        PARAM_T[] m_pParam;

        int m_num;

        float m_scale;
        float m_length;
        float m_vel_x;
        float m_rand_x;
        int m_vel_y;
        float m_rand_y;
        float m_round;
        int m_visibleframe;
        int m_moveframe;
        int m_outframe;

        /// <summary>
        /// Emission path; ResetPos samples it with a rate between 0 and 100.
        /// </summary>
        cs2ParticleSpline m_entry = new cs2ParticleSpline();

        Vector2[] tbl_uv = new Vector2[]
        {
        new Vector2(0.0f, 0.0f ),
        new Vector2(0.5f, 0.0f ),
        new Vector2(0.0f, 0.5f ),
        new Vector2(0.5f, 0.5f ),
        };

        private class PARAM_T
        {
            public int age;
            public int age_temp;
            public int state;
            public Vector3 pos_old;
            public cs2ParticleVector3 vel;
            public float rot;


            public cs2ParticleSpline spline = new cs2ParticleSpline();
        }

        public s_080107()
        {
            m_pParam = null;
        }

        ~s_080107()
        {
        }

        public override void Init(INITPARAM p)
        {
            if (m_pParam == null)
            {
                m_pParam = new PARAM_T[p.count];

                for (int i = 0; i < p.count; i++)
                {
                    m_pParam[i] = new PARAM_T();
                }
            }
            if (!Attach(p.count, 1, m_pParam))
            {
                return;
            }

            BlendMode = BLENDMODE.BM_ADD1;

            m_scale = p.param[6] / 100.0f;
            m_length = p.param[7];
            m_vel_x = p.param[8] / 100.0f;
            m_rand_x = p.param[9] / 100.0f;
            m_vel_y = (int)p.param[10];
            m_rand_y = p.param[11] / 100.0f;
            m_round = p.param[12];

            m_visibleframe = (int)p.param[13];
            m_moveframe = (int)p.param[14];
            m_outframe = (int)p.param[15];

            // Exec adds 10 before each pass, so the active count goes 12, 22, 32 and so on, capped
            // at m_numBase.
            m_num = 2;

            {
                cs2ParticleVector3 point;
                cs2ParticleVector3 origin;

                m_entry.reset();

                // Three control points come from param[0]..param[5]; the distance passed to build
                // runs from the first point to the third.
                point.x = p.param[0]; point.y = p.param[1]; point.z = 0;
                m_entry.addSpline(point);

                point.x = p.param[2]; point.y = p.param[3]; point.z = 0;
                m_entry.addSpline(point);

                point.x = p.param[4]; point.y = p.param[5]; point.z = 0;
                m_entry.addSpline(point);

                origin.x = p.param[0]; origin.y = p.param[1]; origin.z = 0;

                m_entry.build(100.0f, origin.distance(point));
            }

            if (m_pBase != null)
            {
                for (int i = 0; i < m_numBase; i++)
                {
                    ResetPos(i, p.width, p.height);
                }
            }
        }

        public override void Exec(EXECPARAM p, int before, int frame)
        {
            if (m_pBase != null)
            {
                // Age advances by the truncated delta, so a fractional delta adds only its whole
                // part.
                float fDelta = (float)(frame - before);
                
                m_num += 10;
                if (m_num > m_numBase)
                {
                    m_num = m_numBase;
                }

                for (int i = 0; i < m_num; i++)
                {
                    PARAM_T pParam = (PARAM_T)m_pBase[i].pParam;
                    PARTICLE pPtcl = m_pBase[i].pPtcl;

                    switch (pParam.state)
                    {
                        case (int)STATE.MAIN:
                        {
                            cs2ParticleVector3 vec = pParam.spline.getPosition(pParam.age);

                            pPtcl.pos.x = vec.x;
                            pPtcl.pos.y = vec.y;
                            pPtcl.pos.z = vec.z;

                            int visibleAlpha = (int)LinearInt(0.0f, 255.0f, 0, m_visibleframe, pParam.age);
                            pPtcl.p[0].col.a = (byte)(visibleAlpha);
                            pPtcl.p[1].col.a = (byte)(visibleAlpha);
                            pPtcl.p[2].col.a = (byte)(visibleAlpha);
                            pPtcl.p[3].col.a = (byte)(visibleAlpha);

                            pPtcl.rot.z += pParam.rot;

                            // Leaves MAIN once age passes m_visibleframe. BLINK compares the
                            // absolute age with m_moveframe, so if m_moveframe is not above
                            // m_visibleframe, BLINK lasts one frame.
                            if (pParam.age > m_visibleframe)
                            {
                                pParam.state = (int)STATE.BLINK;
                                pParam.age_temp = pParam.age;
                            }
                            break;
                        }
                        case (int)STATE.BLINK:
                        {
                            cs2ParticleVector3 vec = pParam.spline.getPosition(pParam.age);

                            float v = (float)(pParam.age - pParam.age_temp);

                            pPtcl.pos.x = vec.x;
                            pPtcl.pos.y = vec.y;
                            pPtcl.pos.z = vec.z;

                            // Fresh random alpha each frame produces the flicker.
                            int blinkAlpha = rand() % 256;
                            pPtcl.p[0].col.a = (byte)(blinkAlpha);
                            pPtcl.p[1].col.a = (byte)(blinkAlpha);
                            pPtcl.p[2].col.a = (byte)(blinkAlpha);
                            pPtcl.p[3].col.a = (byte)(blinkAlpha);

                            pPtcl.rot.z += pParam.rot;

                            if (pParam.age > m_moveframe)
                            {
                                pParam.state = (int)STATE.OUT;
                                pParam.age_temp = pParam.age;
                            }
                            break;
                        }
                        // Timing here is relative: v counts frames since entering OUT, and after
                        // m_outframe of them the state becomes END, which has no case, so position
                        // and alpha freeze.
                        case (int)STATE.OUT:
                        {
                            cs2ParticleVector3 vec = pParam.spline.getPosition(pParam.age);

                            float v = (float)(pParam.age - pParam.age_temp);

                            pPtcl.pos.x = vec.x;
                            pPtcl.pos.y = vec.y;
                            pPtcl.pos.z = vec.z;

                            pPtcl.rot.z += 0.01f;

                            int outAlpha = (int)LinearInt(190.0f, 0.0f, 0, m_outframe, v);
                            pPtcl.p[0].col.a = (byte)(outAlpha);
                            pPtcl.p[1].col.a = (byte)(outAlpha);
                            pPtcl.p[2].col.a = (byte)(outAlpha);
                            pPtcl.p[3].col.a = (byte)(outAlpha);

                            pPtcl.rot.z += pParam.rot;

                            if (v > m_outframe)
                            {
                                pParam.state = (int)STATE.END;
                                pParam.age_temp = pParam.age;
                            }
                            break;
                        }
                    }

                    // Runs for every active particle in any state, so age keeps growing after END.
                    pParam.pos_old = pPtcl.pos;
                    pParam.age += (int)fDelta;
                }
            }
        }

        public override void Stop(STOPPARAM p)
        {
        }

        void ResetPos(int no, float tx, float ty)
        {
            PARAM_T pParam = (PARAM_T)m_pBase[no].pParam;
            PARTICLE pPtcl = m_pBase[no].pPtcl;

            // Index 3 is (0.5, 0.5), so the quad maps the lower-right quarter of the texture.
            byte UVParam = 3;
            
            pPtcl.p[0].tx.x = tbl_uv[UVParam].x;
            pPtcl.p[0].tx.y = tbl_uv[UVParam].y;

            pPtcl.p[1].tx.x = tbl_uv[UVParam].x + 0.5f;
            pPtcl.p[1].tx.y = tbl_uv[UVParam].y;

            pPtcl.p[2].tx.x = tbl_uv[UVParam].x;
            pPtcl.p[2].tx.y = tbl_uv[UVParam].y + 0.5f;

            pPtcl.p[3].tx.x = tbl_uv[UVParam].x + 0.5f;
            pPtcl.p[3].tx.y = tbl_uv[UVParam].y + 0.5f;
            
            pPtcl.anchor.x = tx * 0.5f;
            pPtcl.anchor.y = ty * 0.5f;

            // Scale falls between m_scale and twice m_scale, the same on x and y.
            pPtcl.scale.x = (frand() * m_scale) + m_scale;
            pPtcl.scale.y = pPtcl.scale.x;
            pPtcl.scale.z = 1.0f;

            pPtcl.p[0].col.a = 0;
            pPtcl.p[1].col.a = 0;
            pPtcl.p[2].col.a = 0;
            pPtcl.p[3].col.a = 0;

            // Spin per frame is up to 0.08 in either direction, with the sign chosen by a coin
            // flip.
            pParam.rot = (frand() * 0.08f);
            if (rand() % 2 != 0)
            {
                pParam.rot *= -1.0f;
            }

            pParam.state = (int)STATE.MAIN;
            pParam.age = 0;
            pParam.age_temp = 0;
            cs2ParticleVector3 pos;
            cs2ParticleVector3 prev;
            cs2ParticleVector3 cur;
            // Start point is a random spot on the entry spline, offset by up to ±100 in x and ±50
            // in y, with depth 0 to 50.
            float entryRate = frand() * 100.0f;
            pos = m_entry.getPosition(entryRate);
            pPtcl.pos.x = pos.x + ((frand() * 200.0f) - 100);
            pPtcl.pos.y = pos.y + ((frand() * 100.0f) - 50);
            pPtcl.pos.z = frand() * 50.0f;

            pos.x = pPtcl.pos.x;
            pos.y = pPtcl.pos.y;
            pos.z = pPtcl.pos.z;

            pParam.spline.reset();
            pParam.spline.addSpline(pos);

            prev = pos;
            // First step direction: x is a random value offset by -m_vel_x. m_vel_y chooses y:
            // mode 1 makes it negative, mode 2 spreads it around zero and any other value makes it
            // positive. After normalizing, the step length is between m_length and twice m_length.
            pos.x = (frand() * m_rand_x - m_vel_x);
            int velYMode = m_vel_y;
            if (velYMode == 1)
            {
                pos.y = (frand() * m_rand_y + 0.05000000f) * -1.0f;
            }
            else if (velYMode == 2)
            {
                pos.y = frand() * m_rand_y - m_rand_y / 2.0f;
            }
            else
            {
                pos.y = frand() * m_rand_y + 0.05000000f;
            }
            pos.z = 0.0f;
            pos.normalize();

            {
                pos *= m_length + frand() * m_length;
                pos += prev;
            }

            pParam.spline.addSpline(pos);

            cur = pos;

            // Unit direction of the first segment; later steps scatter around it.
            pParam.vel = cur - prev;
            pParam.vel.normalize();

            { 
                float spread;
                cs2ParticleVector3 dir = new cs2ParticleVector3();

                // vel never changes, so every later step deviates from the first direction and not
                // from the previous step. With vel (1,0), the ±10° vectors are (0.985, ∓0.174),
                // giving an x spread of 0 and a y spread of 0.347, so dir.y lands in ±0.174.
                for (int n = 0; n < 4; n++)
                {
                    float angle = 10.0f;

                    cs2ParticleVector3 left;
                    left.x = (pParam.vel.x * cos(Deg2Rad(-angle))) - (pParam.vel.y * sin(Deg2Rad(-angle)));
                    left.y = (pParam.vel.x * sin(Deg2Rad(-angle))) + (pParam.vel.y * cos(Deg2Rad(-angle)));
                    left.z = 0.0f;

                    cs2ParticleVector3 right;
                    right.x = (pParam.vel.x * cos(Deg2Rad(angle))) - (pParam.vel.y * sin(Deg2Rad(angle)));
                    right.y = (pParam.vel.x * sin(Deg2Rad(angle))) + (pParam.vel.y * cos(Deg2Rad(angle)));
                    right.z = 0.0f;

                    // sqrt of a square is the absolute difference between the rotated components.
                    spread = (float)sqrt(pow(right.x - left.x, 2.0f));

                    dir.x = (float)((frand() * spread) - (spread / 2.0f));
                    dir.x += pParam.vel.x;

                    spread = (float)sqrt(pow(right.y - left.y, 2.0f));

                    dir.y = (float)((frand() * spread) - (spread / 2.0f));
                    dir.y += pParam.vel.y;

                    dir.z = 0.0f;

                    dir.normalize();

                    dir *= m_length + frand() * m_length;
                    
                    pos = cur + dir;
                    pParam.spline.addSpline(pos);

                    prev = cur;
                    cur = pos;

                    pos *= m_length * m_length;
                    // After each added point there is a 1-in-15 chance to stop, so a path has
                    // three to six points.
                    if (rand() % 15 == 0)
                    {
                        break;
                    }
                }

            }


            // The total of the three phase lengths matches the age range Exec passes to
            // getPosition.
            pParam.spline.build(m_visibleframe + m_moveframe + m_outframe, m_round);
        }
    }
}
