/*
 * Animates a set of "!" marks that appear to the left and right of the point in p.param[0..1];
 * each mark fades in while sliding along a short path, holds, fades out and is then re-placed with
 * new random values. Init reads the position, the scale and three phase lengths, creates one
 * PARAM_T per particle, hands them to Attach and calls ResetPos on every particle. Exec releases
 * particles a few at a time and moves each released one through its state machine by the elapsed
 * frame count. Every particle is shifted by the same offset, which is the attach position's
 * distance from the screen centre.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.Particle.Cs2Particle
{
    /// <summary>
    /// パーティクル：おっこちゃん「！」
    /// </summary>
    public class em_oko : Cs2ParticleBaseEx
    {
        /// <summary>
        /// 個別に管理するパラメータ
        /// </summary>
        class PARAM_T
        {
            /// <summary>
            /// Ticks since ResetPos, advanced by the frame delta in Exec; both the spline lookup
            /// and the phase timing are read from it.
            /// </summary>
            public int age;
            /// <summary>
            /// Value of age when the current state began, so age - age_temp is the time spent in
            /// that state.
            /// </summary>
            public int age_temp;
            /// <summary>
            /// 0 is fade-in, 1 is hold and 2 is fade-out; 10, or any other value, sends Exec to the
            /// default case, which calls ResetPos.
            /// </summary>
            public int state;
            /// <summary>
            /// Tilt set in ResetPos: 0.5 to 1.0 in size, negative for even-numbered particles. It
            /// also turns the direction of the spline.
            /// </summary>
            public float rot;

            /// <summary>
            /// Two-point path from the spawn point outward along the tilt, rebuilt on every
            /// ResetPos.
            /// </summary>
            public cs2ParticleSpline spline;
            /// <summary>
            /// Per-particle phase lengths, each 50–100% of the Init values, so the marks fall out
            /// of step with each other.
            /// </summary>
            public int state0frame;
            public int state1frame;
            public int state2frame;
        }
        private cs2ParticleVector3 m_pos;
        private int m_flip;
        private float m_scale;
        private float m_length;
        private int m_chance;
        private int m_create;
        private int m_state0frame;
        private int m_state1frame;
        private int m_state2frame;

        /// <summary>
        /// One PARAM_T per particle, created on the first Init only and passed to Attach; later
        /// Init calls reuse the same array.
        /// </summary>
        private PARAM_T[] m_pParam;
        /// <summary>
        /// Number of particles that Exec animates. It starts at 1 and grows by m_create at random,
        /// up to m_numBase.
        /// </summary>
        private int m_num;
        /// <summary>
        /// Multiplier on the spawn offsets and the spline length: 1.0 when the texture is taller
        /// than 256, otherwise 0.5.
        /// </summary>
        private float m_halfsize;

        /// <summary>
        /// Attach position minus screen centre, worked out in each Exec and added to every particle
        /// after its position has been set.
        /// </summary>
        private cs2ParticleVector3 m_vAdjust;
        private cs2ParticleVector3 m_vTemp;
        private cs2ParticleVector3 m_vPlaneBase;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public em_oko()
        {
            m_pParam = null;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~em_oko()
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="p"></param>
        public override void Init(INITPARAM p)
        {
            int i;

            // 管理構造体を作成する
            if (m_pParam == null)
            {
                m_pParam = new PARAM_T[p.count];
                for (i = 0; i < p.count; i++)
                {
                    m_pParam[i] = new PARAM_T();
                    m_pParam[i].spline = new cs2ParticleSpline();
                }
            }

            // エフェクトを登録
            if (!Attach(p.count, 1, m_pParam))
            {
                return;
            }

            m_pos.x = p.param[0];
            m_pos.y = p.param[1];
            m_pos.z = 0.0f;
            // param[2] is a percentage, so 150 becomes 1.5; anything below 0.1% is raised to
            // 0.001, which keeps the scale positive.
            m_scale = (p.param[2] / 100.0f);
            if (m_scale < 0.001f)
            {
                m_scale = 0.001f;
            }
            m_state0frame = (int)p.param[3];
            m_state1frame = (int)p.param[4];
            m_state2frame = (int)p.param[5];

            // Gives about a 1-in-3 chance per Exec call of releasing another particle. The clamp
            // keeps the value within 1..60 if the constant is changed.
            m_chance = 3;
            if (m_chance < 1)
            {
                m_chance = 1;
            }
            if (m_chance > 60)
            {
                m_chance = 60;
            }
            m_create = 1;
            m_num = 1;
            if (p.height > 256.0f)
            {
                m_halfsize = 1.0f;
            }
            else
            {
                m_halfsize = 0.5f;
            }

            // キャラの基準
            m_vPlaneBase.x = (p.screen_width / 2);
            m_vPlaneBase.y = (p.screen_height / 2);
            m_vPlaneBase.z = 0;


            // リセットをかける
            if (m_pBase != null)
            {
                // Every particle gets its placement and spline here, but Exec animates only the
                // first m_num of them.
                for (i = 0; i < m_numBase; i++)
                {
                    ResetPos(i, p.width, p.height);
                }
            }
        }

        /// <summary>
        /// 実行
        /// エフェクトが管理する基底パーティクルに対して
        /// 変更を加える場合はここで行う
        /// </summary>
        public override void Exec(EXECPARAM p, int before, int frame)
        {
            int diff;
            int i;
            int alpha;

            if (m_pBase == null)
            {
                return;
            }
            float dt = (float)(frame - before);

            //キャラの移動に合わせてエフェクトを移動させるらしい？
            m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
            m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;

            // When rand() % 3 is 0, m_create (1) more particle joins the active count, which is
            // capped at m_numBase.
            if ((rand() % m_chance) == 0)
            {
                m_num += m_create;
            }
            if (m_num > m_numBase)
            {
                m_num = m_numBase;
            }

            // Particles at index m_num or above keep the zero alpha that ResetPos gave them until
            // they are released.
            for (i = 0; i < m_num; i++)
            {
                PARAM_T param = (PARAM_T)m_pBase[i].pParam;
                Cs2ParticleBase.PARTICLE P = m_pBase[i].pPtcl;
                switch (param.state)
                {
                    case 0:
                        // Time spent in fade-in; alpha comes from LinearInt between 0 and 255 over
                        // 0..state0frame.
                        diff = param.age - param.age_temp;
                        m_vTemp = param.spline.getPosition(param.age);
                        P.pos.x = m_vTemp.x;
                        P.pos.y = m_vTemp.y;
                        alpha = (int)LinearInt(0.0f, 255.0f, 0, param.state0frame, diff);
                        P.col.a = (byte)alpha;
                        // The test is a strict >, so a state ends one tick after diff reaches its
                        // length. Rebasing age_temp makes the next state count from zero.
                        if (diff > param.state0frame)
                        {
                            param.state = 1;
                            param.age_temp = param.age;
                        }
                        break;

                    case 1:
                        diff = param.age - param.age_temp;
                        // Hold: alpha stays at its fade-in value while the mark keeps following
                        // the spline.
                        m_vTemp = param.spline.getPosition(param.age);
                        P.pos.x = m_vTemp.x;
                        P.pos.y = m_vTemp.y;
                        if (diff > param.state1frame)
                        {
                            param.state = 2;
                            param.age_temp = param.age;
                        }
                        break;

                    case 2:
                        diff = param.age - param.age_temp;
                        m_vTemp = param.spline.getPosition(param.age);
                        P.pos.x = m_vTemp.x;
                        P.pos.y = m_vTemp.y;
                        // Fade-out from 255 to 0. The spline was built over
                        // state0frame+state1frame, so this phase asks for positions beyond that
                        // span.
                        alpha = (int)LinearInt(255.0f, 0.0f, 0, param.state2frame, diff);
                        P.col.a = (byte)alpha;
                        if (diff > param.state2frame)
                        {
                            // 10 matches no case, so the next Exec reaches default and re-places
                            // the particle.
                            param.state = 10;
                            param.age_temp = param.age;
                        }
                        break;

                    default:
                        ResetPos(i, p.width, p.height);
                        break;
                }
                // This runs after the spline or ResetPos has written the position, so the offset
                // does not build up from frame to frame.
                P.pos.x += m_vAdjust.x;
                P.pos.y += m_vAdjust.y;
                // dt is frame - before, so skipped frames advance the animation by that many
                // ticks.
                param.age += (int)dt;
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        public override void Stop(STOPPARAM p)
        {
        }

        /// <summary>
        /// パーティクルリセット
        /// </summary>
        private void ResetPos(long no, float tx, float ty)
        {
            PARAM_T param = (PARAM_T)m_pBase[no].pParam;
            Cs2ParticleBase.PARTICLE P = m_pBase[no].pPtcl;
            // Anchor at the centre of the tx × ty texture.
            P.anchor.x = (tx * 0.5f);
            P.anchor.y = (ty * 0.5f);

            // Random scale between 60% and 100% of m_scale. For example, with m_scale 1.0 and
            // frand() 0.5 it is 0.5*0.4 + 0.6 = 0.8.
            P.scale.x = (m_scale * frand()) * 0.4f + (m_scale * 0.6f);
            P.scale.y = P.scale.x;
            P.scale.z = 1.0f;

            // ステート0～2のカウントするフレームを50～100%でランダムにして「！」が微妙に違う動きにして違和感を下げる
            param.state0frame = (int)((m_state0frame * frand()) * 0.5f + (m_state0frame * 0.5f));
            param.state1frame = (int)((m_state1frame * frand()) * 0.5f + (m_state1frame * 0.5f));
            param.state2frame = (int)((m_state2frame * frand()) * 0.5f + (m_state2frame * 0.5f));

            // 回転量をランダムにして「！」が微妙に違う動きにして違和感を下げる
            param.rot = 0.5f + (frand()*0.5f);
            // Even indices get a negative tilt and spawn left of m_pos; odd indices spawn right of
            // it. In both cases y is lowered by 120–250 units times scale and halfsize. For
            // example, m_pos (400,300), m_scale 1, halfsize 0.5 and frand() 0 give (225,240) for
            // an even index.
            if ((no % 2) == 0)
            {
                param.rot = param.rot * -1.0f;
                P.pos.x = m_pos.x - ((350.0f + frand() * 200.0f) * m_scale * m_halfsize);
                P.pos.y = m_pos.y - ((120.0f + frand() * 130.0f) * m_scale * m_halfsize);
                // Each index gets its own depth, 0.1 apart.
                P.pos.z = -(no * 0.1f);
            }
            else
            {
                P.pos.x = m_pos.x + ((350.0f + frand() * 200.0f) * m_scale * m_halfsize);
                P.pos.y = m_pos.y - ((120.0f + frand() * 130.0f) * m_scale * m_halfsize);
                P.pos.z = -(no * 0.1f);
            }
            P.rot.z = param.rot;
            // The particle starts invisible, and fade-in in Exec raises its alpha.
            P.col.a = 0;

            // Travel distance is 100–200 units times m_scale and m_halfsize. m_length only holds
            // this value while the spline is built.
            m_length = 100.0f + (frand()*100.0f);
            m_length = m_length * m_scale * m_halfsize;

            cs2ParticleVector3 P0 = new cs2ParticleVector3(P.pos.x, P.pos.y, P.pos.z);
            param.spline.reset();
            param.spline.addSpline(P0);
            // The unit vector (0,-1,0) is rotated by rot about Z, and the end point is start +
            // direction * m_length.
            cs2ParticleVector3 P1 = new cs2ParticleVector3(0.0f, -1.0f, 0.0f);
            cs2ParticleMatrix3 M = new cs2ParticleMatrix3();
            M.setZRotation(param.rot);
            M.transform(P1, out P0);
            P0 = P0 * m_length + P.pos;
            param.spline.addSpline(P0);

            // Spline time covers fade-in plus hold. The age fields are then zeroed so that state 0
            // begins.
            param.spline.build(param.state0frame + param.state1frame, 10.0f);

            param.age = 0;
            param.age_temp = 0;
            param.state = 0;
        }
    }
}
