/*
 * Moves each main particle along a two-point spline from a start point to a point offset in +y. It
 * fades the particle in and, while it moves, drops a short-lived trail particle from its pSub list
 * on each update. Init reads the parameters and calls ResetPos for every particle, which sets the
 * start state and builds its spline. Exec then advances each main particle through its states,
 * claims and ages the trail particles, and shifts everything by the offset between vAttachPLPos
 * and the screen centre. Exec depends on the fields Init fills (start point, scale, state lengths,
 * half-size factor, screen centre), so Init must run first.
 */
using UnityEngine;

namespace DalraDor.Particle.Cs2Particle
{
    public class em_sweat : Cs2ParticleBaseEx
    {
        /// <summary>
        /// Per-particle data: age counts frames, and age_temp records the age at the last state
        /// change, so age - age_temp is the time spent in the current state. The main-particle code
        /// reads spline; the trail code reads pos.
        /// </summary>
        private class PARAM_T
        {
            public int age;

            public int age_temp;

            public int state;

            public cs2ParticleSpline spline;

            public cs2ParticleVector3 pos;
        }

        /// <summary>
        /// Start point from param[0] and param[1]; z stays 0.
        /// </summary>
        private cs2ParticleVector3 m_pos;

        private float m_scale;

        /// <summary>
        /// Frames of the fade-in state; together with m_state1frame it also sets the spline span.
        /// </summary>
        private int m_state0frame;

        private int m_state1frame;

        private PARAM_T[] m_pParam;

        /// <summary>
        /// 1 when p.height exceeds 256, otherwise 0.5; it scales the distance the spline covers.
        /// </summary>
        private float m_halfsize;

        /// <summary>
        /// Offset from the screen centre to vAttachPLPos, recomputed on every Exec.
        /// </summary>
        private cs2ParticleVector3 m_vAdjust;

        private cs2ParticleVector3 m_vTemp;

        private cs2ParticleVector3 m_vPlaneBase;

        public em_sweat()
        {
            m_pParam = null;
        }

        ~em_sweat()
        {
        }

        public override void Init(INITPARAM p)
        {
            if (m_pParam == null)
            {
                int i;
                // Allocated only once; a later Init reuses the same entries and their splines.
                m_pParam = new PARAM_T[p.count];
                for (i = 0; i < p.count; i++)
                {
                    m_pParam[i] = new PARAM_T();
                    m_pParam[i].spline = new cs2ParticleSpline();
                }
            }
            // Nothing is configured when Attach fails; m_pBase is still checked afterwards before
            // any particle is touched.
            if (Attach(p.count, p.count, m_pParam))
            {
                m_pos.x = p.param[0];
                m_pos.y = p.param[1];
                m_pos.z = 0f;
                // Turns a percentage into a factor: param[2] = 50 gives 0.5, and results below
                // 0.001 are raised to 0.001.
                m_scale = p.param[2] / 100f;
                if (m_scale < 0.001f)
                {
                    m_scale = 0.001f;
                }
                m_state0frame = (int)p.param[3];
                m_state1frame = (int)p.param[4];
                if (p.height > 256f)
                {
                    m_halfsize = 1f;
                }
                else
                {
                    m_halfsize = 0.5f;
                }
                m_vPlaneBase.x = p.screen_width / 2f;
                m_vPlaneBase.y = p.screen_height / 2f;
                m_vPlaneBase.z = 0f;
                if (m_pBase != null)
                {
                    for (int no = 0; no < m_numBase; no++)
                    {
                        ResetPos(no, p.width, p.height);
                    }
                }
            }
        }

