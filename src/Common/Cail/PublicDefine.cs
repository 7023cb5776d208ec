/*
 * Clamps one side of a float against an int bound. A NaN value fails the comparison, so the limit
 * is returned.
 */
namespace Common.Cail
{
    public static class PublicDefine
    {
        /// <summary>取两者较小值（上限）</summary>
        public static float GetFloatMin(float value, int limit)
        {
            return value < limit ? value : limit;
        }

        /// <summary>取两者较大值（下限）</summary>
        public static float GetFloatMax(float value, int limit)
        {
            return value > limit ? value : limit;
        }
    }
}
