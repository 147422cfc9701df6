/// <summary>
/// IIdlingObject with one on/off busy flag that starts idle. Busy and Idle set the flag without
/// counting, and BusyCount reports 1 while busy and 0 when idle.
/// </summary>
public class DungeonPhaseTimer : IIdlingObject
{
    public int BusyCount
    {
        get
        {
            if (!IsIdling) return 1;
            return 0;
        }
    }

    public void Busy()
    {
        IsIdling = false;
    }

    public void Idle()
    {
        IsIdling = true;
    }

    public bool IsIdling { get; private set; } = true;
}
