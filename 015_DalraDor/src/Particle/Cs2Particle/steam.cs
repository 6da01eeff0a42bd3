/*
 * Emits puffs from random points along a line set by two parameter points, each puff following a
 * jittered spline that points at right angles to that line and fading in, holding and fading out
 * at its own random opacity. Init clamps the numbered parameters, builds the emitter line and the
 * base direction m_vel, and primes the pool. Exec, on random calls, widens the active count m_num
 * by m_create up to the pool size, and it runs only those entries through states 0 to 3, recycling
 * finished ones with ResetPos. Whenever a puff's age is a multiple of 10, it drops a half-size
 * trail particle from its sub entries, which fades out in place over 40 frames and then becomes
 * free again.
 */
using DalraDor.Particle;
using DalraDor.Particle.Cs2Particle;
using UnityEngine;
using static DalraDor.Particle.Cs2Particle.Cs2ParticleBase;

namespace DalraDor.Particle.Cs2Particle
{
    public class steam : Cs2ParticleBaseEx
    {

        public steam()
        {
            m_pParam = null;
        }
        ~steam()
        {
        }

        public override void Init(Cs2ParticleBase.INITPARAM p)
        {

            // The array is created once from p.count and reused on later calls. If Attach fails,
            // nothing below runs.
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

            // Each setting is clamped into a usable range. Speed is at least 10, and the spreads
            // and blend are not negative. Angles are given in hundredths of a radian and held
            // within plus or minus pi, and scale is a percentage with a floor of 0.01. Frame
            // lengths are not negative.
            m_speed = (float)p.param[0];
            if (m_speed < 10.0f) m_speed = 10.0f;
            m_speed_alpha = (float)p.param[1];
            if (m_speed_alpha < 0.0f) m_speed_alpha = 0.0f;
            m_rad = (float)p.param[2] / 100.0f;
            if (m_rad > 3.1415927f) m_rad = 3.1415927f;
            if (m_rad < -3.1415927f) m_rad = -3.1415927f;
            m_rad_alpha = (float)p.param[3] / 100.0f;
            if (m_rad_alpha > 3.1415927f) m_rad_alpha = 3.1415927f;
            if (m_rad_alpha < -3.1415927f) m_rad_alpha = -3.1415927f;
            m_scale = (float)p.param[4] / 100.0f;
            if (m_scale < 0.01f) m_scale = 0.01f;
            m_scale_alpha = (float)p.param[5] / 100.0f;
            if (m_scale_alpha < 0.0f) m_scale_alpha = 0.0f;
            m_blend = (float)p.param[6];
            if (m_blend < 0.0f) m_blend = 0.0f;
            m_blend_alpha = (float)p.param[7];
            if (m_blend_alpha < 0.0f) m_blend_alpha = 0.0f;
            m_visibleframe = (int)p.param[8];
            if (m_visibleframe < 0) m_visibleframe = 0;
            m_moveframe = (int)p.param[9];
            if (m_moveframe < 0) m_moveframe = 0;
            m_outframe = (int)p.param[10];
            if (m_outframe < 0) m_outframe = 0;
            // The emitter line runs from the point in params 11-12 to the one in params 13-14 over
            // a range of 100, matching lp in ResetPos.
            m_start_pos.reset();
            cs2ParticleVector3 p0, p1;
            p0.x = (float)p.param[11];
            p0.y = (float)p.param[12];
            p0.z = 0.0f;
            cs2ParticleVector3 first = p0;
            m_start_pos.addSpline(p0);
            p0.x = (float)p.param[13];
            p0.y = (float)p.param[14];
            p0.z = 0.0f;
            p1 = p0;
            m_start_pos.addSpline(p0);
            m_start_pos.build(100.0f, 1.0f);
            // The base direction is the vector from the second point back to the first, turned a
            // quarter turn about z and normalised, so puffs leave at right angles to the emitter
            // line.
            p0 = first - p1;
            cs2ParticleMatrix3 mtx = new cs2ParticleMatrix3();
            mtx.identity();
            mtx.RotateZ(1.5707964f);
            mtx.transform(p0, out m_vel);
            m_vel.normalize();
            // Param 15 becomes a one-in-m_chance spawn chance per call. A value of 60 gives
            // m_chance 1, so rand() % 1 is always 0 and puffs are added on every call, while 1 or
            // less gives one chance in 60.
            m_chance = 61 - (int)p.param[15];
            if (m_chance < 1) m_chance = 1;
            if (m_chance > 60) m_chance = 60;
            // At least one puff is added whenever the chance hits.
            m_create = (int)p.param[16];
            if (m_create < 1) m_create = 1;

            m_init = (int)p.param[17];

            // With m_init set, half the pool starts active and pre-aged, so the first frames
            // already show puffs at mixed stages. Otherwise only one puff is active and the rest
            // wait for Exec to raise m_num. All entries are reset either way, so inactive ones
            // already hold a path when they become active.
            if (m_pBase != null)
            {
                if (m_init != 0)
                {
                    m_num = m_numBase / 2;
                    for (int i = 0; i < m_num; i++)
                    {
                        InitPos(i, p.screen_width, p.screen_height, p.width, p.height);
                    }
                    for (int i = m_num; i < m_numBase; i++)
                    {
                        ResetPos(i, p.screen_width, p.screen_height, p.width, p.height);
                    }
                }
                else
                {
                    m_num = 1;
                    for (int i = 0; i < m_numBase; i++)
                    {
                        ResetPos(i, p.screen_width, p.screen_height, p.width, p.height);
                    }
                }
            }

        }

