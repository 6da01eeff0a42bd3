/*
 * Emits particles from one fixed start point along short straight spline paths that fan out to the
 * left and right. Each particle fades in, then fades out, with a squash-and-stretch wobble. Init
 * maps the parameter array onto the start position, scale, spread width and angle, and three phase
 * lengths, then resets every pool slot. Exec may raise the active count and moves each active
 * particle through hidden, fade-in and fade-out states by its age. It then shifts the particle by
 * the offset of the attached position from the screen centre. A particle that has finished fading
 * out is rebuilt by ResetPos on its next Exec.
 */
namespace DalraDor.Particle.Cs2Particle {
    public class warukira : Cs2ParticleBaseEx
    {
        public warukira()
        {
            m_pParam = null;
        }

        ~warukira()
        {
        }

        public override void Init(INITPARAM p)
        {
            // The per-particle data, including each spline, is created on the first Init only.
            if(m_pParam == null){
                m_pParam = new PARAM_T[p.count];
                for(int i=0; i < p.count; i++){
                    m_pParam[i] = new PARAM_T();
                    m_pParam[i].spline = new cs2ParticleSpline();
                }
            }

            if(!Attach(p.count, 1, m_pParam))
            {
            }
            else
            {

                m_start_pos.x = p.param[0];
                m_start_pos.y = p.param[1];
                m_start_pos.z = 0;

                // param[2] is a percentage. It is floored at 0.001 so particles never get zero
                // scale.
                m_scale = p.param[2] / 100f;
                if( m_scale < 0.001f)
                {
                    m_scale = 0.001f;
                }

                m_width = p.param[3];
                m_angle = p.param[4];

                // The three phase lengths in frames (hidden, fade-in, fade-out) are floored at 0.
                m_visibleframe = (int)p.param[5];
                if(m_visibleframe < 0){
                    m_visibleframe = 0;
                }
                m_moveframe = (int)p.param[6];
                if(m_moveframe < 0){
                    m_moveframe = 0;
                }
                m_outframe = (int)p.param[7];
                if(m_outframe < 0){
                    m_outframe = 0;
                }

                m_num = 1;
                // Starting from one active particle, a fixed 1-in-5 test per Exec adds one more.
                m_chance = 5;
                m_create = 1;
                m_init = 0;

                // Screen centre, which Exec uses as the reference the attached position is
                // measured from.
                m_vPlaneBase.x = p.screen_width / 2f;
                m_vPlaneBase.y = p.screen_height / 2f;
                m_vPlaneBase.z = 0f;

                if(m_pBase != null)
                {
                    if(m_init != 0)
                    {
                        m_num = (int)m_numBase / 2;

                        for(int i=0; i < m_num; i++){
                            InitPos(i, p.width, p.height);
                        }
                        for(int i=m_num; i < m_numBase; i++){
                            ResetPos(i, p.width, p.height);
                        }
                    }
                    else
                    {
                        m_num = 1;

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
                float t = frame - before;

                // Offset of the attached position from the screen centre. It is added after the
                // spline sample each frame, so it does not accumulate.
                m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
                m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;

                if(rand() % m_chance == 0)
                {
                    m_num += m_create;
                }
                if(m_num > m_numBase)
                {
                    m_num = m_numBase;
                }

                for(int i=0; i < (int)m_num; i++){

                    PARAM_T pParam = (PARAM_T)m_pBase[i].pParam;
                    PARTICLE Pptr = m_pBase[i].pPtcl;

                    const float TRI_SCALE = 30f;
                    int alpha;
                    int local_frame = 0;
                    switch(pParam.state)
                    {
                    // State 0 is hidden, since ResetPos set alpha to 0. Age starts at
                    // m_visibleframe, so with t of 1 and m_visibleframe 10, the check fails at age
                    // 10 and passes on the next call at age 11.
                    case 0:
                        m_vTemp = pParam.spline.getPosition(pParam.age);
                        Pptr.pos.x = m_vTemp.x;
                        Pptr.pos.y = m_vTemp.y;
                        Pptr.pos.z = m_vTemp.z;
                        if(pParam.age > m_visibleframe)
                        {
                            pParam.state = 1;
                            pParam.age_temp = pParam.age;
                        }
                        break;

                    case 1:
                        // local_frame counts frames since entering this state. It drives the alpha
                        // ramp, which is given as 0 to 255 over 0 to m_moveframe.
                        local_frame = pParam.age - pParam.age_temp;
                        m_vTemp = pParam.spline.getPosition(pParam.age);
                        Pptr.pos.x = m_vTemp.x;
                        Pptr.pos.y = m_vTemp.y;
                        Pptr.pos.z = m_vTemp.z;
                        // The triangle wave widens x by a fifth of its value and narrows y by a
                        // tenth, around the particle's base scale.
                        Pptr.scale.x = pParam.scale + (TriWave(pParam.age, TRI_SCALE) / 5f);
                        Pptr.scale.y = pParam.scale - (TriWave(pParam.age, TRI_SCALE) / 10f);
                        Pptr.scale.z = 1f;
                        alpha = (int)LinearInt(0f, 255f, 0f, m_moveframe, local_frame);
                        Pptr.col.a = (byte)alpha;
                        if(local_frame > m_moveframe)
                        {
                            pParam.state = 2;
                            pParam.age_temp = pParam.age;
                        }
                        break;

                    case 2:
                        local_frame = pParam.age - pParam.age_temp;
                        m_vTemp = pParam.spline.getPosition(pParam.age);
                        Pptr.pos.x = m_vTemp.x;
                        Pptr.pos.y = m_vTemp.y;
                        Pptr.pos.z = m_vTemp.z;
                        Pptr.scale.x = pParam.scale + (TriWave(pParam.age, TRI_SCALE) / 5f);
                        Pptr.scale.y = pParam.scale - (TriWave(pParam.age, TRI_SCALE) / 10f);
                        Pptr.scale.z = 1f;
                        // The ramp is reversed, 255 to 0 over m_outframe frames, before the
                        // particle moves to state 3.
                        alpha = (int)LinearInt(255f, 0f, 0f, m_outframe, local_frame);
                        Pptr.col.a = (byte)alpha;
                        if(local_frame > m_outframe)
                        {
                            pParam.state = 3;
                            pParam.age_temp = pParam.age;
                        }
                        break;

                    // State 3, or any other value, rebuilds the particle. That resets its age to
                    // m_visibleframe before the age step below.
                    default:
                        ResetPos(i, p.width, p.height);
                        break;
                    }

                    Pptr.pos.x += m_vAdjust.x;
                    Pptr.pos.y += m_vAdjust.y;

                    pParam.age += (int)t;
                }
            }
        }

        public override void Stop(STOPPARAM p)
        {
        }

        /// <summary>
        /// Places particle no at the start point, fully transparent, with a random scale between
        /// half of m_scale and all of it, and builds its two-point path.
        /// </summary>
        private void ResetPos(long no, float tx, float ty)
        {
            PARAM_T pParam = (PARAM_T)m_pBase[no].pParam;
            PARTICLE Pptr = m_pBase[no].pPtcl;

            Pptr.anchor.x = tx * 0.5f;
            Pptr.anchor.y = ty * 0.5f;

            Pptr.pos.x = m_start_pos.x;
            Pptr.pos.y = m_start_pos.y;
            // Each higher index sits 0.1 further back in z, so index 3 gets -0.3.
            Pptr.pos.z = m_start_pos.z - (((float)no) * 0.1f);

            pParam.scale = base.frand() * m_scale * 0.5f + 0.5f * m_scale;
            Pptr.scale.x = pParam.scale;
            Pptr.scale.y = pParam.scale;
            Pptr.scale.z = 1;

            Pptr.col.a = 0;


            cs2ParticleVector3 Start;
            // Even indexes head toward +x and odd ones toward -x.
            if(no % 2 == 0)
            {
                Start.x = 1;
            }
            else
            {
                Start.x = -1;
            }
            Start.y = 0;
            Start.z = 0;
            cs2ParticleVector3 Vel = default(cs2ParticleVector3);


            // Holds m_angle in degrees, since it is passed to Deg2Rad.
            float p_radian = m_angle;

            cs2ParticleVector3 ap;
            // ap and bp are the base direction rotated by -angle and +angle. For (1,0) and an
            // angle of 30 they are (0.866, -0.5) and (0.866, 0.5), so the x gap is 0 and the y gap
            // is 1. Vel.y then lands within plus or minus 0.5 before normalizing.
            ap.x = ((Start.x * base.cos(base.Deg2Rad(-p_radian))) - (Start.y * base.sin(base.Deg2Rad(-p_radian))));
            ap.y = ((Start.x * base.sin(base.Deg2Rad(-p_radian))) + (Start.y * base.cos(base.Deg2Rad(-p_radian))));
            ap.z = 0;
            cs2ParticleVector3 bp;
            bp.x = ((Start.x * base.cos(base.Deg2Rad(p_radian))) - (Start.y * base.sin(base.Deg2Rad(p_radian))));
            bp.y = ((Start.x * base.sin(base.Deg2Rad(p_radian))) + (Start.y * base.cos(base.Deg2Rad(p_radian))));
            bp.z = 0;

            float len = base.sqrt(base.pow(bp.x - ap.x, 2));
            Vel.x = (float)(base.frand() * len - len / 2);
            Vel.x += Start.x;
            len = base.sqrt(base.pow(bp.y - ap.y, 2));
            Vel.y = (float)(base.frand() * len - len / 2);
            Vel.y += Start.y;
            Vel.z = 0;
            Vel.normalize();
            // The direction is scaled to between m_width and twice m_width, then added to the
            // start point to give the end of the path.
            Vel = Vel * (base.frand() * m_width + m_width);
            Vel.x += m_start_pos.x;
            Vel.y += m_start_pos.y;
            Vel.z += m_start_pos.z;

            pParam.spline.reset();
            pParam.spline.addSpline(m_start_pos);
            pParam.spline.addSpline(Vel);
            // The path spans all three phases. Since age starts at m_visibleframe, sampling begins
            // that far along it.
            pParam.spline.build(m_visibleframe + m_moveframe + m_outframe, 1.0f);


            pParam.frame = m_visibleframe + m_moveframe + m_outframe;
            pParam.age = m_visibleframe;
            pParam.age_temp = 0;
            pParam.state = 0;
        }

        /// <summary>
        /// Like ResetPos, but with a random age across all three phases. State advances by one when
        /// age passes m_visibleframe, which also makes the particle opaque, and by one more when
        /// age passes m_moveframe.
        /// </summary>
        private void InitPos(long no, float tx, float ty)
        {
            ResetPos(no, tx, ty);
            PARAM_T pParam = (PARAM_T)m_pBase[no].pParam;
            PARTICLE Pptr = m_pBase[no].pPtcl;

            pParam.age = (int)(frand() * ((float)m_visibleframe + (float)m_moveframe + (float)m_outframe));

            if(pParam.age > m_visibleframe)
            {
                pParam.state++;
                pParam.age_temp += m_visibleframe;
                Pptr.col.a = 255;
            }
            if(pParam.age > m_moveframe)
            {
                pParam.state++;
                pParam.age_temp += m_moveframe;
            }
        }

        /// <summary>
        /// scale is the base that Exec wobbles around, and frame is the total path length in
        /// frames.
        /// </summary>
        class PARAM_T {
            public int age;
            public int age_temp;
            public int state;
            public float scale;
            public float frame;
            public cs2ParticleSpline spline;

            public PARAM_T() {}
        }
        private float m_scale;
        private int m_visibleframe;
        private int m_moveframe;
        private int m_outframe;
        private int m_chance;
        private int m_create;
        private int m_init;
        private int m_addblend;
        private float m_width;
        private float m_angle;
        PARAM_T[] m_pParam;
        cs2ParticleVector3 m_start_pos;
        int m_num;

        private cs2ParticleVector3 m_vAdjust;
        private cs2ParticleVector3 m_vTemp;
        private cs2ParticleVector3 m_vPlaneBase;
    }
}
