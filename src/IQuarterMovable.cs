/// <summary>
/// 段差の上り下りや移動方法を持つもの
/// </summary>
public interface IQuarterMovable
{
    /// <summary>
    /// Largest rise allowed when moving. IsMovableStep accepts to - from up to this value.
    /// </summary>
    int UpStep { get; }
    /// <summary>
    /// Largest drop allowed when moving, given as a positive amount and compared against -(to -
    /// from).
    /// </summary>
    int DownStep { get; }
    /// <summary>
    /// Up and down limits used by IsAttackableStep. Unlike movement, Fly does not bypass them.
    /// </summary>
    int UpAttack { get; }
    int DownAttack { get; }
    MoveType MoveType { get; }
    bool IsDanger(Trap trap);
}

/// <summary>
/// スタンダードな挙動のコールバックをextensionとして定義
/// </summary>
public static class IQuarterMovableExt
{
	/// <summary>
	/// マスと高低差に基づく移動可否を判定
	/// </summary>
	/// <param name="mover"></param>
	/// <param name="tile"></param>
	/// <returns></returns>
	public static bool IsMovable(this ActionChara mover, Tile tile)
	{
		// The tile type is checked first. The height check runs only when H is 0 or more, so a
		// negative H lets the tile type alone decide.
		if (!IsMovableTile(mover, tile.Type))
		{
			return false;
		}
		if (mover.H >= 0 && !IsMovableStep(mover, mover.H, tile.height))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// マスと高低差に基づく移動可否を判定
	/// </summary>
	/// <param name="mover"></param>
	/// <param name="toTile"></param>
	/// <param name="fromHeight"></param>
	/// <returns></returns>
	public static bool IsMovable(this IQuarterMovable mover, Tile toTile, int fromHeight)
	{
		// Unlike the ActionChara overload, this one always checks the height step, so a fromHeight
		// of 0 or below always gives false.
		return IsMovableTile(mover, toTile.Type) && IsMovableStep(mover, fromHeight, toTile.height);
	}

	/// <summary>
	/// マスの種類に基づく移動可否を判定
	/// </summary>
	/// <param name="mover"></param>
	/// <param name="type"></param>
	/// <returns></returns>
	public static bool IsMovableTile(this IQuarterMovable mover, TileType type)
	{
		// A water tile is passable only for a Swim mover or for a QuarterObject that DungeonEngine
		// reports as already in water at its posQ. Any tile that is not water returns true
		// whatever the MoveType.
		if (type.IsWater())
		{
			// 遊泳は喫水線を無視できる
			if (mover.MoveType.HasFlag(MoveType.Swim))
			{
				return true;
			}
			var quarter = mover as QuarterObject;
			if (quarter != null && DungeonEngine.ctrl.InWater(quarter.posQ))
			{
				// 潜っている
				return true;
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// 高低差に基づいた移動可否を判定
	/// </summary>
	/// <param name="mover"></param>
	/// <param name="from"></param>
	/// <param name="to"></param>
	/// <returns></returns>
	public static bool IsMovableStep(this IQuarterMovable mover, int from, int to)
	{
		// 行けない場所である場合はfalse
		if (from <= 0 || to <= 0 || to >= 32)
		{
			// Heights of 0 or below and 32 or above are rejected before the Fly check, so even
			// flyers cannot enter them.
			return false;
		}

		// 飛行移動の場合は高低差を無視して移動可能
		if (mover.MoveType.HasFlag(MoveType.Fly))
		{
			return true;
		}

		// For example, going from 3 to 5 gives a step of 2, which is allowed when UpStep is at
		// least 2. Going from 5 to 1 gives -4, which needs DownStep of at least 4.
		var step = to - from;
		return step <= mover.UpStep && step >= -mover.DownStep;
	}

	/// <summary>
	/// Uses the same height bounds as IsMovableStep but applies UpAttack and DownAttack, with no
	/// Fly exemption.
	/// </summary>
	public static bool IsAttackableStep(this IQuarterMovable mover, int from, int to)
	{
		// 行けない場所である場合はfalse
		if (from <= 0 || to <= 0 || to >= 32)
		{
			return false;
		}

		var step = to - from;
		return step <= mover.UpAttack && step >= -mover.DownAttack;
	}

	public static bool IsAttackableDirection(this IQuarterMovable mover, ThinkingChara owner, Direction dir)
	{
		// Compares the owner's height with the cell one step away in dir. The limits come from
		// mover, not from owner.
		int from = owner.H;
		int to = DungeonEngine.ctrl.GetHeight(owner.R + dir.R(), owner.C + dir.C());
		return mover.IsAttackableStep(from, to);
	}
}
