/// <summary>
/// 段差の上り下りや移動方法を持つもの
/// </summary>
public interface IQuarterMovable
{
    /// <summary>
    /// Steps and attacks are split into separate up and down values, so climbing up and dropping
    /// down can have different limits.
    /// </summary>
    int UpStep { get; }
    int DownStep { get; }
    int UpAttack { get; }
    int DownAttack { get; }
    MoveType MoveType { get; }
    bool IsDanger(Trap trap);
}
