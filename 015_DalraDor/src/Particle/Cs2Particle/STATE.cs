namespace DalraDor.Particle.Cs2Particle
{
    /// <summary>
    /// s_080107 の粒子の状態 (MAIN → BLINK → OUT → END)
    /// </summary>
    public enum STATE
    {
        MAIN,
        BLINK,
        OUT,
        END,
    }
}
