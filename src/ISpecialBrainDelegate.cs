/// <summary>
/// 特殊な思考判断を差し込む
/// </summary>
public interface ISpecialBrainDelegate
{
    /// <summary>
    /// The result is nullable, and option is passed by ref, so implementers may change it.
    /// </summary>
    BrainJudge? JudgeSpecial(ThinkingChara actor, ref Brain.JudgeOption option);
}
