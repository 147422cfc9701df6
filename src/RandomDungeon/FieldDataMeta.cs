/*
 * Holds a rows-by-columns grid as two flat arrays, tile heights and tile types, each rows*columns
 * long.
 */
namespace RandomDungeon
{
    public class FieldDataMeta
    {
        public int rows;
        public int columns;

        public int[] heights;
        public MetaType[] types;

        public FieldDataMeta(int rows, int columns) {
            this.rows = rows;
            this.columns = columns;

            heights = new int[this.rows * this.columns];
            types = new MetaType[this.rows * this.columns];
        }
    }
}
