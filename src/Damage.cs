/*
 * Describes one effect applied to a character: nullable stat changes, an optional status and an
 * attribute, from which Type derives a single category. Fields left null mean no change and are
 * skipped by the classification. Busy and Idle count outstanding work, so a coroutine can yield
 * WaitReleased until every Busy has been matched by an Idle.
 */
using UnityEngine;
using System.Collections;

public class Damage:IIdlingObject
{
	public enum DamageType
	{
		none ,damage, heavy , repair , enbuf , debuf , growth , destatus, noEffect
	}
	public enum Attribute
	{
		normal, //normal damage
		heavy ,
		critical,
		bonus ,
		food , //by food
		eyepower , //by eye
		fullup , //by food is normal, but full up
		miss , //normal but miss
		invalid , //by invalid food
		warp, //warp wind (zero)
		fire, //fire power (size wave)
	}
	public IBattlable attacker ;
	public Attribute attr = Attribute.normal;
	public int? hp;
	public int? sp ;
	public int? level;
	public int? hpMax;
	public int? spMax;
	public int? strMax;
	public int? dexMax;
	public int? intMax ;
	public int? lukMax;
	public CharaStatus? status ;
	public bool IsStatusRepair ;

	public Damage(IBattlable attacker = null, int? hp = null, int? hpMax = null , int? sp = null, int? spMax = null , CharaStatus? status = null)
	{
		this.attacker = attacker;
		this.hp = hp;
		this.hpMax = hpMax;
		this.sp = sp;
		this.spMax = spMax;
		this.status = status;
	}


	/// <summary>
	/// The attribute is checked first, then the status, then the stat values. For example, status
	/// Health with IsStatusRepair false gives noEffect.
	/// </summary>
	public DamageType Type
	{
		get {
			if(attr == Attribute.heavy || attr == Attribute.critical){
				return DamageType.heavy;
			} else if(status != null) {
				if(IsStatusRepair){
					return DamageType.destatus;
				}else{
					switch(status.Value){
						case CharaStatus.Health:
							return DamageType.noEffect;
						case CharaStatus.DoubleAction:
						case CharaStatus.Wild:
						case CharaStatus.Ghost:
						case CharaStatus.Lucky:
						case CharaStatus.GrowUp:
						case CharaStatus.Swimmable:
						case CharaStatus.HealUp:
							return DamageType.enbuf;
						default:
							return DamageType.debuf;
					}
				}
			}
			else {
				DamageType? type = null;
				EvalDamage(ref type , hp);
				EvalDamage(ref type , sp);
				EvalGrowth(ref type , hpMax);
				EvalGrowth(ref type , spMax);
				EvalGrowth(ref type , strMax);
				EvalGrowth(ref type , dexMax);
				EvalGrowth(ref type , intMax);
				EvalGrowth(ref type , lukMax);
					
				return type ?? DamageType.none;
			}
		}
	}

	/// <summary>
	/// Once any value has set damage, the type stays damage. Otherwise a positive value means
	/// damage and zero or negative means repair, so hp -5 followed by sp 3 ends as damage.
	/// </summary>
	void EvalDamage(ref DamageType? type , int? value)
	{
		if(value == null){
			return ;//変更なし
		}
		if(type != DamageType.damage){
			type = value.Value > 0 ? DamageType.damage : DamageType.repair ;
		}
	}
	/// <summary>
	/// Same rule, but a non-positive value gives growth and overwrites an earlier repair. hp -5
	/// then hpMax 2 yields damage, while hp -5 then hpMax -2 yields growth.
	/// </summary>
	void EvalGrowth(ref DamageType? type , int? value)
	{
		if(value == null){
			return ;//変更なし
		}
		if(type != DamageType.damage){
			type = value.Value > 0 ?  DamageType.damage : DamageType.growth ;
		}
	}

	/// <summary>
	/// A count that has gone below zero also reads as idle.
	/// </summary>
	public bool IsIdling => BusyCount <= 0;

	public int BusyCount { get; private set; }

	public void Busy() {
		BusyCount++;
	}

	public void Idle() {
		BusyCount--;
	}

    public IEnumerator WaitReleased() {
		return new WaitUntil(() => IsIdling);
    }

}
