/*
 * Drives a pool of specks that each follow a freshly randomised curved path, fading in, holding
 * and then fading out, with companion sub particles attached to each. Init reads the numbered
 * parameters, builds two boundary splines from three points each, and then either pre-ages half
 * the pool or resets every entry. ResetPos chooses a start point between the boundaries, a texture
 * cell, a scale and a jittered polyline that becomes the speck's spline, and it rewinds the halos.
 * Exec advances every entry by the frame delta through states 0 to 3, recycles finished ones
 * through ResetPos, and keeps the halos on their speck while it is in state 0 or 1.
 */
using DalraDor.Particle;
using DalraDor.Particle.Cs2Particle;
using UnityEngine;
using static DalraDor.Particle.Cs2Particle.Cs2ParticleBase;

namespace DalraDor.Particle.Cs2Particle
{
    public class s_040101 : Cs2ParticleBaseEx
    {

        public s_040101()
        {
            m_pParam = null;
        }
        ~s_040101()
        {
        }

        public override void Init(Cs2ParticleBase.INITPARAM p)
        {

            // The parameter array is created once, sized by p.count, and reused if Init runs
            // again. Attach then links it to the pool, and if Attach fails, none of the settings
            // below are written.
            if (m_pParam == null)
            {
                m_pParam = new PARAM_T[p.count];
                for (int i = 0; i < p.count; i++)
                {
                    m_pParam[i] = new PARAM_T();
                }
            }
            if (!Attach((int)p.count, 1, m_pParam))
                return;
            BlendMode = BLENDMODE.BM_ADD1;

            // The two boundary splines are flat curves in the z = 0 plane. Params 1 to 6 give the
            // three points of m_bdLeft and params 7 to 12 those of m_bdRight. Both are built over
            // a range of 100, the same range that ResetPos samples with lp.
            cs2ParticleVector3 p0;
            this.m_bdLeft.reset();
            p0.x = (float)p.param[1];
            p0.y = (float)p.param[2];
            p0.z = 0.0f;
            this.m_bdLeft.addSpline(p0);
            p0.x = (float)p.param[3];
            p0.y = (float)p.param[4];
            p0.z = 0.0f;
            this.m_bdLeft.addSpline(p0);
            p0.x = (float)p.param[5];
            p0.y = (float)p.param[6];
            p0.z = 0.0f;
            this.m_bdLeft.addSpline(p0);
            this.m_bdLeft.build(100.0f, p.param[18]);

            this.m_bdRight.reset();
            p0.x = (float)p.param[7];
            p0.y = (float)p.param[8];
            p0.z = 0.0f;
            this.m_bdRight.addSpline(p0);
            p0.x = (float)p.param[9];
            p0.y = (float)p.param[10];
            p0.z = 0.0f;
            this.m_bdRight.addSpline(p0);
            p0.x = (float)p.param[11];
            p0.y = (float)p.param[12];
            p0.z = 0.0f;
            this.m_bdRight.addSpline(p0);

            this.m_bdRight.build(100.0f, 100.0f);

            // Param 13 is a percentage, so 150 gives a base scale of 1.5. Params 15 to 17 are the
            // frame lengths of the fade-in, hold and fade-out states in Exec.
            m_num = 1;
            m_scale = (float)p.param[13] / 100.0f;
            m_length = (float)p.param[14];
            m_visibleframe = (int)p.param[15];
            m_moveframe = (int)p.param[16];
            m_outframe = (int)p.param[17];
            m_round = (float)p.param[18];
            m_init = (int)p.param[19];

            // With m_init set, the first half of the pool starts pre-aged through InitPos and the
            // rest starts fresh. The half uses integer division, so 7 entries give 3 pre-aged
            // ones. Otherwise every entry starts fresh at age 0.
            if (m_pBase != null)
            {
                if (m_init != 0)
                {
                    m_num = m_numBase / 2;
                    for (int i = 0; i < m_num; i++)
                    {
                        InitPos(i, p.width, p.height);
                    }
                    for (int i = m_num; i < m_numBase; i++)
                    {
                        ResetPos(i, p.width, p.height);
                    }
                }
                else
                {
                    m_num = 1;
                    for (int i = 0; i < m_numBase; i++)
                    {
                        ResetPos(i, p.width, p.height);
                    }
                }
            }

        }

