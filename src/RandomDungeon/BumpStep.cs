/*
 * Nudges selected cells up or down by one height step, taking the choice of cells and direction
 * from the bits of two seed values.
 */
using UnityEngine;

namespace RandomDungeon
{
    public class BumpStep : IRandomDungeonStep
    {
        private readonly long upSeed;
        private readonly long downSeed;

        public BumpStep(long up_seed, long down_seed = 0)
        {
            this.upSeed = up_seed;
            this.downSeed = down_seed;
        }

        public void Run(ref FieldDataMeta data)
        {
            for (int i = 0; i < data.heights.Length; i++)
            {
                // Cell i is bumped when bit i%64 of upSeed is set; bit i%63 of downSeed then
                // lowers it instead of raising it (i=70 reads bits 6 and 7), and the result is
                // clamped at 0.
                if ((upSeed & 1L << (i % 64)) != 0)
                {
                    var h = data.heights[i];
                    if ((downSeed & 1L << (i % 63)) > 0)
                    {
                        h--;
                    }
                    else
                    {
                        h++;
                    }
                    data.heights[i] = Mathf.Max(0, h);
                }
            }
        }
    }
}
