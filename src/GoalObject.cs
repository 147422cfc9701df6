/*
 * Goal tile that shows a closed or open sprite from either the normal set or the extra set, chosen
 * by whether Trap.param is nonzero. Discovery switches on the sandstar generator. Open creates a
 * child cover on first use and slides it frame by frame toward the requested ratio, scaling the
 * dungeon light along with it. Close swaps back to the closed sprite, hides the cover and sets the
 * light radius to zero.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// ゴール
/// </summary>
[RequireComponent(typeof(DungeonLight))]
[RequireComponent(typeof(SandstarGenerator))]
public class GoalObject : TrapObject {
    
    [System.Serializable]
    class GoalParts {
        public Sprite closeGoal;
        public Sprite openGoal;
        public Sprite cover;
    }

    [SerializeField]
    private GoalParts normalSprite;
    [SerializeField]
    private GoalParts extraSprite;
    [SerializeField]
    private float fillLight;

    private CoverParts coverParts;
    private Direction? openDir;
    private float openRatio;

    private GoalParts CurrentSprite { get => IsExtraGoal ? extraSprite : normalSprite; }

    public bool IsExtraGoal { get => Trap.param != 0; }


    void Start() {
        IsFound = Trap.found;
        Body.SetSprite(CurrentSprite.closeGoal);
    }

    /// <summary>
    /// Founders that are null or destroyed are rejected, as are goals already found, before the
    /// generator is switched on.
    /// </summary>
    public override bool OnBeFound(ThinkingChara founder) {
        if (!founder) {
            return false;
        }
        if(!base.OnBeFound(founder)) {
            return false;
        }
        IsFound = true;

        return true;
    }

    /// <summary>
    /// Write-only: true enables the generator and emits two bursts, while false only disables it.
    /// </summary>
    public bool IsFound {
        set {
            var stargenerator = GetComponent<SandstarGenerator>();
            stargenerator.enabled = value;

            if(value) {
                stargenerator.Generate(1f);
                stargenerator.Generate(1f);
            }
        }
    }

    /// <summary>
    /// カバーを開く
    /// </summary>
    public IEnumerator Open(Direction dir, float ratio) {
        // Only an increase animates. The first direction used is kept for all later calls, and
        // openRatio moves by FriendsUtil.Dt(30) each frame until it equals ratio.
        Body.SetSprite(CurrentSprite.openGoal);
        if (coverParts == null) {
            coverParts = CreateCover();
        }
        if (ratio > openRatio) {
            coverParts.gameObject.SetActive(true);
            if (openDir.HasValue) {
                dir = openDir.Value;
            }
            else {
                openDir = dir;
            }

            while (openRatio != ratio) {
                float value = Mathf.MoveTowards(openRatio, ratio, FriendsUtil.Dt(30));

                SetOpenRatio(dir, value);

                yield return null;
            }
        }
    }

    /// <summary>
    /// 開いている割合を入力
    /// </summary>
    private void SetOpenRatio(Direction dir, float ratio) {
        openRatio = ratio;
        coverParts.SetSlideStep(dir, ratio);

        // The light grows with the cover; for example, a fillLight of 4 at ratio 0.5 gives a
        // radius of 2.
        GetComponent<DungeonLight>().radius = fillLight * ratio;
    }

    public bool IsOpened(float ratio) {
        return ratio <= openRatio;
    }

    /// <summary>
    /// openRatio and openDir keep their values, so a later Open only animates toward a larger ratio
    /// and slides the same way.
    /// </summary>
    public void Close() {
        Body.SetSprite(CurrentSprite.closeGoal);
        if (coverParts != null) {
            coverParts.gameObject.SetActive(false);
        }

        GetComponent<DungeonLight>().radius = 0;
    }

    private CoverParts CreateCover() {
        var cover = new GameObject("Cover");
        cover.transform.parent = transform;
        coverParts = cover.AddComponent<CoverParts>();

        coverParts.SetSprite(CurrentSprite.cover);

        return coverParts;
    }

    public CoverParts Cover { get => coverParts; }
}
