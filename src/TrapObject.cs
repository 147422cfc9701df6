/*
 * Holds the serializable trap data and the behaviour shared by all traps: lazy lookup of the body
 * part, default sprite setup, and discovery, which marks the data found once and activates the
 * body.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Trap {
    public TrapID id;
    public bool found = false;
    public int param = 0;
    [TextArea(1, 2)]
    public string strInfo = "";
}

public class TrapObject : LyingObject {
    [SerializeField]
    private Trap trap = new Trap();
    /// <summary>
    /// 罠データ
    /// </summary>
    public Trap Trap { get => trap; }
    /// <summary>
    /// 壊せるトラップ
    /// </summary>
    public virtual bool IsBreakable { get => false; }

    /// <summary>
    /// The search includes inactive children, because discovery is what activates a body that may
    /// still be inactive.
    /// </summary>
    private TrapParts body_;
    /// <summary>
    /// ボディパーツ
    /// </summary>
    protected TrapParts Body {
        get {
            if (body_ == null) {
                body_ = GetComponentInChildren<TrapParts>(true);
            }
            return body_;
        }
    }

    public virtual void SetSprites(List<Sprite> sprites) {
        if ((sprites?.Count ?? 0) > 0) {
            Body.SetSprite(sprites[0]);
        }
    }

    public void SetTrap(Trap trap) {
        // Keeps the caller's Trap instance, so later changes to found or param show up in that
        // same object.
        this.trap = trap;

        // コンストラクタで発見状態の場合
        if (trap.found) {
            // 発見された扱いにする
            DiscoveryTrap();
        }
    }

    /// <summary>
    /// 発見された
    /// </summary>
    public override bool OnBeFound(ThinkingChara founder = null) {
        // Returns true only on the first discovery.
        if (trap.found) {
            return false;
        }
        trap.found = true;

        DiscoveryTrap();

        return true;
    }

    /// <summary>
    /// 罠を発見した扱い
    /// </summary>
    private void DiscoveryTrap() {
        if (Body != null) {
            Body.gameObject.SetActive(true);
        }
    }
}

internal static class TrapExt {
    /// <summary>
    /// Only Binder counts as dangerous.
    /// </summary>
    public static bool IsDanger(this TrapID id) => id is TrapID.Binder;
}