        public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
        {

            if (m_pBase != null)
            {

                // dt is the number of frames since the last call, and every age advances by it. A
                // call made two frames after the previous one therefore moves each speck two
                // frames along its spline.
                float dt = frame - before;
                int i, a, age, j;

                // All pool entries are updated each frame. A speck past state 2 is recycled at a
                // new point with a new path.
                for (i = 0; i < m_numBase; i++)
                {

                    PARAM_T param = (PARAM_T)m_pBase[i].pParam;
                    PARTICLE prt = m_pBase[i].pPtcl;
                    cs2ParticleVector3 out_pos;

                    switch (param.state)
                    {
                        // State 0 is the fade-in: alpha runs from 0 toward 128 over m_visibleframe
                        // frames while the speck follows its spline by age. The switch happens
                        // only once age exceeds m_visibleframe, and age_temp records that age so
                        // later states count their frames from it.
                        case 0:
                            out_pos = param.spline.getPosition((int)param.age);
                            prt.pos.x = out_pos.x;
                            prt.pos.y = out_pos.y;
                            prt.pos.z = out_pos.z;
                            a = (int)LinearInt(0.0f, 128.0f, 0.0f, m_visibleframe, param.age);
                            prt.p[0].col.a = (byte)a;
                            prt.p[1].col.a = (byte)a;
                            prt.p[2].col.a = (byte)a;
                            prt.p[3].col.a = (byte)a;
                            if (param.age > m_visibleframe)
                            {
                                param.state = 1;
                                param.age_temp = param.age;
                            }
                            break;
                        // State 1 moves the speck without writing alpha, so the quads keep the
                        // value last set in state 0.
                        case 1:
                            age = param.age - param.age_temp;
                            out_pos = param.spline.getPosition((int)param.age);
                            prt.pos.x = out_pos.x;
                            prt.pos.y = out_pos.y;
                            prt.pos.z = out_pos.z;
                            if (age > m_moveframe)
                            {
                                param.state = 2;
                                param.age_temp = param.age;
                            }
                            break;
                        // State 2 fades alpha from 128 toward 0 over m_outframe frames counted
                        // from age_temp, still moving along the spline. After that the entry sits
                        // in state 3 until the next call.
                        case 2:
                            age = param.age - param.age_temp;
                            out_pos = param.spline.getPosition((int)param.age);
                            prt.pos.x = out_pos.x;
                            prt.pos.y = out_pos.y;
                            prt.pos.z = out_pos.z;
                            a = (int)LinearInt(128.0f, 0.0f, 0.0f, m_outframe, age);
                            prt.p[0].col.a = (byte)a;
                            prt.p[1].col.a = (byte)a;
                            prt.p[2].col.a = (byte)a;
                            prt.p[3].col.a = (byte)a;
                            if (age > m_outframe)
                            {
                                param.state = 3;
                                param.age_temp = param.age;
                            }
                            break;
                        // State 3, or any other value, recycles the entry in place. The recycled
                        // speck still ages at the end of this call, so its next update reads the
                        // spline at age dt rather than 0.
                        default:
                            ResetPos(i, p.width, p.height);
                            break;
                    }

                    for (j = 0; j < m_pBase[i].numSub; j++)
                    {

                        PARAM_T sparam = (PARAM_T)m_pBase[i].pSub[j].pParam;

                        // Only the first idle halo per speck is set up, at 1.2 times the speck's
                        // scale and hidden. After that it stays busy until ResetPos recycles the
                        // speck.
                        if (sparam.state == 0)
                        {
                            m_pBase[i].pSub[j].pPtcl.pos.x = prt.pos.x;
                            m_pBase[i].pSub[j].pPtcl.pos.y = prt.pos.y;
                            m_pBase[i].pSub[j].pPtcl.anchor = prt.anchor;
                            m_pBase[i].pSub[j].pPtcl.scale = prt.scale;
                            m_pBase[i].pSub[j].pPtcl.scale.x *= 1.2f;
                            m_pBase[i].pSub[j].pPtcl.scale.y *= 1.2f;
                            m_pBase[i].pSub[j].pPtcl.p[0].col.a = 0;
                            m_pBase[i].pSub[j].pPtcl.p[1].col.a = 0;
                            m_pBase[i].pSub[j].pPtcl.p[2].col.a = 0;
                            m_pBase[i].pSub[j].pPtcl.p[3].col.a = 0;

                            sparam.state = 1;

                            break;
                        }

                    }

                    for (j = 0; j < m_pBase[i].numSub; j++)
                    {

                        PARAM_T sparam = (PARAM_T)m_pBase[i].pSub[j].pParam;

                        // While the speck is fading in or holding, every halo follows it and takes
                        // half its alpha; for example, a speck at 100 gives halos at 50. In state
                        // 1 that value is overwritten with the speck's full alpha. In state 2 the
                        // halos are not touched, so they stay where the hold ended, with its
                        // alpha, while the speck fades away.
                        if (param.state <= 1)
                        {

                            m_pBase[i].pSub[j].pPtcl.pos.x = prt.pos.x;
                            m_pBase[i].pSub[j].pPtcl.pos.y = prt.pos.y;
                            a = prt.p[0].col.a / 2;
                            m_pBase[i].pSub[j].pPtcl.p[0].col.a = (byte)a;
                            m_pBase[i].pSub[j].pPtcl.p[1].col.a = (byte)a;
                            m_pBase[i].pSub[j].pPtcl.p[2].col.a = (byte)a;
                            m_pBase[i].pSub[j].pPtcl.p[3].col.a = (byte)a;

                            sparam.age++;
                            if (param.state == 1)
                            {
                                m_pBase[i].pSub[j].pPtcl.p[0].col.a = prt.p[3].col.a;
                                m_pBase[i].pSub[j].pPtcl.p[1].col.a = prt.p[3].col.a;
                                m_pBase[i].pSub[j].pPtcl.p[2].col.a = prt.p[3].col.a;
                                m_pBase[i].pSub[j].pPtcl.p[3].col.a = prt.p[3].col.a;
                            }

                        }
                    }

                    param.pos_old = prt.pos;
                    // Age moves on only after the state logic, so the state tests above see the
                    // age from before this call.
                    param.age += (int)dt;

                }
            }
        }
        public override void Stop(Cs2ParticleBase.STOPPARAM p)
        {
        }

