/*
 * A dungeon step that sets every tile to one height and one type, both chosen at construction,
 * with defaults of 1 and MetaType.None.
 */
namespace RandomDungeon
{
    public class FlatStep : IRandomDungeonStep
    {
        private readonly MetaType meta;
        private readonly int flatHeight = 1;

        public FlatStep(int height = 1, MetaType meta = MetaType.None) {
            flatHeight = height;
            this.meta = meta;
        }

        public void Run(ref FieldDataMeta data) {
            for (int i = 0; i < data.rows * data.columns; ++i) {
                data.heights[i] = flatHeight;
                data.types[i] = meta;
            }
        }
    }
}