        public override void Exec(EXECPARAM p, int before, int frame)
        {
            if (m_pBase == null)
            {
                return;
            }
            // Ages advance by this amount, truncated to int.
            float elapsedFrames = frame - before;
            m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
            m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;
            for (int i = 0; i < m_numBase; i++)
            {
                PARAM_T param = (PARAM_T)m_pBase[i].pParam;
                PARTICLE pPtcl = m_pBase[i].pPtcl;
                int state = param.state;
                if (state != 0)
                {
                    // State 1 keeps following the spline without changing alpha, and after
                    // m_state1frame frames it moves to state 10.
                    if (state == 1)
                    {
                        int stateAge = param.age - param.age_temp;
                        m_vTemp = param.spline.getPosition(param.age);
                        pPtcl.pos.x = m_vTemp.x;
                        pPtcl.pos.y = m_vTemp.y;
                        if (stateAge > m_state1frame)
                        {
                            param.state = 10;
                            param.age_temp = param.age;
                        }
                    }
                    else
                    {
                        // States above 1 keep following the spline. No branch returns a particle
                        // to state 0, so ResetPos is only reached from Init.
                        m_vTemp = param.spline.getPosition(param.age);
                        pPtcl.pos.x = m_vTemp.x;
                        pPtcl.pos.y = m_vTemp.y;
                    }
                }
                else
                {
                    // State 0 follows the spline and passes 0 and 255 to LinearInt over
                    // m_state0frame frames to set alpha. Once more than m_state0frame frames have
                    // passed, it records the age and enters state 1.
                    int stateAge = param.age - param.age_temp;
                    m_vTemp = param.spline.getPosition(param.age);
                    pPtcl.pos.x = m_vTemp.x;
                    pPtcl.pos.y = m_vTemp.y;
                    int alpha = (int)LinearInt(0f, 255f, 0f, m_state0frame, stateAge);
                    pPtcl.col.a = (byte)alpha;
                    if (stateAge > m_state0frame)
                    {
                        param.state = 1;
                        param.age_temp = param.age;
                    }
                }
                // While the main particle is in state 0 or 1, one idle trail entry (state 0) is
                // claimed per update. It stores the main particle's spline position before the
                // offset is added and is drawn 1 unit lower in z.
                for (int j = 0; j < m_pBase[i].numSub; j++)
                {
                    if (param.state > 1)
                    {
                        break;
                    }
                    PARAM_T subParam = (PARAM_T)m_pBase[i].pSub[j].pParam;
                    if (subParam.state == 0)
                    {
                        subParam.pos.x = pPtcl.pos.x;
                        subParam.pos.y = pPtcl.pos.y;
                        subParam.pos.z = pPtcl.pos.z;
                        m_pBase[i].pSub[j].pPtcl.pos = pPtcl.pos;
                        m_pBase[i].pSub[j].pPtcl.pos.z -= 1f;
                        subParam.state = 1;
                        break;
                    }
                }
                // Each active trail particle is held at its stored point, with alpha from
                // LinearInt(30, 0) over 22 frames. Once its age passes 25 it goes back to idle; at
                // one frame per update that happens after 26 updates. The offset is re-added from
                // the stored point each time, so the trail follows the attach position.
                for (int k = 0; k < m_pBase[i].numSub; k++)
                {
                    PARAM_T subParam = (PARAM_T)m_pBase[i].pSub[k].pParam;
                    if (subParam.state == 0)
                    {
                        continue;
                    }
                    m_pBase[i].pSub[k].pPtcl.pos.x = subParam.pos.x;
                    m_pBase[i].pSub[k].pPtcl.pos.y = subParam.pos.y;
                    int alpha = (int)LinearInt(30f, 0f, 0f, 22f, subParam.age);
                    m_pBase[i].pSub[k].pPtcl.col.a = (byte)alpha;
                    subParam.age += (int)elapsedFrames;
                    if (subParam.age > 25)
                    {
                        m_pBase[i].pSub[k].pPtcl.col.a = 0;
                        subParam.age = 0;
                        subParam.state = 0;
                    }
                    m_pBase[i].pSub[k].pPtcl.pos.x += m_vAdjust.x;
                    m_pBase[i].pSub[k].pPtcl.pos.y += m_vAdjust.y;
                }
                // The spline rewrites pos on every update, so adding the offset here does not
                // accumulate. It is added after the trail copied pos, so the stored points exclude
                // it.
                pPtcl.pos.x += m_vAdjust.x;
                pPtcl.pos.y += m_vAdjust.y;
                param.age += (int)elapsedFrames;
            }
        }

        public override void Stop(STOPPARAM p)
        {
        }

        /// <summary>
        /// Sets main particle no to its starting state and does the same for its trail entries: the
        /// anchor goes to the centre of the tx by ty area, the position to m_pos, alpha to 0, and
        /// the trail entries become idle.
        /// </summary>
        private void ResetPos(long no, float tx, float ty)
        {
            PARAM_T param = (PARAM_T)m_pBase[no].pParam;
            PARTICLE pPtcl = m_pBase[no].pPtcl;
            pPtcl.anchor.x = tx * 0.5f;
            pPtcl.anchor.y = ty * 0.5f;
            pPtcl.pos.x = m_pos.x;
            pPtcl.pos.y = m_pos.y;
            pPtcl.pos.z = 0f;
            pPtcl.scale.x = m_scale;
            pPtcl.scale.y = pPtcl.scale.x;
            pPtcl.scale.z = 1f;
            pPtcl.col.a = 0;
            cs2ParticleVector3 target = default(cs2ParticleVector3);
            param.spline.reset();
            param.spline.addSpline(m_pos);
            target.x = m_pos.x;
            // The drop distance is 150 * m_scale * m_halfsize: param[2] = 100 with p.height = 300
            // gives 150, and with p.height = 200 gives 75.
            target.y = m_pos.y + (150f * m_scale * m_halfsize);
            param.spline.addSpline(target);
            // The spline spans states 0 and 1 together.
            param.spline.build(m_state0frame + m_state1frame, 10f);
            param.age = 0;
            param.age_temp = 0;
            param.state = 0;
            for (int i = 0; i < m_pBase[no].numSub; i++)
            {
                PARAM_T param2 = (PARAM_T)m_pBase[no].pSub[i].pParam;
                param2.age = 0;
                param2.state = 0;
                m_pBase[no].pSub[i].pPtcl.anchor = pPtcl.anchor;
                m_pBase[no].pSub[i].pPtcl.pos = pPtcl.pos;
                m_pBase[no].pSub[i].pPtcl.scale = pPtcl.scale;
                m_pBase[no].pSub[i].pPtcl.col.a = 0;
            }
        }
    }
}
