/*
 * Stamps another FieldDataMeta onto this one at a row/column offset, skipping rows and columns
 * that ValidR or ValidC reject. Types are always copied from the sub field, while heights are
 * combined according to MergeType.
 */
using UnityEngine;

namespace RandomDungeon
{
    public class SubFieldStep : IRandomDungeonStep
    {
        public enum MergeType
        {
            Add,
            Average,
            Overwrite,
        }

        private readonly int offsetR;
        private readonly int offsetC;
        FieldDataMeta subData;
        MergeType type;
        public SubFieldStep(FieldDataMeta data, int offset_r, int offset_c, MergeType type = MergeType.Overwrite)
        {
            this.subData = data;
            this.offsetR = offset_r;
            this.offsetC = offset_c;
            this.type = type;
        }
        public void Run(ref FieldDataMeta data)
        {
            for (int subR = 0; subR < subData.rows; subR++)
            {
                var mr = subR + offsetR;
                if (data.ValidR(mr))
                {
                    for (int subC = 0; subC < subData.columns; subC++)
                    {
                        var mc = subC + offsetC;
                        if (data.ValidC(mc))
                        {
                            data.types[data.Index(mr, mc)] = subData.types[subData.Index(subR, subC)];
                            var hs = subData.heights[subData.Index(subR, subC)];
                            switch (type)
                            {
                                // Add sums the sub height and the existing height.
                                case MergeType.Add: hs += data.heights[data.Index(mr, mc)]; break;
                                // Average rounds halves up, so 3 and 4 give 4; Overwrite has no
                                // case and keeps the sub height as is.
                                case MergeType.Average: hs = (hs + data.heights[data.Index(mr, mc)] + 1) / 2; break;
                            }

                            data.heights[data.Index(mr, mc)] = hs;
                        }
                    }
                }
            }
        }
    }
}
