/// <summary>
/// Relays brain-bound messages from other characters to the owner's brain, dropping those the owner
/// sent itself and any that arrive once its body is gone.
/// </summary>
public class SoundEar {

    BodyReference owner;

    public SoundEar (ThinkingChara owner) {
        this.owner = new BodyReference (owner);
    }

    public void Listen (ThinkingChara owner, MessageType type) {

        if (type.IsForBrain () == false) { return; }

        var body = this.owner.Body;
        if (body == null || body == owner) {
            return;
        }

        body.Brain.OnListen (owner, type);
    }
}
