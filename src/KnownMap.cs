/*
 * Keeps a knowledge value for each cell of a grid, raising cells when they are seen and slowly
 * fading them. It copies the grid to and from a flat row-major array for saving. Cells outside the
 * grid read as 0 and are ignored on write.
 */
using UnityEngine;
using System;

/// <summary>
/// マップの既知がで区分で保持し参照、少しずつ忘れていく
/// </summary>
[Serializable]
public class KnownMap 
{
	readonly float[,] knownMap;
	readonly int rows;
	readonly int columns;
	readonly float minKnown = 0.4f;
	

	public KnownMap(int rows , int columns)
	{
		this.rows = rows;
		this.columns = columns;
		knownMap = new float[rows , columns];
	}

	/// <summary>
	/// パーティマンなどから既知の領域から呼ばれる
	/// </summary>
	public void BakeKnown(int r , int c , float v){
		// Values under minKnown are dropped, and a cell only ever rises here because it keeps the
		// larger of the old and new values.
		if(IsValid(r,c) && v >= minKnown)
		{
			knownMap[r,c] = Mathf.Max(knownMap[r,c] , v);
		}
	}

	public float GetKnown(int r , int c){

		if(IsValid(r, c)) {
			return knownMap[r, c];
		} else {
			return 0;
		}
	}

	//一定値以上を memory 倍に減らす
	public void FadeKnown(float memory = 0.9f){

		for(int r = 0; r < rows ; r ++){
			for(int c = 0; c < columns; c++){
				float v = knownMap[r, c];
				if(v > minKnown){
					// Decay has a floor at minKnown, so 1.0 becomes 0.9, then 0.81 and so on, but
					// never drops below 0.4. Cells at or below 0.4 are left alone.
					knownMap[r ,c] = Mathf.Max( minKnown , v * memory );
				}
			}
		}
	}

	bool IsValid(int r , int c){
		if(r < 0 || r >= rows ){
			return false;
		}
		if(c < 0 || c >= columns){
			return false ;
		}
		return true ;
	}



	[Serializable]
	public class SerializableData{
		public int stride ;
		public float[] knowns ;
	}

	public void ToSerializableData(out SerializableData data)
	{
		data = new SerializableData()
		{
			stride = columns,
			knowns = new float[rows*columns],
		};

		for(int r = 0 ; r < rows ; r++){
			for( int c = 0 ; c < columns ; c++)
			{
				data.knowns[r * columns + c ] = knownMap[r , c];
			}
		}
	}

	public void FromSerializableData(SerializableData data)
	{
		if(data == null || data.knowns == null || data.stride <= 0){
			return ;
		}
		// Only the overlap is copied. For example, 50 saved values with stride 10 against an 8x12
		// grid fill 5 rows by 10 columns and leave the other cells unchanged.
		int r_end = Mathf.Min( rows ,  data.knowns.Length / data.stride);
		int c_end = Mathf.Min( columns , data.stride);
		for(int r = 0 ; r < r_end ; r++ ){
			for(int c = 0 ; c < c_end ; c++) {
				knownMap[r , c] = data.knowns[r * data.stride + c];
			}
		}
	}

}
