/// <summary>
/// キャラにどんなStatusが入ってるのかを見やすい形でプロパティとして見れるようにする
/// </summary>
internal interface ICharaPhysical
{
    /// <summary>
    /// Read-only views of character state; each implementer decides how every flag is computed.
    /// </summary>
    bool IsGiveUp { get; }
    bool IsKnockDown { get; }
    bool NearKnonkDown { get; }
    bool IsFallDown { get; }
    bool IsFarAway { get; }
    bool HasHitBox { get; }

    bool IsHungry { get; }
    bool NearHungry { get; }
    bool IsAngry { get; }
    bool IsDontAct { get; }
    bool IsDontMove { get; }
    bool IsShine { get; }
    bool IsDark { get; }
    bool IsPoison { get; }
    bool IsGhost { get; }
    bool IsStealth { get; }

    bool IsDrunk { get; }
    bool IsWild { get; }
    bool IsShallowSleep { get; }
    bool IsFeared { get; }
    bool IsMoveResist { get; }
    bool IsParalysis { get; }
    bool IsSkillLocked { get; }
    bool IsDownless { get; }
    bool IsWeak { get; }
    bool IsHitDown { get; }
    bool IsLucky { get; }
    bool IsSwimmable { get; }

    /// <summary>
    /// GrowFactor is an int and HealFactor is a float; the interface does not fix their scales.
    /// </summary>
    int GrowFactor { get; }

    float HealFactor { get; }

    /// <summary>
    /// These four flags can also be set, unlike the read-only ones above.
    /// </summary>
    bool IsBind { get; set; }
    bool IsSleep { get; set; }
    bool IsStayAbove { get; set; }
    bool IsGoaled { get; set; }
    /// <summary>
    /// Has type CharaStatus, a Flags enum, so several status bits can be combined in one value.
    /// </summary>
    CharaStatus TurnStatus { get; }
}