        public override void Exec(Cs2ParticleBase.EXECPARAM p, int before, int frame)
        {

            if (m_pBase != null)
            {

                // dt is the number of frames since the last call, and every age below advances by
                // it.
                float dt = frame - before;

                // The active count only grows. Entries below m_num are never deactivated; they are
                // only recycled when they finish.
                if (rand() % m_chance == 0)
                {
                    m_num += m_create;
                }
                if (m_num > m_numBase)
                    m_num = m_numBase;

                int i, a, age, j;

                // Only the first m_num entries are updated, and later ones keep the state ResetPos
                // left them in.
                for (i = 0; i < m_num; i++)
                {

                    PARAM_T param = (PARAM_T)m_pBase[i].pParam;
                    PARTICLE prt = m_pBase[i].pPtcl;
                    cs2ParticleVector3 out_pos;

                    switch (param.state)
                    {
                        // State 0 fades alpha from 0 toward this puff's blend over m_visibleframe
                        // frames while following the spline by age. It moves on once age reaches
                        // m_visibleframe, so a zero-length fade-in lasts a single call.
                        case 0:
                            a = (int)LinearInt(0.0f, param.blend, 0.0f, m_visibleframe, param.age);
                            prt.p[0].col.a = (byte)a;
                            prt.p[1].col.a = (byte)a;
                            prt.p[2].col.a = (byte)a;
                            prt.p[3].col.a = (byte)a;
                            out_pos = param.spline.getPosition((int)param.age);
                            prt.pos.x = out_pos.x;
                            prt.pos.y = out_pos.y;
                            prt.pos.z = out_pos.z;
                            if (param.age >= m_visibleframe)
                            {
                                param.state = 1;
                                param.age_temp = param.age;
                            }
                            break;
                        // State 1 holds alpha at blend for m_moveframe frames counted from
                        // age_temp.
                        case 1:
                            age = param.age - param.age_temp;
                            a = (int)param.blend;
                            prt.p[0].col.a = (byte)a;
                            prt.p[1].col.a = (byte)a;
                            prt.p[2].col.a = (byte)a;
                            prt.p[3].col.a = (byte)a;
                            out_pos = param.spline.getPosition((int)param.age);
                            prt.pos.x = out_pos.x;
                            prt.pos.y = out_pos.y;
                            prt.pos.z = out_pos.z;
                            if (age >= m_moveframe)
                            {
                                param.state = 2;
                                param.age_temp = param.age;
                            }
                            break;
                        // State 2 fades from blend to 0 over m_outframe frames. It switches to 3
                        // only after age passes m_outframe, and the next call then recycles the
                        // entry.
                        case 2:
                            age = param.age - param.age_temp;
                            a = (int)LinearInt(param.blend, 0.0f, 0.0f, m_outframe, age);
                            prt.p[0].col.a = (byte)a;
                            prt.p[1].col.a = (byte)a;
                            prt.p[2].col.a = (byte)a;
                            prt.p[3].col.a = (byte)a;

                            out_pos = param.spline.getPosition((int)param.age);
                            prt.pos.x = out_pos.x;
                            prt.pos.y = out_pos.y;
                            prt.pos.z = out_pos.z;
                            if (age > m_outframe)
                            {
                                param.state = 3;
                                param.age_temp = param.age;
                            }
                            break;
                        default:
                            ResetPos(i, p.screen_width, p.screen_height, p.width, p.height);
                            break;
                    }

                    for (j = 0; j < m_pBase[i].numSub; j++)
                    {

                        PARAM_T sparam = (PARAM_T)m_pBase[i].pSub[j].pParam;

                        // Trail particles are spawned only on calls where the puff's age is a
                        // multiple of 10. Ages advance by dt, so with dt 3 that happens at ages 0,
                        // 30, 60 and so on. Only the first idle sub entry is used each time, and
                        // if all are busy, none is spawned.
                        if (param.age % 10 != 0) break;

                        if (sparam.state == 0)
                        {

                            // The trail takes the puff's current position, anchor and half its
                            // scale, and it keeps that position for its whole life, so successive
                            // trails mark where the puff has been.
                            m_pBase[i].pSub[j].pPtcl.pos.x = prt.pos.x;
                            m_pBase[i].pSub[j].pPtcl.pos.y = prt.pos.y;
                            m_pBase[i].pSub[j].pPtcl.pos.z = prt.pos.z;
                            m_pBase[i].pSub[j].pPtcl.anchor = prt.anchor;
                            m_pBase[i].pSub[j].pPtcl.scale = prt.scale;
                            m_pBase[i].pSub[j].pPtcl.scale.x *= 0.5f;
                            m_pBase[i].pSub[j].pPtcl.scale.y *= 0.5f;
                            sparam.state = 1;

                            break;
                        }
                    }

                    for (j = 0; j < m_pBase[i].numSub; j++)
                    {

                        PARAM_T sparam = (PARAM_T)m_pBase[i].pSub[j].pParam;

                        // An active trail fades from 91 toward 0 over 40 frames of its own age. At
                        // 40 or more it is hidden and returned to state 0 for reuse.
                        if (sparam.state != 0)
                        {
                            a = (int)LinearInt(91.0f, 0.0f, 0.0f, 40.0f, sparam.age);
                            m_pBase[i].pSub[j].pPtcl.p[0].col.a = (byte)a;
                            m_pBase[i].pSub[j].pPtcl.p[1].col.a = (byte)a;
                            m_pBase[i].pSub[j].pPtcl.p[2].col.a = (byte)a;
                            m_pBase[i].pSub[j].pPtcl.p[3].col.a = (byte)a;

                            sparam.age += (int)dt;
                            if (sparam.age >= 40)
                            {
                                sparam.age = 0;
                                sparam.state = 0;
                                m_pBase[i].pSub[j].pPtcl.p[0].col.a = 0;
                                m_pBase[i].pSub[j].pPtcl.p[1].col.a = 0;
                                m_pBase[i].pSub[j].pPtcl.p[2].col.a = 0;
                                m_pBase[i].pSub[j].pPtcl.p[3].col.a = 0;
                            }
                        }
                    }


                    param.pos_old = prt.pos;
                    // Age moves on after the spawn test, so the multiple-of-10 check above uses
                    // the age from before this call.
                    param.age += (int)dt;

                }
            }
        }
        public override void Stop(Cs2ParticleBase.STOPPARAM p)
        {
        }

