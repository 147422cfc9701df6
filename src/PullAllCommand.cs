/*
 * Black hole bottle for players. The item is removed and a vortex plays around the player. In the
 * vortex's callback, the partner is pulled beside the player and the free tiles of the player's
 * height area are collected by a breadth-first search. When that search finds at least two free
 * tiles, they go to MonsterHouseFactory with the pop recipe to build a house around the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PullAllCommand : SingletonBehaviour<PullAllCommand>, IActionCommand
{
    protected static ActionCommandCondition condition = new ActionCommandCondition(
        playerOnly: true,
        physical: ActionCommandCondition.Physical.skill
    );

    public string Name { get => "ブラックホール"; }
    public bool UseTurn { get => true; }

    public bool CanDo(ThinkingChara actor, ActionContext context)
    {
        return condition.CanDo(actor, context);
    }

    public IEnumerator Fire(ThinkingChara actor, ActionContext context)
    {
        return this.PullAll(actor as PlayerChara, context.item);
    }

    public IEnumerator PullAll(PlayerChara chara, Item item)
    {
        if (chara == null) { yield break; }
        chara.PocketErase(item);
        DungeonEngine.se.Ring(chara, "pon");
        yield return null;

        Vector3 center = chara.posQ;
        center.z += 1.5f;

        yield return EffectFactory.Instance.VortexEffect(center, () => {
            this.PullPartner(chara);

            var indexQueue = new HashSet<(int, int)>();
            this.FindSameHeightTile(chara.R, chara.C, ref indexQueue);
            // More than one free tile is needed, so a single free tile makes no house.
            if (indexQueue.Count > 1) {
                MonsterHouseFactory.Instance.MakeBlackHoleHouse(indexQueue, FriendsData.PopRecipe, chara);
            }
        });
    }

    private void PullPartner(PlayerChara chara)
    {
        PlayerChara partner = DungeonEngine.ctrl.GetPartnerChara(chara);
        // A lifted partner stays put, and so does the Araisan partner once it has fallen.
        if (partner == null || partner.IsLifted()) { return; }
        if (partner is FriendsAraisan && FriendsData.IsAraisanFallen) { return; }

        var r = chara.R;
        var c = chara.C;
        int prev_r = r;
        int prev_c = c;
        // Read before the partner is moved, so it reflects where the partner was beforehand.
        var fall = partner.IsFarAway;

        // Tries neighbour cells in the order EachDir yields from the player's facing, and stops at
        // the first reachable direction where the partner can be placed.
        foreach (var dir in chara.Dir.EachDir()) {
            if (chara.IsAttackableDirection(chara, dir)) {
                prev_r = r + dir.R();
                prev_c = c + dir.C();
                if (DungeonEngine.ctrl.TryPut(partner, prev_r, prev_c, true)) {
                    // A partner that was far away is faded in, has its pose reset and is told it
                    // was pulled in to join.
                    if (fall) {
                        partner.IsStayAbove = false;
                        partner.Fade(true);
                        partner.ResetPose();
                        partner.Ear.Listen(chara, MessageType.OnPullJoin);
                    }
                    break;
                }
            }
        }
    }

    private void FindSameHeightTile(int r, int c, ref HashSet<(int, int)> indexSet)
    {
        var height = DungeonEngine.ctrl.GetHeight(r, c);
        // Heights outside 1..31 yield nothing.
        if (height <= 0 || height >= 32) { return; }

        var indexQueue = new Queue<(int, int, Direction?)>();
        indexQueue.Enqueue((r, c, null));

        Direction? from = null;
        Direction dir = Direction.DL;
        HashSet<(int, int)> selected = new HashSet<(int, int)>();

        // Breadth-first flood: only cells at the start height are recorded, when free, and spread
        // further. For example, from height 5 a height-5 neighbour is expanded, while a height-6
        // neighbour is dequeued and dropped.
        while (indexQueue.Count > 0) {
            (r, c, from) = indexQueue.Dequeue();
            if (DungeonEngine.ctrl.GetHeight(r, c) == height) {
                if (DungeonEngine.ctrl.IsFreeTile(r, c)) {
                    indexSet.Add((r, c));
                }

                dir = Direction.DL;
                do {
                    // Skips the direction the cell was reached from; the dir.Inv() stored with
                    // each queued cell points back along that step.
                    if (dir != from) {
                        int nr = r + dir.R();
                        int nc = c + dir.C();
                        // selected keeps each neighbour from being queued more than once.
                        if (selected.Add((nr, nc))) {
                            indexQueue.Enqueue((nr, nc, dir.Inv()));
                        }
                    }
                    // Steps through each direction in Rot order, from DL round to DL again.
                    dir = dir.Rot();
                } while (dir != Direction.DL);
            }
        }
    }

    /// <summary>
    /// Debug helper that logs the current field as rows, with o for cells in the set and x for all
    /// others.
    /// </summary>
    private void Dump(HashSet<(int, int)> indexSet)
    {
        string str = "";
        var cols = FriendsData.CurrentField.columns;
        var rows = FriendsData.CurrentField.types.Length / cols;
        for (int r = 0; r < rows; r++) {
            for (int c = 0; c < cols; c++) {
                str += indexSet.Contains((r, c)) ? "o" : "x";
            }
            str += "\n";
        }
        Debug.Log(str);
    }
}
