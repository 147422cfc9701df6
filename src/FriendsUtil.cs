/*
 * Shared helpers for frame-rate scaling, file paths, resource text, random numbers and grid
 * offsets. It also holds two small state holders: ChangeDetector reports when a tracked value
 * changes, and RepeatGuard stays hot for a set time after Heat.
 */
using System.Collections.Generic;

using UnityEngine;


public static class FriendsUtil
{
	public static float Dt(int frame)
	{
		// Turns a frame count at 60 fps into a per-frame fraction: at 30 fps, Dt(10) = (1/30) * 60
		// / 10 = 0.2, while CalmDt caps a frame at 1/60 s and gives 0.1.
		return Time.deltaTime * 60 / frame;
	}

	public static float CalmDt(int frame)
	{
		return Mathf.Min(Time.deltaTime, 1.0f / 60) * 60 / frame;
	}


	public static string MakePath(string filename)
	{
		return Application.persistentDataPath + "/" + filename;
	}


	public static string LoadText(string path)
	{
		Object sql = Resources.Load(path, typeof(TextAsset));
		if (sql == null) {
			return null;
		}

		var text = sql as TextAsset;
		return text.text;
	}


	private static System.Random s_Rnd = new System.Random();

	public static TYPE Rand<TYPE>(TYPE min, TYPE max, int? seed = null)
	{
		System.Random random = FriendsUtil.s_Rnd;
		if (seed != null) {
			random = new System.Random((int)seed);
		}
		// TYPE must be int, since the boxed values are unboxed as int. The max is exclusive, and a
		// seed gives a fresh, repeatable generator.
		return (TYPE)(object)random.Next((int)(object)min, (int)(object)max);
	}

	public static bool RandBool(int numer, int denom, int? seed = null)
	{
		return FriendsUtil.Rand(0, denom, seed) < numer;
	}

	public static bool RandBool(int percent)
	{
		return FriendsUtil.RandBool(percent, 100);
	}

	public static bool RandBool()
	{
		return FriendsUtil.RandBool(1, 2);
	}

	public static float RandRatio(int? seed = null)
	{
		return FriendsUtil.Rand(0, int.MaxValue, seed) / 2147483647.0f;
	}


	public static Vector3 ScatterRC(this Vector3 pos, float deviation = 0.3f)
	{
		int dev100 = Mathf.CeilToInt(deviation * 100);
		// The default 0.3 gives offsets from -0.30 to 0.29 in steps of 0.01, subtracted from row
		// and column only.
		float r_dev = FriendsUtil.Rand(-dev100, dev100) / 100.0f;
		float c_dev = FriendsUtil.Rand(-dev100, dev100) / 100.0f;

		pos.x -= r_dev;
		pos.y -= c_dev;

		return pos;
	}

	
	public static float CalcDistance(Vector3 pos, float r, float c, float h)
	{
		// Manhattan distance, reading pos as row, column and height.
		return System.Math.Abs(pos.x - r) + System.Math.Abs(pos.y - c) + System.Math.Abs(pos.z - h);
	}


	public static void Shuffle<T>(List<T> list)
	{
		for (int i = 0; i < list.Count; i++) {
			// Each index swaps with a random index drawn from the whole list.
			int otherIndex = FriendsUtil.Rand(0, list.Count);

			if (otherIndex != i) {
				T temp = list[i];
				list[i] = list[otherIndex];
				list[otherIndex] = temp;
			}
		}
	}
}

public class ChangeDetector<T>
{
	public T value { get; private set; }

	public ChangeDetector(T def_value = default)
	{
		this.value = def_value;
	}

	public bool Update(T new_value)
	{
		if (EqualityComparer<T>.Default.Equals(this.value, new_value)) {
			return false;
		}

		this.value = new_value;
		return true;
	}

	public void Overwrite(T value)
	{
		this.value = value;
	}
}


public class RepeatGuard
{
	private float timeHeatOut = 0;

	public bool IsHot {
		get {
			if (this.timeHeatOut <= 0) {
				return false;
			}

			if (Time.time < this.timeHeatOut) {
				return true;
			}

			this.timeHeatOut = 0;
			return false;
		}
	}

	public void Heat(float sec)
	{
		this.timeHeatOut = Time.time + sec;
	}
}
