/// <summary>
/// 他の行動に反応して起こす行動
/// </summary>
public interface IReactionCommand : IActionCommand
{
}