        /// <summary>
        /// Re-rolls one pool entry: its texture cell, scale, start point along the emitter line,
        /// path, blend and trail entries. tx and ty place the anchor at half their values.
        /// </summary>
        private void ResetPos(long no, float w, float h, float tx, float ty)
        {
            PARAM_T param = (PARAM_T)m_pBase[no].pParam;
            PARTICLE prt = m_pBase[no].pPtcl;

            prt.anchor.x = tx * 0.5f;
            prt.anchor.y = ty * 0.5f;

            int i;
            float rad, spd;

            //setting particle
            long number = rand() % 4;
            prt.p[0].tx.x = tbl_uv[number].x;
            prt.p[0].tx.y = tbl_uv[number].y;
            prt.p[1].tx.x = tbl_uv[number].x + 0.5f;
            prt.p[1].tx.y = tbl_uv[number].y;
            prt.p[2].tx.x = tbl_uv[number].x;
            prt.p[2].tx.y = tbl_uv[number].y + 0.5f;
            prt.p[3].tx.x = tbl_uv[number].x + 0.5f;
            prt.p[3].tx.y = tbl_uv[number].y + 0.5f;
            // For frand in 0..1, scale spreads evenly around m_scale by up to half of
            // m_scale_alpha each way.
            prt.scale.x = m_scale + (frand() * m_scale_alpha - m_scale_alpha / 2.0f);
            prt.scale.y = prt.scale.x;
            prt.scale.z = 1.0f;
            prt.p[0].col.a = 0;
            prt.p[1].col.a = 0;
            prt.p[2].col.a = 0;
            prt.p[3].col.a = 0;

            cs2ParticleVector3 p0, p1, p2;
            float lp;
            lp = frand() * 100.0f;
            p0 = m_start_pos.getPosition(lp);

            param.spline.reset();
            param.spline.addSpline(p0);

            p2 = p0;
            prt.pos.x = p0.x;
            prt.pos.y = p0.y;
            prt.pos.z = p0.z;

            // The first step turns m_vel by a random angle centred on m_rad with width
            // m_rad_alpha. Its length adds frand() * m_speed_alpha + m_speed_alpha / 2 to m_speed,
            // so with frand in 0..1 it runs from m_speed + m_speed_alpha/2 to m_speed + 1.5 *
            // m_speed_alpha; for example, 10 and 4 give 12 to 16.
            rad = m_rad + (frand() * m_rad_alpha - m_rad_alpha / 2.0f);
            spd = m_speed + (frand() * m_speed_alpha + m_speed_alpha / 2.0f);

            cs2ParticleMatrix3 mtx = new cs2ParticleMatrix3();
            mtx.identity();
            mtx.RotateZ(rad);
            mtx.transform(m_vel, out p1);
            p1 *= spd;
            p2 += p1;

            param.spline.addSpline(p2);

            // Up to three more steps follow, each taken when rand() % 5 is not 0. Each is turned
            // from m_vel rather than from the previous step, so the spline holds 2 to 5 points and
            // keeps one overall heading.
            for (i = 0; i < 3; i++)
            {
                if (rand() % 5 != 0)
                {

                    rad = m_rad + (frand() * m_rad_alpha - m_rad_alpha / 2.0f);
                    spd = m_speed + (frand() * m_speed_alpha + m_speed_alpha / 2.0f);

                    mtx.identity();
                    mtx.RotateZ(rad);
                    mtx.transform(m_vel, out p1);
                    p1 *= spd;
                    p2 += p1;
                    param.spline.addSpline(p2);
                }
            }

            // The spline spans the puff's total lifetime in frames, the range of ages Exec passes
            // to getPosition. Its second build argument is 40 percent of that total.
            float tot = m_visibleframe + m_moveframe + m_outframe;

            param.spline.build(tot, tot * 0.4f);

            // Each puff draws its own opacity around m_blend, clamped to 0..255 so it fits the
            // byte alpha.
            param.blend = Mathf.Clamp(m_blend + (frand() * m_blend_alpha - m_blend_alpha / 2.0f), 0.0f, 255.0f);
            param.age = 0;
            param.state = 0;

            param.pos_old = prt.pos;

            // Trail entries go back to idle and hidden at the puff's new start.
            for (int j = 0; j < m_pBase[no].numSub; j++)
            {

                PARAM_T sparam = (PARAM_T)m_pBase[no].pSub[j].pParam;

                sparam.age = 0;
                sparam.state = 0;
                m_pBase[no].pSub[j].pPtcl.pos = m_pBase[no].pPtcl.pos;
                m_pBase[no].pSub[j].pPtcl.p[0].col.a = 0;
                m_pBase[no].pSub[j].pPtcl.p[1].col.a = 0;
                m_pBase[no].pSub[j].pPtcl.p[2].col.a = 0;
                m_pBase[no].pSub[j].pPtcl.p[3].col.a = 0;
                m_pBase[no].pSub[j].pPtcl.anchor.x = prt.anchor.x;
                m_pBase[no].pSub[j].pPtcl.anchor.y = prt.anchor.y;
            }

        }

