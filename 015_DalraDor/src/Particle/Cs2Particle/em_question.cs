/*
 * Plays one squash-and-stretch "?" pop per particle and then keeps it idling with a repeated
 * wobble. Init reads the position, a flip flag, the scale and five phase lengths from p.param,
 * creates and attaches one PARAM_T per particle, and calls ResetPos on each to build a centred
 * quad at m_pos. Exec takes every particle through states 0–2 (stretch tall, squash wide, settle
 * back to m_scale). After that it alternates without end between state 3 (still) and state 4
 * (rocking about Z). The position is not animated; each frame it is rewritten as m_pos plus the
 * attach-position offset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalraDor.Particle.Cs2Particle
{
    /// <summary>
    /// パーティクル：おっこちゃん「？」
    /// </summary>
    public class em_question : Cs2ParticleBaseEx
    {
        /// <summary>
        /// 個別に管理するパラメータ
        /// </summary>
        class PARAM_T
        {
            public int age;
            /// <summary>
            /// Value of age when the current state began.
            /// </summary>
            public int age_temp;
            /// <summary>
            /// States 0–2 run once; after that, 3 and 4 alternate.
            /// </summary>
            public int state;
            /// <summary>
            /// Resting tilt from ResetPos, −0.5 or +0.5 depending on m_flip; state 4 restores it at
            /// the end of each wobble.
            /// </summary>
            public float rot;
        }
        private cs2ParticleVector3 m_pos;
        /// <summary>
        /// 0 or 1 after Init; it chooses the sign of the resting tilt.
        /// </summary>
        private int m_flip;
        private float m_scale;
        /// <summary>
        /// Phase lengths in age ticks, shared by all particles.
        /// </summary>
        private int m_state0frame;
        private int m_state1frame;
        private int m_state2frame;
        private int m_state3frame;
        private int m_state4frame;

        private PARAM_T[] m_pParam;
        private int m_num;
        private float m_base_y;

        /// <summary>
        /// Attach position minus screen centre, added to m_pos every frame.
        /// </summary>
        private cs2ParticleVector3 m_vAdjust;
        private cs2ParticleVector3 m_vTemp;
        private cs2ParticleVector3 m_vPlaneBase;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public em_question()
        {
            m_pParam = null;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~em_question()
        {
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="p"></param>
        public override void Init(INITPARAM p)
        {
            int i;

            // カウンタ構造体を作成する
            if (m_pParam == null)
            {
                m_pParam = new PARAM_T[p.count];
                for (i = 0; i < m_pParam.Length; i++)
                {
                    m_pParam[i] = new PARAM_T();
                }
            }

            // エフェクトを登録
            if (!Attach(p.count, 1, m_pParam))
            {
                return;
            }

            // パラメータ設定
            m_pos.x = p.param[0];
            m_pos.y = p.param[1];
            m_pos.z = 0.0f;
            // Any nonzero param[2] becomes 1.
            m_flip = (int)p.param[2];
            if (m_flip == 0)
            {
                m_flip = 0;
            }
            else
            {
                m_flip = 1;
            }
            // Percentage, so 100 is full size; values are raised to at least 0.001.
            m_scale= (p.param[3] / 100.0f);
            if (m_scale < 0.001f)
            {
                m_scale = 0.001f;
            }
            // Lengths of the five states, in order 0 to 4.
            m_state0frame = (int)p.param[4];
            m_state1frame = (int)p.param[5];
            m_state2frame = (int)p.param[6];
            m_state3frame = (int)p.param[7];
            m_state4frame = (int)p.param[8];

            // キャラの基準
            m_vPlaneBase.x = (p.screen_width / 2);
            m_vPlaneBase.y = (p.screen_height / 2);
            m_vPlaneBase.z = 0;
            m_base_y = p.height * 0.5f;

            // リセットをかける
            if (m_pBase != null)
            {
                // Puts every particle back in state 0 at m_pos, invisible.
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
            int diff,i;
            int alpha;
            float rot;

            if (m_pBase == null)
            {
                return;
            }

            float dt = (float)(frame - before);

            //キャラの移動に合わせてエフェクトを移動させるらしい？
            m_vAdjust.x = vAttachPLPos.x - m_vPlaneBase.x;
            m_vAdjust.y = vAttachPLPos.y - m_vPlaneBase.y;

            // Every attached particle animates from the first call; there is no gradual release
            // here.
            for (i = 0; i < m_numBase; i++)
            {
                PARAM_T param = (PARAM_T)m_pBase[i].pParam;
                Cs2ParticleBase.PARTICLE P = m_pBase[i].pPtcl;
                switch (param.state)
                {
                    case 0: // どーんにゅ

                        // With m_scale 1, y stretches from 1 to 1.5, x narrows from 1 to 0.4, and
                        // alpha rises from 0 to 128 over m_state0frame.
                        diff = (int)(param.age - param.age_temp);
                        rot = LinearInt(m_scale, m_scale * 1.5f, 0, m_state0frame, diff);
                        P.scale.y = rot;
                        rot = LinearInt(m_scale, m_scale * 0.4f, 0, m_state0frame, diff);
                        P.scale.x = rot;
                        alpha = (int)LinearInt(0.0f, 128.0f, 0, m_state0frame, diff);
                        P.col.a = (byte)alpha;
                        if (diff > m_state0frame)
                        {
                            param.state = 1;
                            param.age_temp = param.age;
                        }
                        break;

                    case 1: // どーん！
                        diff = (int)(param.age - param.age_temp);
                        // Carries on from where state 0 ended: y falls from 1.5 to 0.5, x widens
                        // from 0.4 to 2.4, and alpha reaches 255.
                        rot = LinearInt(m_scale * 1.5f, m_scale * 0.5f , 0, m_state1frame, diff);
                        P.scale.y = rot;
                        rot = LinearInt(m_scale * 0.4f, m_scale * 2.4f, 0, m_state1frame, diff);
                        P.scale.x = rot;
                        alpha = (int)LinearInt(128.0f, 255.0f, 0, m_state1frame, diff);
                        P.col.a = (byte)alpha;
                        if (diff > m_state1frame)
                        {
                            param.state = 2;
                            param.age_temp = param.age;
                        }
                        break;

                    case 2: //（落ちていく）

                        diff=(int)(param.age- param.age_temp);
                        rot = LinearInt(0, m_base_y, 0, m_state2frame, diff);
                        // Both axes settle back to m_scale (y 0.5→1.0, x 2.4→1.0), and alpha stays
                        // at its state-1 value.
                        rot = LinearInt(m_scale * 0.5f, m_scale * 1.0f, 0, m_state2frame, diff);
                        P.scale.y = rot;
                        rot = LinearInt(m_scale * 2.4f, m_scale * 1.0f, 0, m_state2frame, diff);
                        P.scale.x = rot;
                        if ( diff > m_state2frame)
                        {
                            param.state = 3;
                            param.age_temp = param.age;
                        }
                        break;

                    case 3: // どん！ｗｍ（停止）

                        diff = (int)(param.age - param.age_temp);
                        // Idle: nothing changes until m_state3frame ticks have passed.
                        if (diff > m_state3frame)
                        {
                            param.state = 4;
                            param.age_temp = param.age;
                        }
                        break;

                    case 4: //（震えてる）

                        diff = (int)(param.age - param.age_temp);
                        // Each tick adds cos(2π·diff/m_state4frame)/50 to rot.z, at most ±0.02 per
                        // step, with one cosine period per wobble. For example, with 20 frames,
                        // diff 0 adds 0.02 and diff 5 adds 0. m_state4frame is a divisor, so it
                        // needs to be nonzero.
                        rot = cos(((2.0f * PI) / m_state4frame) * diff)/50.0f;

                        P.rot.z += rot;
                        if (diff > m_state4frame)
                        {
                            // Returns to state 3 and restores the exact resting tilt, which
                            // discards whatever the summed steps left over. The 3↔4 loop has no
                            // exit.
                            param.state = 3;
                            P.rot.z = param.rot;
                            param.age_temp = param.age;
                        }
                        break;
                }
                // The position is assigned, not added to, so the offset does not build up.
                P.pos.x = m_pos.x + m_vAdjust.x;
                P.pos.y = m_pos.y + m_vAdjust.y;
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

           
            // anchor.y is minus half the texture height; this method leaves anchor.x as it was.
            P.anchor.y = (-ty*0.5f);

            // Four corners of a tx × ty quad centred on the origin, with x and y signs 0 (−,−), 1
            // (+,−), 2 (−,+) and 3 (+,+).
            for(int i = 0; i < 4; i++)
            {
                switch (i)
                {
                    case 0:
                        P.p[i].v.x = -(tx / 2.0f);
                        P.p[i].v.y = -(ty / 2.0f);
                        P.p[i].v.z = 0;
                        break;
                    case 1:
                        P.p[i].v.x = (tx / 2.0f);
                        P.p[i].v.y = -(ty / 2.0f);
                        P.p[i].v.z = 0;
                        break;
                    case 2:
                        P.p[i].v.x = -(tx / 2.0f);
                        P.p[i].v.y = (ty / 2.0f);
                        P.p[i].v.z = 0;
                        break;
                    case 3:
                        P.p[i].v.x = (tx / 2.0f);
                        P.p[i].v.y = (ty / 2.0f);
                        P.p[i].v.z = 0;
                        break;
                }
            }

            P.pos.x = m_pos.x;
            P.pos.y = m_pos.y;
            P.pos.z = 0.0f;

            P.scale.x = m_scale;
            P.scale.y = m_scale;
            P.scale.z = 1.0f;

            // m_flip 0 rests at −0.5, otherwise +0.5. The wobble in state 4 is measured from this
            // value.
            if (m_flip == 0)
            {
                param.rot = -0.5f;
            }
            else
            {
                param.rot = 0.5f;
            }
            P.rot.z = param.rot;
            P.col.a = 0;

            // age and age_temp are both zero, so state 0 starts with diff 0.
            param.age = 0;
            param.age_temp = 0;
            param.state = 0;
        }
    }
}
