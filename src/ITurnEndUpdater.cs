/// <summary>
/// Implementers do their per-turn work in OnEndTurn and return a bool.
/// </summary>
public interface ITurnEndUpdater
{
    bool OnEndTurn();
}
