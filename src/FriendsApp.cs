/*
 * Holds app-wide constants and maps grid positions (row, column, height) to isometric world
 * coordinates. x moves 20 per unit of row minus column, y moves 10 per height or diagonal step,
 * and z layers sprites by tile and by ZOffsetOrder. It also builds version numbers and picks a
 * window size that is an integer multiple of 320x240.
 */
using UnityEngine;


public static class FriendsApp
{
	public enum StencilValue {
		Water = 1,
		Chara,
	}

    public static readonly int major_version = 1;
    public static readonly int minor_version = 1;
	public static readonly int windowAspectW = 320;
	public static readonly int windowAspectH = 240;

	public static readonly int demoLevel = 10;
	public static readonly bool demoMode = FriendsApp.demoLevel > 3;
	public static readonly bool AraisanModeEnable = !FriendsApp.demoMode;
	public static readonly bool AraisanUnknownEnable = true;
	public static readonly bool AraisanSecretEnable = true;

    public static int GetVersion() {
        // The % binds tighter than +, so with major 1 and minor 1 this yields 100 + 1 = 101.
        return major_version * 100 + minor_version % 100;
    }

    public static string GetVersionString() {
        // Gives "1.01" for version 1.1: one digit for the major, then the minor padded to two
        // digits.
        return major_version.ToString("D1") + "." + minor_version.ToString("D2");
    }


	public static void SetWindowSize(int rate)
	{
		// A positive rate opens a window at that multiple; for example, 3 gives 960x720.
		if (0 < rate) {
			Screen.SetResolution(FriendsApp.windowAspectW * rate, FriendsApp.windowAspectH * rate, false, 60);
			return;
		}

		rate = 1;
		foreach (Resolution res in Screen.resolutions) {
			// Keeps only modes that are exactly 4:3 and whose sides are whole multiples of 320 and
			// 240. 1280x960 gives rate 4, 1920x1080 is skipped, and with no match the full-screen
			// size stays 320x240.
			if (res.width * FriendsApp.windowAspectH == res.height * FriendsApp.windowAspectW &&
				res.width % FriendsApp.windowAspectW == 0 &&
				res.height % FriendsApp.windowAspectH == 0) {
				rate = Mathf.Max(rate, res.width / FriendsApp.windowAspectW);
			}
		}
		Screen.SetResolution(FriendsApp.windowAspectW * rate, FriendsApp.windowAspectH * rate, true, 60);
	}


	public const int unitWidth = 20;
	public const int unitHeight = 20;
	private const int unitHalf = FriendsApp.unitHeight / 2;

	private const float zScalePerHeight = 0.01f;

	public const int maxQposHeight = +32;
	public const int minQposHeight = -3;
	public const float waterHeightRate = 0.8f;

	public enum ZOffsetOrder {
		TileTop = -1,
		Unknown = 0,
		Aura = 0,
		Trap,
		Shadow,
		ItemBody,
		ItemText,
		BackUse,
		CharaBody,
		FrontUse,
		TrapCover,
		SoakMask,
		TileEffect,
		TileSide,
	};

	public static Vector3 ToXYZ(float row, float column, float height = 0, FriendsApp.ZOffsetOrder offset_order = FriendsApp.ZOffsetOrder.Unknown)
	{
		// Example: row 2, column 1, height 0, CharaBody gives x = -20, y = -30, z = -(3 + 6/11 *
		// 0.01) ≈ -3.0055. Flooring row and column keeps every point inside a tile on that tile's
		// base z, and dividing the order by 11 keeps it within one height step.
		float x = -(row - column) * FriendsApp.unitWidth;
		float y = (height - (row + column)) * FriendsApp.unitHalf;
		float z = -(Mathf.Floor(row) + Mathf.Floor(column) +
					(height + (int)offset_order / 11f) * FriendsApp.zScalePerHeight);

		return new Vector3(x, y, z);
	}

	public static Vector3 ToXYZ(this Vector3 quartor, FriendsApp.ZOffsetOrder offset_order = FriendsApp.ZOffsetOrder.Unknown)
	{
		return FriendsApp.ToXYZ(quartor.x, quartor.y, quartor.z, offset_order);
	}

	public static float ToOffsetY(float height)
	{
		return height * FriendsApp.unitHalf;
	}


	public static Vector3 ToRealXYZ(float row, float column, float height, FriendsApp.ZOffsetOrder offset_order = FriendsApp.ZOffsetOrder.Unknown)
	{
		Vector3 v = FriendsApp.ToXYZ(row, column, height, offset_order);
		// Replaces ToXYZ's z with the unfloored value, so a figure between tiles gets a z between
		// theirs.
		v.z = FriendsApp.ToRealZ( row, column, height, offset_order );
		return v;
	}

	public static float ToRealZ(float row, float column, float height, FriendsApp.ZOffsetOrder offset_order = FriendsApp.ZOffsetOrder.Unknown)
	{
		return -(row + column +
				 (height + (int)offset_order / (float)FriendsApp.unitHalf) * FriendsApp.zScalePerHeight);
	}

	public static float ToOffsetZ(FriendsApp.ZOffsetOrder offset_order, FriendsApp.ZOffsetOrder from = FriendsApp.ZOffsetOrder.Unknown)
	{
		// CharaBody over Shadow gives (6 - 2) / 10 * 0.01 = 0.004; unlike ToRealZ, the result is
		// not negated.
		return ((int)offset_order - (int)from) / (float)FriendsApp.unitHalf * FriendsApp.zScalePerHeight;
	}


	public static readonly int charaSpriteWidth = 32;
	public static readonly int charaSpriteHeight = 48;
	public static readonly int charaSpritePivot = FriendsApp.charaSpriteWidth / 2 - FriendsApp.unitHalf;


	public static readonly int NullPos = -1;
	public static readonly Vector3 NullPosQ = new Vector3(FriendsApp.NullPos, FriendsApp.NullPos, FriendsApp.NullPos);

	public static readonly string fenecDungeonName = "story";
	public static readonly string araisanDungeonName = "hard";

	public static readonly int overTurn = 1024;
	public static readonly int fallJoinTurn = 60;
}