        /// <summary>
        /// Resets the entry, then gives it a random age within the lifetime and moves its state
        /// forward to roughly match that age.
        /// </summary>
        private void InitPos(long no, float w, float h, float tx, float ty)
        {

            ResetPos(no, w, h, tx, ty);
            PARAM_T param = (PARAM_T)m_pBase[no].pParam;
            PARTICLE prt = m_pBase[no].pPtcl;

            // Blend keeps the value drawn in ResetPos, so pre-aged puffs show at their own blend. Only the
            // fade-in frames drawn before then use the alpha written below.
            param.age = (int)(frand() * (m_visibleframe + m_moveframe + m_outframe));
            // Each test adds that state's length to age_temp. With a fade-in of 10, a hold of 20
            // and a drawn age of 25, both tests pass: state becomes 2 and age_temp grows by 30, so
            // state 2 counts its fade-out from 30, five frames past the current age. The second
            // test compares age with m_moveframe alone, not with the sum.
            if (param.age > m_visibleframe)
            {
                param.state++;
                param.age_temp += m_visibleframe;
                for (int j = 0; j < 4; j++)
                {
                    prt.p[j].col.a = 128;
                }
            }
            if (param.age > m_moveframe)
            {
                param.state++;
                param.age_temp += m_moveframe;
            }

        }
        /// <summary>
        /// Origins of the four 0.5-wide cells of a 2 by 2 texture layout; ResetPos picks one at
        /// random.
        /// </summary>
        private readonly Vector2[] tbl_uv = {
	        new Vector2(0,0),
	        new Vector2(0.5f,0),
	        new Vector2(0,0.5f),
	        new Vector2(0.5f,0.5f),
        };

