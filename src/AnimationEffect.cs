/*
 * Enumerates animation effect kinds; values run from 0 in declaration order, so inserting a member
 * renumbers the later ones.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public enum AnimationEffect
{
    ///<summary>ぴょんと飛び上がる</summary>
    Jelly,
    ///<summary>寝煙</summary>
    SleepSmoke,
    NinjaSmoke,
    Rock,
    Tornade,
    ///<summary>ともしび</summary>
    Fire,
    Magic,
    Bulb,
    InkSmoke,
    ///<summary>吹雪</summary>
    Snow,
}
