/*
 * Which targets a stalker follows, as combinable flags, and how eagerly, as a rate.
 */
using System;

[Serializable]
public class StalkingParam {
    public Target target;
    public float rate;

    [Flags]
    public enum Target {
        None = 0,
        Goal = 1 << 0,
        Araisan = 1 << 1,
        Fennec = 1 << 2,
        Friends = Araisan | Fennec,
    }
}
