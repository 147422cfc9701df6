/*
 * Decides what a character does each turn. Think clears the per-turn option data. It then either
 * returns Stay once when a stay order is pending, or calls the subclass's ThinkImpl and records
 * the result in prevJudge. The owning character is found lazily by searching this object and its
 * parents, and is held through a weak reference so the brain does not keep it alive. JudgeParam is
 * a string-keyed bag of typed values carried in the option. RethinkAttackNeeds can turn a Walk
 * judgment into a Hand attack when an attack target stands on the tile being walked to.
 */
using System.Collections.Generic;
using UnityEngine;

public class BodyReference
{
	private System.WeakReference<ThinkingChara> chara;

	public BodyReference( ThinkingChara chara )
	{
		this.chara = new System.WeakReference<ThinkingChara>( chara );
	}

	/// <summary>
	/// Returns null once the character has been collected, and the Brain, Eye and Ear shortcuts
	/// below then return null as well.
	/// </summary>
	public ThinkingChara Body {
		get { 
			if( !chara.TryGetTarget( out var obj ) ) {
				return null;
			}
			else {
				return obj;
			}
		}
	}

	public Brain Brain {
		get { return Body?.Brain; }
	}

	public InsightEye Eye {
		get { return Body?.Eye; }
	}

	public SoundEar Ear {
		get { return Body?.Ear; }
	}
}

public abstract class Brain : MonoBehaviour
{
	[SerializeField]
	public BrainJudge prevJudge;

	public class JudgeOption
	{
		public Direction? targetDir;
		public QuarterObject targetChara;
		public JudgeParam param = new JudgeParam();
	}

	/// <summary>
	/// Cleared at the start of every Think, so a target or parameter from the previous turn never
	/// carries into the next judgment.
	/// </summary>
	public JudgeOption option = new JudgeOption();

	// ライフサイクル
	private BodyReference owner = null;

	// 外部から上書きされる属性
	private bool stayOrder = false;

	protected abstract BrainJudge ThinkImpl();

	public ThinkingChara Body { 
		get { 
			// When no parent ThinkingChara exists, owner stays null and the search runs again on
			// every read; the setter replaces the cache and skips the search.
			if( owner == null ) {
				var chara = GetComponentInParent<ThinkingChara>();
				if( chara ) {
					owner = new BodyReference( chara );
				}
			}
			return owner?.Body;
		}
		set {
			owner = new BodyReference( value );
		}
	}

	public BrainJudge Think()
	{
		// The option is cleared before the stay check, so even a forced Stay comes back with an
		// empty option.
		option.targetDir = null;
		option.targetChara = null;
		option.param.Reset();

		// A pending stay order is consumed by this call only, and prevJudge keeps its old value in
		// that case.
		if( stayOrder ) {
			stayOrder = false;
			return BrainJudge.Stay;
		}

		return prevJudge = ThinkImpl();
	}

	public virtual void OnListen( ThinkingChara owner, MessageType type )
	{
	}

	public void StayOrder()
	{
		stayOrder = true;
	}

	public void ResetStayOrder()
	{
		stayOrder = false;
	}

	public static T Make<T>( bool is_active ) where T : Brain
	{
		// The active state is set before AddComponent, so with is_active false Unity defers the
		// new component's Awake until the object is activated.
		var gameObject = new GameObject( typeof( T ).Name );
		gameObject.SetActive( is_active );
		return gameObject.AddComponent<T>();
	}

	public virtual MessageType? GetHelpMessage( IBattlable attacker )
	{
		return null;
	}
};

public class JudgeParam
{
	/// <summary>
	/// Created on the first Set; Reset clears it but keeps the instance for reuse.
	/// </summary>
	private Dictionary<string,object> param;

	public void Set<T>( string key, T value )
	{
		if( param == null ) {
			param = new Dictionary<string,object>();
		}

		if( param.ContainsKey( key ) ) {
			param[key] = value;
		}
		else {
			param.Add( key, value );
		}
	}

	public T Get<T>( string key, T default_value )
	{
		if( TryGet<T>( key, out T value ) ) {
			return value;
		}
		else {
			return default_value;
		}
	}

	public bool TryGet<T>( string key, out T value )
	{
		if( param != null && param.TryGetValue( key, out var obj ) ) {
			// Unboxing throws InvalidCastException when the stored type differs, e.g. a value
			// stored as int and read as long.
			value = (T)obj;
			return true;
		}
		value = default( T );
		return false;
	}

	public void Reset()
	{
		param?.Clear();
	}
}

public static class BrainExt
{
	public static bool RethinkAttackNeeds( this Brain brain, ThinkingChara actor, ref BrainJudge judge )
	{
		// Returns false and leaves judge untouched unless every check passes. Example: an actor at
		// (3,4) walking in a direction with R() 1 and C() 0 checks the character at (4,4).
		if( judge != BrainJudge.Walk || brain.option.targetDir == null ) {
			return false;
		}

		if( actor.IsDark || actor.IsShine ) {
			return false;
		}
		if( !actor.IsAttackableDirection( actor, brain.option.targetDir.Value ) ) {
			return false;
		}

		var target = DungeonEngine.ctrl.GetCharaAt( 
			actor.R + brain.option.targetDir.Value.R(), 
			actor.C + brain.option.targetDir.Value.C() 
		);
		if( target == null || !actor.IsAttackTarget( target ) ) {
			return false;
		}

		brain.option.targetChara = target;
		judge = BrainJudge.Hand;
		return true;
	}
}