        /// <summary>
        /// Re-rolls one pool entry: its texture cell, size, start point, rotation and path, and
        /// then rewinds its halos. tx and ty are the draw size, and the anchor is placed at half of
        /// each.
        /// </summary>
        private void ResetPos(long no, float tx, float ty)
        {
            PARAM_T param = (PARAM_T)m_pBase[no].pParam;
            PARTICLE prt = m_pBase[no].pPtcl;

            prt.anchor.x = tx * 0.5f;
            prt.anchor.y = ty * 0.5f;

            int i;
            float rad;
            cs2ParticleVector3 p0, p1, p2, p3;

            //setting particle
            long number = rand() % 4;
            // rand() % 4 picks one of the four 0.5-wide cells of tbl_uv. p[0] gets the cell's
            // origin, p[1] and p[2] add 0.5 to u and to v respectively, and p[3] adds 0.5 to both.
            prt.p[0].tx.x = tbl_uv[number].x;
            prt.p[0].tx.y = tbl_uv[number].y;
            prt.p[1].tx.x = tbl_uv[number].x + 0.5f;
            prt.p[1].tx.y = tbl_uv[number].y;
            prt.p[2].tx.x = tbl_uv[number].x;
            prt.p[2].tx.y = tbl_uv[number].y + 0.5f;
            prt.p[3].tx.x = tbl_uv[number].x + 0.5f;
            prt.p[3].tx.y = tbl_uv[number].y + 0.5f;
            // Scale is m_scale plus frand() times m_scale. With frand in 0..1, a param 13 of 100
            // gives sizes from 1 to 2. x and y are kept equal so the speck stays square.
            prt.scale.x = frand() * m_scale + m_scale;
            prt.scale.y = prt.scale.x;
            prt.scale.z = 1.0f;
            for (i = 0; i < 4; i++)
            {
                prt.p[i].col.r = 255;
                prt.p[i].col.g = 255;
                prt.p[i].col.b = 255;
                prt.p[i].col.a = 0;
            }

            float lp;
            cs2ParticleVector3 p4, p5;

            // One fraction, lp, picks matching points on both boundaries. Then x and y are each
            // blended between those two points by their own random fraction, so the start lands in
            // the box spanned by that pair rather than on the line joining them.
            lp = frand() * 100.0f;
            p0 = m_bdLeft.getPosition(lp);
            p1 = m_bdRight.getPosition(lp);

            prt.pos.x = LinearInt(p0.x, p1.x, 0, 100, frand() * 100);
            prt.pos.y = LinearInt(p0.y, p1.y, 0, 100, frand() * 100);
            prt.pos.z = frand() * 50.0f;

            prt.rot.z = frand() * 3.1415927f;

            param.age = 0;
            param.state = 0;
            param.pos_old = prt.pos;

            // The path starts at the spawn point and takes a first step in a random flat
            // direction. That direction comes from x and y drawn in -15..15 and normalised, and
            // the step's length lies between m_length and twice that.
            param.spline.reset();
            param.spline.addSpline(new cs2ParticleVector3(prt.pos.x, prt.pos.y, prt.pos.z));
            p2.x = prt.pos.x;
            p2.y = prt.pos.y;
            p2.z = prt.pos.z;
            p3.x = frand() * 30.0f - 15.0f;
            p3.y = frand() * 30.0f - 15.0f;
            p3.z = 0.0f;
            p3.normalize();
            p3 *= m_length + frand() * m_length;
            p3 += p2;
            param.spline.addSpline(p3);

            p5 = p3;

            // vel is the unit direction of that first step. Every later step is jittered around
            // this same direction, not around the previous step, so the path keeps one general
            // heading.
            param.vel = p5 - p2;
            param.vel.normalize();

            for (i = 0; i < 4; i++)
            {

                // n and m are vel rotated by -20 and +20 degrees. dx and dy are the absolute x and
                // y spreads between them, and each component of vel is shifted by a random amount
                // within half that spread before normalising. For vel (1, 0), n and m are about
                // (0.94, -0.34) and (0.94, 0.34), so dx is 0 and only y shifts, by up to about
                // 0.34.
                float dw = 20.0f;
                cs2ParticleVector3 m, n, c, l;
                n.x = param.vel.x * cos(Deg2Rad(-dw)) - param.vel.y * sin(Deg2Rad(-dw));
                n.y = param.vel.x * sin(Deg2Rad(-dw)) + param.vel.y * cos(Deg2Rad(-dw));
                n.z = 0.0f;
                m.x = param.vel.x * cos(Deg2Rad(dw)) - param.vel.y * sin(Deg2Rad(dw));
                m.y = param.vel.x * sin(Deg2Rad(dw)) + param.vel.y * cos(Deg2Rad(dw));
                m.z = 0.0f;
                float dx = sqrt(pow((m.x - n.x), 2.0f));
                c.x = (float)(frand() * dx - dx / 2.0f);
                c.x += param.vel.x;
                float dy = sqrt(pow((m.y - n.y), 2.0f));
                c.y = (float)(frand() * dy - dy / 2.0f);
                c.y += param.vel.y;
                c.z = 0.0f;
                c.normalize();
                c *= m_length + frand() * m_length;
                l = p5 + c;
                param.spline.addSpline(l);
                p2 = p5;
                p5 = l;

                l *= m_length * m_length;
                // Each pass adds its point before this check, which stops the loop when rand() %
                // 15 is 0. The spline therefore ends with between 3 and 6 points.
                if (rand() % 15 == 0) break;

            }

            // The path is built over the full lifetime in frames, matching the range of ages Exec
            // passes to getPosition. m_round is the second build argument.
            param.spline.build(m_visibleframe + m_moveframe + m_outframe, m_round);

            // Halos return to idle state 0 and sit 10 units above the speck in z. They use the
            // last texture cell and a grey colour, and they stay invisible until Exec sets them
            // up.
            for (i = 0; i < m_pBase[no].numSub; i++)
            {

                PARAM_T sparam = (PARAM_T)m_pBase[no].pSub[i].pParam;

                sparam.age = 0;
                sparam.state = 0;
                m_pBase[no].pSub[i].pPtcl.pos = prt.pos;
                m_pBase[no].pSub[i].pPtcl.pos.z += 10.0f;
                m_pBase[no].pSub[i].pPtcl.p[0].tx.x = tbl_uv[3].x;
                m_pBase[no].pSub[i].pPtcl.p[0].tx.y = tbl_uv[3].y;
                m_pBase[no].pSub[i].pPtcl.p[1].tx.x = tbl_uv[3].x + 0.5f;
                m_pBase[no].pSub[i].pPtcl.p[1].tx.y = tbl_uv[3].y;
                m_pBase[no].pSub[i].pPtcl.p[2].tx.x = tbl_uv[3].x;
                m_pBase[no].pSub[i].pPtcl.p[2].tx.y = tbl_uv[3].y + 0.5f;
                m_pBase[no].pSub[i].pPtcl.p[3].tx.x = tbl_uv[3].x + 0.5f;
                m_pBase[no].pSub[i].pPtcl.p[3].tx.y = tbl_uv[3].y + 0.5f;
                int j;
                for (j = 0; j < 4; j++)
                {
                    m_pBase[no].pSub[i].pPtcl.p[j].col.r = 128;
                    m_pBase[no].pSub[i].pPtcl.p[j].col.g = 128;
                    m_pBase[no].pSub[i].pPtcl.p[j].col.b = 128;
                    m_pBase[no].pSub[i].pPtcl.p[j].col.a = 0;
                }
            }

        }

