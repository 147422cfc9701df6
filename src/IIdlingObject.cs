/// <summary>
/// 待機中か処理中かを管理するもの
/// </summary>
public interface IIdlingObject
{
    /// <summary>
    /// Idle and Busy change the state, and IsIdling and BusyCount report it.
    /// </summary>
    bool IsIdling { get; }
    int BusyCount { get; }
    void Idle();
    void Busy();
}
