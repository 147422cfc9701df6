/*
 * One random-dungeon generation step, which edits FieldDataMeta in place through ref.
 */
namespace RandomDungeon {
    /// <summary>
    /// ランダムダンジョン生成の1工程
    /// </summary>
    public interface IRandomDungeonStep {
        void Run(ref FieldDataMeta data);
    }
}
