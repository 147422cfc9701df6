/*
 * Supports linking generated rooms. ContactSide measures the shared edge where two rectangles
 * touch. ConnectionChecker keeps one bit per room to track which rooms a series of links has
 * joined. RoomEntrance remembers entrance offsets per direction so that a new link near an old one
 * can reuse it. ContactSide is fixed once built, while the other two build up state over Connect
 * and TryGetEntrance calls that their later answers depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RandomDungeon;
using UnityEngine;

class ContactSide {
    public readonly int r;
    public readonly int c;
    public readonly Direction dir;
    public readonly int range;

    /// <summary>
    /// Touching is tested on x first, then on y. Either r or c becomes the line of room1 facing
    /// room2, and range is how far the two spans overlap on the other axis. Example: room1 x=5 and
    /// room2 x=2 width=3 give UR with r=5; y spans 0..6 and 4..10 then give c=4 and range=2.
    /// </summary>
    public ContactSide(RectInt room1, RectInt room2) {
        if (room1.x == room2.x + room2.width) {
            this.dir = Direction.UR;
            this.r = room1.x;
        } else if (room1.x + room1.width == room2.x) {
            this.dir = Direction.DL;
            this.r = room1.x + room1.width - 1;
        } else if (room1.y == room2.y + room2.height) {
            this.dir = Direction.UL;
            this.c = room1.y;
        } else if (room1.y + room1.height == room2.y) {
            this.dir = Direction.DR;
            this.c = room1.y + room1.height - 1;
        }
        if (this.dir == Direction.UR || this.dir == Direction.DL) {
            this.c = Mathf.Max(room1.y, room2.y);
            this.range = Mathf.Min(room1.y + room1.height, room2.y + room2.height) - this.c;
        } else {
            this.r = Mathf.Max(room1.x, room2.x);
            this.range = Mathf.Min(room1.x + room1.width, room2.x + room2.width) - this.r;
        }
    }

    /// <summary>
    /// A shared edge must be at least three cells long.
    /// </summary>
    public bool IsValid() {
        return range > 2;
    }

    public (int, int) GetStartPosition(int offset) {
        return (this.dir == Direction.UR || this.dir == Direction.DL)
            ? (this.r, this.c + offset) : (this.r + offset, this.c);
    }

    /// <summary>
    /// Picks dir.Rot() or dir.RotInv() by the sign of dist, flipping the choice when dir.IsLeft(),
    /// so positive and negative shifts turn opposite ways.
    /// </summary>
    public Direction GetParallelDir(int dist) {
        return (dist > 0) == this.dir.IsLeft()
            ? this.dir.RotInv() : this.dir.Rot();
    }

}

/// <summary>
/// Index i owns bit i. Connect writes the merged mask into both entries but leaves other members of
/// either group stale, so IsAllConnected must propagate unions itself.
/// </summary>
public class ConnectionChecker {
    readonly int length;
    readonly int[] connected;
    public int ConnectionCount { get; internal set; }

    public ConnectionChecker(int length) {
        this.length = length;
        connected = new int[this.length];
        for (int i = 0; i < this.length; i++) {
            this.connected[i] = 1 << i;
        }
    }

    public void Connect(int index0, int index1) {
        connected[index0] |= connected[index1];
        connected[index1] = connected[index0];
        // Counts every call, repeated pairs included.
        ConnectionCount++;
    }

    public bool IsAllConnected() {
        if (this.length < 2) {
            return true;
        }
        var all = (1 << this.length) - 1;
        var con = connected[0];
        // An index never passed to Connect still holds only its own bit and fails at once.
        // Otherwise masks that overlap con and add bits are folded in, and a pass that adds
        // nothing means some room is unreachable. Example with three rooms after Connect(0,1) and
        // Connect(1,2): connected[0] is 011 and the others are 111. The first pass folds 111 into
        // con, and the second stops on con == all.
        for (int k = 0; k < this.length; k++) {
            if (con == all) {
                break;
            }
            int C = con;
            for (int i = 1; i < this.length; i++) {
                if (connected[i] == 1 << i) {
                    return false;
                }
                int conC = con & connected[i];
                if (conC > 0 && conC != connected[i]) {
                    con |= connected[i];
                }
            }
            if (C == con) {
                return false;
            }
        }
        return con == all;
    }

}

public class RoomEntrance {
    readonly List<int>[] entrances = new List<int>[4];

    /// <summary>
    /// Searches two cells beyond the span from..to for a stored entrance. A hit is returned in
    /// corner and nothing is stored; otherwise from is recorded and returned. Lists are kept in
    /// descending order, so the largest match wins: with [7, 3] stored, a query of 4..5 searches
    /// 2..7 and yields 7.
    /// </summary>
    public bool TryGetEntrance(Direction dir, int from, int to, out int corner) {
        corner = from;
        if (HasEntrance(dir, Mathf.Min(from, to) - 2, Mathf.Max(from, to) + 2, out int c)) {
            corner = c;
            return true;
        }
        AddEntrance(dir, from);
        return false;
    }

    bool HasEntrance(Direction dir, int min, int max, out int corner) {
        var enrs = entrances[(int)dir];
        if (enrs != null) {
            foreach (var v in enrs) {
                if (min <= v && v <= max) {
                    corner = v;
                    return true;
                }
            }
        }
        corner = 0;
        return false;
    }

    void AddEntrance(Direction dir, int value) {
        if (entrances[(int)dir] == null) {
            entrances[(int)dir] = new List<int>();
        }
        entrances[(int)dir].Add(value);
        if (entrances[(int)dir].Count > 1) {
            entrances[(int)dir].Sort((v1, v2) => v2 - v1);
        }
    }
}
