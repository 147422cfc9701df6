/*
 * Patrol target cell, with a negative row or column meaning none, plus a step counter.
 */
using System;

[Serializable]
public class PatrolParam {
    public int r;
    public int c;
    public int count;
}
