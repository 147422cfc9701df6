/*
 * Provides a singleton IBattlable whose stats are fixed constants: HGT is 1 and every other
 * numeric stat is 0. Its tile bonus, attack, throw, pickup, achievement and growth callbacks all
 * do nothing.
 */
using System;

class DummayAttacker : SingletonBehaviour<DummayAttacker>, IBattlable
{
	public int HGT { get { return 1; } }
	public int STR { get { return 0; } }
	public int DEX { get { return 0; } }
	public int INT { get { return 0; } }
	public int ATK { get { return 0; } }
	public int THR { get { return 0; } }
	public int DEF { get { return 0; } }
	public int LUK { get { return 0; } }
	public int HIT { get { return 0; } }
	public int AGI { get { return 0; } }
	public int WGT { get { return 0; } }
	public int Manipulation { get { return 0; } }
	public int Clever { get { return 0; } }
	public int SelfSacrifice { get { return 0; } }
	public int FearMind { get { return 0; } }
	public bool IsCellien { get { return false; } }

	/// <summary>
	/// Returns no bonus for any tile, so terrain never changes this object's figures.
	/// </summary>
	public int GetTileBonus(Tile tile) { return 0; }
	public void AchieveAttack(IBattlable target) { }
	public void AchieveThrow(IBattlable target) { }
	public void AchieveHitItem(ItemID item) { }
	public void AchievePickUp(ItemID item) { }
	public void Achieve(PlayerAchieve.Type type) { }
	public void TryGrowAttack() { }
	public void TryGrowThrow() { }
	public void TryGrowLife() { }

	/// <summary>
	/// The only member that holds state: a plain auto-property that keeps whatever is assigned.
	/// </summary>
	public IBattlable DefeatedChara { get; set; }
}
