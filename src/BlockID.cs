/*
 * Numbers block kinds with explicit jumps that leave 10, 18 and 19 unused; kCount is 25, one past
 * LandGate.
 */
using UnityEngine;
using UnityEngine.UI;

public enum BlockID {
	Empty,
	Lamp,
	Billboard,
	Tree,
	Pole,
	Rock,
	Rubble,
	CoverStone,
	CoverStone2,
	SandstarBlock,
	FireStand=11,
	FireStand1,
	FireStand2,
	LowerBlock,
	LowestBlock,
	SnowDaruma,
	SnowTree,
	Bush=20,
	SnowBush,
	Barrel,
	LandBush,
	LandGate,
	kCount=25,

}
