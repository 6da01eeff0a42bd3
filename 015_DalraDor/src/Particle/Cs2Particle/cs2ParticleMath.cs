/*
 * Holds a single-precision pi for the particle code.
 */
namespace DalraDor.Particle.Cs2Particle
{
	/// <summary>
	/// パーティクル計算用の定数
	/// </summary>
	public static class cs2ParticleMath
	{
		public const float PI = 3.14159265f;
	}
}