        /// <summary>
        /// Resets the entry, then gives it a random age within the total lifetime. State stays 0,
        /// so if that age is above m_visibleframe, the first Exec moves it to state 1 with age_temp
        /// set to that age, and the full hold and fade-out still follow.
        /// </summary>
        private void InitPos(long no, float tx, float ty)
        {

            ResetPos(no, tx, ty);
            PARAM_T param = (PARAM_T)m_pBase[no].pParam;

            param.age = (int)(frand() * (m_visibleframe + m_moveframe + m_outframe));

        }
        /// <summary>
        /// Origins of the four 0.5-wide cells of a 2 by 2 texture layout; ResetPos adds 0.5 to
        /// reach each cell's far edges.
        /// </summary>
        private readonly Vector2[] tbl_uv = {
	        new Vector2(0,0),
	        new Vector2(0.5f,0),
	        new Vector2(0,0.5f),
	        new Vector2(0.5f,0.5f),
        };

        /// <summary>
        /// Boundaries for spawn points, sampled over 0..100 in ResetPos.
        /// </summary>
        private cs2ParticleSpline m_bdLeft = new cs2ParticleSpline();
        private cs2ParticleSpline m_bdRight = new cs2ParticleSpline();
        private float m_scale;
        private float m_length;
        private int m_visibleframe;
        private int m_moveframe;
        private int m_outframe;
        private float m_round;

        private int m_init;
        private PARAM_T[] m_pParam;
        private int m_num;

        /// <summary>
        /// Per-entry state shared by specks and halos. age counts frames since the last reset, and
        /// age_temp holds the age at the last state change. state runs 0 to 3 for specks and is 0
        /// or 1 for halos.
        /// </summary>
        private class PARAM_T
        {
            public int age;
            public int age_temp;
            public int state;
            public Vector3 pos_old;
            public cs2ParticleVector3 vel;
            public cs2ParticleSpline spline = new cs2ParticleSpline();

            public PARAM_T()
            {
            }
        }

    }

}
