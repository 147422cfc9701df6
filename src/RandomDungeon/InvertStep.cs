/*
 * Mirrors every height around baseHeight and clamps at 0: with base 5, height 7 becomes 3 and
 * height 12 becomes 0.
 */
using UnityEngine;

namespace RandomDungeon
{
    public class InvertStep : IRandomDungeonStep
    {
        private readonly int baseHeight;

        public InvertStep(int base_height)
        {
            this.baseHeight = base_height;
        }

        public void Run(ref FieldDataMeta data)
        {
            for (int i = 0; i < data.heights.Length; i++)
            {
                var h = baseHeight + (baseHeight - data.heights[i]);

                data.heights[i] = Mathf.Max(0, h);
            }
        }
    }
}
