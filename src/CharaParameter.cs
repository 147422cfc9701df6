/*
 * Holds one character's serializable stats as ParamValue fields, plus status, wait and move type.
 * Make builds a fresh instance and passes each argument to a field's Reset. NullParam is one
 * shared instance built by Make with all zeros.
 */
using UnityEngine;

[System.Serializable]
public class CharaParameter
{
	public CharaStatus status;
	public WaitTurn wait;
	public MoveType moveType;

	public ParamValue HP = new ParamValue( 20 );
	public ParamValue SP = new ParamValue( 20 );
	public ParamValue STR = new ParamValue( 1 );
	public ParamValue DEX = new ParamValue( 1 );
	public ParamValue INT = new ParamValue( 1 );
	public ParamValue AttackLv = new ParamValue( 1 );
	public ParamValue ThrowLv = new ParamValue( 1 );
	public ParamValue Step = new ParamValue( 2 );
	public ParamValue LUK = new ParamValue( 0 );
	public ParamValue Friendship = new ParamValue( 1 );
	public StatusTimers statusTimers = new StatusTimers();

	/// <summary>
	/// This is a single shared object. CharaParameter is a class, so changing a field through this
	/// reference changes it for every holder of the reference.
	/// </summary>
	public static readonly CharaParameter NullParam = Make( 0, 0, 0, 0, 0, 0, 0, CharaStatus.Health, MoveType.Walk );

	/// <summary>
	/// The argument order differs from the field order. ATK goes to AttackLv, THR goes to ThrowLv,
	/// and LUK comes before STEP. SP, INT and Friendship are always reset to 0 here, which replaces
	/// their field defaults.
	/// </summary>
	public static CharaParameter Make( int HP, int STR, int DEX, int ATK, int THR, int LUK, int STEP, CharaStatus status, MoveType moveType = MoveType.Walk )
	{
		var param = new CharaParameter();
		param.HP.Reset( HP );
		param.SP.Reset( 0 );
		param.STR.Reset( STR );
		param.DEX.Reset( DEX );
		param.INT.Reset( 0 );
		param.LUK.Reset( LUK );
		param.AttackLv.Reset( ATK );
		param.ThrowLv.Reset( THR );
		param.Friendship.Reset( 0 );
		param.Step.Reset( STEP );
		param.status = status;
		param.moveType = moveType;
		return param;
	}
}
