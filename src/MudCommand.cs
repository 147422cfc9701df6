/*
 * Throws mud that spoils one random item in the front character's pocket. CanDo needs the skill
 * and hand conditions plus a MudType under "mud". Fire animates and pops a jelly effect on the
 * front tile at pose attack2. Only a player that has pocket items and is not knocked down is
 * affected. A player wearing Mudllien instead receives a Health-status damage; otherwise the
 * MudType picks a filter and a change, and DirtyItem chooses the item and applies the change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MudCommand : SingletonBehaviour<MudCommand>, IActionCommand {

	public enum MudType {
		dirty,
		poison,
		white,
		destroy,
	}

	public string Name { 
		get { return "ドロかけ"; } 
	}

	public bool UseTurn { get { return true; } }

	protected static ActionCommandCondition condition = new ActionCommandCondition(
		physical : ActionCommandCondition.Physical.skill
	,	front : ActionCommandCondition.Front.hand
	);

	public bool CanDo(
		ThinkingChara actor, ActionContext context
	)
	{
		if( !condition.CanDo( actor, context ) ) {
			return false;
		}

		if( !context.param.TryGet<MudType>( "mud", out var mud ) ) {
			return false;
		}

		return true;
	}

	public IEnumerator Fire( ThinkingChara actor, ActionContext context )
	{
		actor.Rotate( context.dir );

		var frontMutex = new FrontIdlingMutex();
		yield return frontMutex.LockFront( actor, context.dir );

		yield return actor.ActionAsync( CharaAction.attack, 0f, ( pose ) => {
			if( pose == CharaAnimator.Pose.attack2 ) {
				actor.ActionCoroutine( 
					EffectFactory.Instance.PopEffect( 
						AnimationEffect.Jelly, 
						actor.R + context.dir.R(), 
						actor.C + context.dir.C()
					)
				);
			}
		});

		// A non-player or empty front gives null here, so only the animation plays.
		var player = frontMutex.Chara as PlayerChara;
		Damage damage = null;

		if( player != null ) {
			if( player.Pocket.Count != 0 ) {
				if( !player.IsKnockDown ) {
					if( context.param.TryGet<MudType>( "mud", out var mud ) ) {
						if( player.FindEquiped( ItemID.Mudllien ) != null ) {
							// With Mudllien equipped, the hit goes through the mutex and Receive
							// with status Health, and no item is touched.
							damage = new Damage( actor ) { status = CharaStatus.Health };
							frontMutex.AddDamage( damage );
							player.Receive( damage, context.dir );
						}
						else {
							switch( mud ) {
							case MudType.dirty :
								DirtyItem(
									player,
									( item ) => ItemIDExt.IsDirtyAble( item.id ),
									( item ) => item.IsDirty = true,
									NoticeType.ItemDirty
								);
								break;
							case MudType.poison :
								DirtyItem(
									player,
									( item ) => item.id.IsJapariman(),
									( item ) => {
										player.Pocket.Replace( item, new Item { id = ItemID.Poisonman } );
										player.OnNewItem( ItemID.Poisonman );
									},
									NoticeType.ItemPoisonman
								);
								break;
							case MudType.white :
								// Rolled once before DirtyItem so the notice type chosen below
								// matches what the action does.
								bool toWhite = FriendsUtil.RandBool( 45, 100 );
								DirtyItem(
									player,
									( item ) => item.id.IsBadge(),
									( item ) => { 
										if( toWhite ) {
											player.Pocket.Replace( item, new Item { id = ItemID.White, secret = false } );
											player.OnNewItem( ItemID.White );
										}
										else {
											// A badge that is not whitened loses one enhance level
											// instead.
											--item.enhance;
										}
									},
									toWhite ? NoticeType.ItemWhite : NoticeType.ItemMinus
								);
								break;
							case MudType.destroy :
								DirtyItem(
									player,
									( item ) => !item.id.IsFriends(),
									( item ) => { 
										player.Pocket.Replace( item, new Item { id = ItemID.MudBall, enhance = 1 } );
										player.OnNewItem( ItemID.MudBall );
									},
									NoticeType.ItemMud
								);
								break;
							}
						}
					}
				}
			}
		}

		// Reached on every branch, so the front lock is always waited on.
		yield return frontMutex.Wait();
	}

	private void DirtyItem(
		PlayerChara player, System.Predicate<Item> check, System.Action<Item> action, 
		NoticeType notice
	)
	{
		// With no matching item, only the miss sound and popup play, and the action never runs.
		var matched = player.Pocket.FindAll( check );
		if( matched == null || matched.Count == 0 ) {
			DungeonEngine.se.Ring( player, "miss" );
			DungeonEngine.ui.PopDamage( player, "MISS" );
			return;
		}

		var target = matched[FriendsUtil.Rand( 0, matched.Count )];
		DungeonEngine.se.Ring( player, "dirty" );
		DungeonEngine.ui.PopDamage( player, "DIRTY" );
		// The notice uses the chosen item's name before the action below replaces or changes it.
		DungeonEngine.ui.NotifyAsync( notice, player, target.DisplayName() );

		action( target );
	}
}