        /// <summary>
        /// Emitter line, sampled over 0..100 in ResetPos.
        /// </summary>
        private cs2ParticleSpline m_start_pos = new cs2ParticleSpline();
        private float m_scale;
        private float m_scale_alpha;
        private float m_blend;
        private float m_blend_alpha;
        private float m_speed;
        private float m_speed_alpha;
        private float m_rad;
        private float m_rad_alpha;
        private int m_visibleframe;
        private int m_moveframe;
        private int m_outframe;
        /// <summary>
        /// Spawn chance on each Exec call is one in m_chance, kept between 1 and 60.
        /// </summary>
        private int m_chance;
        private int m_create;

        private int m_init;
        private PARAM_T[] m_pParam;
        /// <summary>
        /// Unit base direction, at right angles to the emitter line. Every path step is a turned
        /// and scaled copy of it.
        /// </summary>
        private cs2ParticleVector3 m_vel;
        /// <summary>
        /// Number of pool entries Exec updates. It grows over time and is capped at the pool size.
        /// </summary>
        private int m_num;

        /// <summary>
        /// age counts frames since the last reset, and age_temp is the age at the last state
        /// change. state runs 0 to 3 for puffs and is 0 (idle) or 1 (active) for trail entries.
        /// blend is the puff's peak alpha.
        /// </summary>
        private class PARAM_T
        {
            public int age;
            public int age_temp;
            public int state;
            public Vector3 pos_old;
            public float blend;
            public cs2ParticleSpline spline = new cs2ParticleSpline();

            public PARAM_T()
            {
            }
        }


    }

}
