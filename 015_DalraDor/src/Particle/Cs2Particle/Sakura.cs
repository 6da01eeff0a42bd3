/*
 * Animates a pool of particles, each moving along a randomly wandering spline while spinning, with
 * a short trail of sub-particles behind it. Init reads the parameter array and creates the
 * per-particle data once. It then either pre-ages half the pool or starts with no particle active.
 * Each Exec may grow the active count and advances every active particle through its states by
 * sampling its spline at its current age. It also lays one idle sub-particle at the midpoint of
 * the last movement and can recycle particles whose path has ended. ResetPos rebuilds a particle's
 * texture cell, transform and 20-point spline, and PARAM_T carries the age and state that Exec
 * needs between frames.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
    public class Sakura : Cs2ParticleBaseEx
    {
        public Sakura()
        {
            // Top-left UV corners of the four half-by-half cells of the texture. ResetPos picks
            // one cell per particle.
            tbl_uv = new Vector2[4];
            tbl_uv[0].x = 0;
            tbl_uv[0].y = 0;
            tbl_uv[1].x = (float)0.5;
            tbl_uv[1].y = 0;
            tbl_uv[2].x = 0;
            tbl_uv[2].y = (float)0.5;
            tbl_uv[3].x = (float)0.5;
            tbl_uv[3].y = (float)0.5;
        }

        public override void Init(INITPARAM p)
        {
            // The per-particle data is created on the first Init only and reused on later calls.
            if(m_pParam == null){
                m_pParam = new PARAM_T[p.count];
                for(int i=0; i < m_pParam.Length; i++){
                    m_pParam[i] = new PARAM_T();
                }
            }

            // When Attach fails nothing else is set up, so the fields below keep their previous
            // values.
            if(!Attach(p.count, (int)p.param[0], m_pParam))
            {
            }
            else
            {
                m_outframe = (int)p.param[1];
                m_scale = p.param[2] / 100f;
                // param[3] is inverted into a 1-in-m_chance spawn test and clamped to 1..60. A
                // param of 60 gives 1, meaning a spawn on every Exec; a param of 1 or less gives
                // 60.
                m_chance = 61 - (int)p.param[3];
                if(m_chance < 1)
                {
                    m_chance = 1;
                }
                if(m_chance > 60)
                {
                    m_chance = 60;
                }
                m_create = (int)p.param[4];
                m_adjust = (int)p.param[5];
                m_reset = (int)p.param[6];

                if(m_pBase != null)
                {
                    // With m_adjust nonzero, half the pool starts already partway along its path
                    // at random ages, so the effect is full at once. Otherwise no particle is
                    // active until Exec spawns some.
                    if(m_adjust != 0)
                    {
                        m_num = m_numBase / 2;

                        for(int i=0; i < m_num; i++){
                            InitPos(i, p.width, p.height);
                        }
                        for(long i=m_num; i < m_numBase; i++){
                            ResetPos(i, p.width, p.height);
                        }
                    }
                    else
                    {
                        m_num = 0;

                        for(int i=0; i < m_numBase; i++){
                            ResetPos(i, p.width, p.height);
                        }
                    }
                }
            }
        }

        public override void Exec(EXECPARAM p, int before, int frame)
        {
            if(m_pBase != null)
            {
                // Frames elapsed since the previous call. Each active particle's age advances by
                // this amount at the end of the loop.
                float t = frame - before;

                if(rand() % m_chance == 0)
                {
                    m_num += m_create;
                }
                // The active count grows by m_create per successful test but never exceeds the
                // pool size.
                if(m_num > m_numBase)
                {
                    m_num = m_numBase;
                }

                for(int i=0; i < (int)m_num; i++){

                    PARAM_T pParam = m_pBase[i].pParam as PARAM_T;
                    PARTICLE Pptr = m_pBase[i].pPtcl;

                    int state = pParam.state;
                    switch(state)
                    {
                    // State 0 is the visible flight. Position comes straight from the spline at
                    // the current age, alpha is forced to opaque, and each axis gets a small
                    // random spin.
                    case 0:
                        {
                            cs2ParticleVector3 v = pParam.spline.getPosition(pParam.age);
                            Pptr.pos.x = v.x;
                            Pptr.pos.y = v.y;
                            Pptr.pos.z = v.z;

                            byte alpha = 255;
                            Pptr.col.a = alpha;

                            Pptr.rot.x += (frand() / 10f);
                            Pptr.rot.y += (frand() / 10f);
                            Pptr.rot.z += (frand() / 10f);

                            // Leaves state 0 after 90 percent of m_outframe. With m_outframe 300,
                            // that happens once age exceeds 270.
                            if(pParam.age > round(m_outframe * 0.9f))
                            {
                                pParam.state = 1;
                                pParam.age_temp = pParam.age;
                            }
                        }
                    break;

                    // State 1 keeps moving and spinning without touching alpha, until age passes
                    // m_outframe.
                    case 1:
                        {
                            cs2ParticleVector3 v = pParam.spline.getPosition(pParam.age);
                            Pptr.pos.x = v.x;
                            Pptr.pos.y = v.y;
                            Pptr.pos.z = v.z;

                            Pptr.rot.x += (frand() / 10f);
                            Pptr.rot.y += (frand() / 10f);
                            Pptr.rot.z += (frand() / 10f);

                            if(pParam.age > m_outframe)
                            {
                                pParam.state = 2;
                                pParam.age_temp = pParam.age;
                            }
                        }
                    break;

                    // A finished particle is recycled only when m_reset is nonzero. Otherwise it
                    // stays in this state and its position is not updated again.
                    default:
                        if(m_reset != 0)
                        {
                            ResetPos(i, p.width, p.height);
                        }
                        break;
                    }

                    // Only while the particle is in state 0, the first idle sub-particle is placed
                    // and marked busy. The break means at most one trail piece is laid per Exec.
                    for(int j=0; j < m_pBase[i].numSub; j++)
                    {
                        PARAM_T sParam = (PARAM_T)m_pBase[i].pSub[j].pParam;

                        if(pParam.state != 0)
                        {
                            break;
                        }
                        if(sParam.state == 0)
                        {
                            // pos_old still holds the previous frame's position here, so the trail
                            // piece lands halfway along this frame's movement. With no movement,
                            // it sits on the particle.
                            Vector3 diff = vec_minus(Pptr.pos, pParam.pos_old);
                            if(vec_length(diff) != 0)
                            {
                                Vector3 n = (VecNormalize(diff));
                                Vector3 nx = new Vector3(1f, 0f, 0f);
                                Vector3 ny = new Vector3(0f, 1f, 0f);
                                float dot = acos(vec_dot(n, ny));
                                if(vec_dot(diff, nx) > 0f)
                                {
                                    dot = -1 * dot;
                                }

                                m_pBase[i].pSub[j].pPtcl.rot = Pptr.rot;
                                float d = VecGetDistance(Pptr.pos, pParam.pos_old);
                                m_pBase[i].pSub[j].pPtcl.pos.x = (Pptr.pos.x + pParam.pos_old.x) / 2;
                                m_pBase[i].pSub[j].pPtcl.pos.y = (Pptr.pos.y + pParam.pos_old.y) / 2;
                                m_pBase[i].pSub[j].pPtcl.pos.z = (Pptr.pos.z + pParam.pos_old.z) / 2;
                                m_pBase[i].pSub[j].pPtcl.anchor = Pptr.anchor;
                                m_pBase[i].pSub[j].pPtcl.scale = Pptr.scale;
                            }
                            else
                            {
                                m_pBase[i].pSub[j].pPtcl.pos = Pptr.pos;
                                m_pBase[i].pSub[j].pPtcl.anchor = Pptr.anchor;
                                m_pBase[i].pSub[j].pPtcl.scale = Pptr.scale;
                            }

                            sParam.state = 1;
                            break;
                        }
                    }

                    // Each busy sub-particle counts up by one per Exec and becomes idle again
                    // after numSub calls. With 4 sub-particles, each piece lives for 4 calls
                    // before it is reused.
                    for(int j=0; j < m_pBase[i].numSub; j++)
                    {
                        PARAM_T sParam = (PARAM_T)m_pBase[i].pSub[j].pParam;
                        if(sParam.state != 0)
                        {
                            sParam.age++;
                            if(sParam.age >= m_pBase[i].numSub)
                            {
                                sParam.age = 0;
                                sParam.state = 0;
                            }
                        }
                    }
                    
                    // Stored after the trail step, so the next Exec measures movement from this
                    // frame's position.
                    pParam.pos_old = Pptr.pos;

                    pParam.age += (int)t;
                }
            }
        }

        public override void Stop(STOPPARAM p)
        {
        }

        /// <summary>
        /// Rebuilds particle no as a fresh particle at age 0 in state 0. Its sub-particles are
        /// reset to idle at the same spot.
        /// </summary>
        private void ResetPos(long no, float tx, float ty)
        {
            PARAM_T pParam = m_pBase[no].pParam as PARAM_T;
            PARTICLE Pptr = m_pBase[no].pPtcl;

            // Picks one of the four cells. The quad's corners add 0.5 in u, in v, or in both to
            // that cell's top-left corner.
            int tno = rand() % 4;
            Pptr.p[0].tx.x = tbl_uv[tno].x;
            Pptr.p[0].tx.y = tbl_uv[tno].y;
            Pptr.p[1].tx.x = tbl_uv[tno].x + 0.5f;
            Pptr.p[1].tx.y = tbl_uv[tno].y;
            Pptr.p[2].tx.x = tbl_uv[tno].x;
            Pptr.p[2].tx.y = tbl_uv[tno].y + 0.5f;
            Pptr.p[3].tx.x = tbl_uv[tno].x + 0.5f;
            Pptr.p[3].tx.y = tbl_uv[tno].y + 0.5f;

            Pptr.anchor.x = (float)tx / 2;
            Pptr.anchor.y = (float)ty / 2;

            // Scale is m_scale plus the random value times 0.05, the same on x and y.
            float val = frand();
            val *= 0.05f;
            val += m_scale;
            Pptr.scale.x = val;
            Pptr.scale.y = val;
            Pptr.scale.z = 1f;

            // y starts at -50, x is the random value scaled by 1280 and offset by 640, and z gets
            // a small random spread.
            Pptr.pos.x = frand() * 1280 + 640;
            Pptr.pos.y = -50;
            Pptr.pos.z = frand() * 50;

            Pptr.rot.x = frand() * 3.1415927f;
            Pptr.rot.y = frand() * 3.1415927f;
            Pptr.rot.z = frand() * 3.1415927f;

            pParam.age = 0;
            pParam.state = 0;
            pParam.pos_old = Pptr.pos;

            cs2ParticleVector3 Start;
            Start = new cs2ParticleVector3();

            cs2ParticleVector3 buf;
            buf = new cs2ParticleVector3();

            cs2ParticleVector3 before;
            before = new cs2ParticleVector3();

            // The first spline point is the start position. buf keeps a copy of it, because
            // assigning this vector type copies its fields.
            Start.CopyFrom(Pptr.pos);
            pParam.spline.reset();
            pParam.spline.addSpline(Start);

            buf = Start;
            Start.x = frand() - 0.5f;
            Start.y = frand();
            Start.z = 0;
            Start.normalize();
            // rand() % 50 / 10.0f ranges from 0 to 4.9, so each step is 50 to 54.9 units long.
            Start = Start * (float)(50 + rand() % 50 / 10.0f);
            Start = Start + buf;
            pParam.spline.addSpline(Start);

            before = Start;
            // The first step's direction, with x doubled before normalizing, becomes the heading
            // that every later step is jittered around. It is not updated inside the loop.
            pParam.vel = before - buf;
            pParam.vel.x *= 2;
            pParam.vel.normalize();

            {
                cs2ParticleVector3 now = new cs2ParticleVector3();
                cs2ParticleVector3 ap = new cs2ParticleVector3();
                cs2ParticleVector3 bp = new cs2ParticleVector3();
                for(int i = 0; i < 18; i++)
                {
                    const float TRI = 10f;
                    // ap and bp are the heading rotated by -10 and +10 degrees. The gap between
                    // them on each axis sets the range of the random offset.
                    ap.x = ((pParam.vel.x * base.cos(base.Deg2Rad(-1 * TRI))) - (pParam.vel.y * base.sin(base.Deg2Rad(-1 * TRI))));
                    ap.y = ((pParam.vel.x * base.sin(base.Deg2Rad(-1 * TRI))) + (pParam.vel.y * base.cos(base.Deg2Rad(-1 * TRI))));
                    ap.z = 0;
                    bp.x = ((pParam.vel.x * base.cos(base.Deg2Rad(TRI))) - (pParam.vel.y * base.sin(base.Deg2Rad(TRI))));
                    bp.y = ((pParam.vel.x * base.sin(base.Deg2Rad(TRI))) + (pParam.vel.y * base.cos(base.Deg2Rad(TRI))));
                    bp.z = 0;

                    // The square root of a square is the absolute difference. Each component is
                    // therefore shifted by up to half that gap either way before renormalizing.
                    float len = base.sqrt(base.pow(bp.x - ap.x, 2));
                    now.x = (float)(base.frand() * len - len / 2);
                    now.x += pParam.vel.x;
                    len = base.sqrt(base.pow(bp.y - ap.y, 2));
                    now.y = (float)(base.frand() * len - len / 2);
                    now.y += pParam.vel.y;
                    now.z = 0;

                    now.normalize();
                    now = now * (float)(50 + rand() % 50 / 10.0f);

                    // Each of the 18 steps is chained from the previous point, giving 20 spline
                    // points in all.
                    Start = before + now;
                    pParam.spline.addSpline(Start);
                    buf = before;
                    before = Start;
                }
            }

            // The path is built to span m_outframe frames, which matches the state changes in
            // Exec.
            pParam.spline.build(m_outframe, 80f);

            for(int i=0; i < m_pBase[no].numSub; i++)
            {
                PARAM_T sParam = m_pBase[no].pSub[i].pParam as PARAM_T;
                sParam.age = 0;
                sParam.state = 0;

                m_pBase[no].pSub[i].pPtcl.pos = m_pBase[no].pPtcl.pos;
            }
        }

        /// <summary>
        /// Same as ResetPos, but with a random age within m_outframe, so pre-aged particles start
        /// partway along their path.
        /// </summary>
        private void InitPos(long no, float tx, float ty)
        {
            ResetPos(no, tx, ty);
            PARAM_T pParam = (PARAM_T)m_pBase[no].pParam;
            pParam.age = (int)(frand() * m_outframe);
        }

        /// <summary>
        /// age is the spline sample time, age_temp records the age at a state change, pos_old is
        /// the previous position and vel is the base heading.
        /// </summary>
        class PARAM_T {
            public int age;
            public int age_temp;
            public int state;
            public Vector3 pos_old;
            public cs2ParticleVector3 vel;
            public cs2ParticleSpline spline = new cs2ParticleSpline();

            public PARAM_T() {}
        }

        private PARAM_T[] m_pParam;
        private int m_num;
        private int m_outframe;
        private float m_scale;
        private int m_chance;
        private int m_create;
        private int m_adjust;
        private int m_reset;
        private Vector2[] tbl_uv;
    }
}
