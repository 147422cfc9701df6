/// <summary>
/// 見つかるまで隠れているトラップ
/// </summary>
public interface IHidableTrap : IMineTrap
{
    /// <summary>
    /// Becomes true once the hidden trap has been found.
    /// </summary>
    bool IsTrapFound { get; }
}
