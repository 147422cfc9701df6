/// <summary>
/// Tracks the player's heat sensor value and raises Dirty whenever it changes. Clear lowers the
/// flag, which starts out raised.
/// </summary>
public class PartsRenderContext {
    public bool Dirty { get; private set; } = true;

    public float HeatSensor = -1;

    public void Update(PlayerChara chara) {
        Update(ref HeatSensor, chara.HeatSensor);
    }

    public void Clear() {
        Dirty = false;
    }

    void Update<T>(ref T member, T value) where T : System.IEquatable<T> {
        if (!member.Equals(value)) {
            Dirty = true;
            member = value;
        }
    }
}
