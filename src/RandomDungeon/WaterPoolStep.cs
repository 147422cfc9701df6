/*
 * Carves water pools into the generated field by rewriting data.types and data.heights in place.
 * Run first floods a start area, either the lowest room or a random interior point that can fall
 * back to it, and collects (index, direction) pairs where the flooded tiles meet another height.
 * Each round, MakeWaterUp walks from a shuffled edge across a room rim, turning one tile into a
 * bridge and soaking the rest. MakeRoomLake then floods the higher room beyond and produces the
 * next round's edges. Rounds stop when no edges remain or a random stop fires. DryUpIfSoaked then
 * reverts the water if too few room tiles survive.
 */
using System.Collections.Generic;
using Debug = UnityEngine.Debug;


namespace RandomDungeon
{
public class WaterPoolStep : IRandomDungeonStep
{
	public enum StartPosition
	{
		LowestRoom,
		RandomPoint,
	}

	StartPosition position;

	public WaterPoolStep(StartPosition? position=null)
	{
		// When no argument is given, the flood starts from the lowest room.
		this.position = position ?? StartPosition.LowestRoom ;
	}

	/// <summary>
	/// 水たまりを作る
	/// ・開始位置(最も低い部屋、または部屋のランダムな点)を浸水させる。別の高さに接した縁は記録(<edgeSet>)
	/// ・記録した縁から一段高いところへ水を拡げる。拡げた先の縁は次の周回で使う
	/// ・周回を重ねるごとに打ち切りやすくする
	/// ・部屋が少なくなりすぎたら水たまりを部屋に戻す
	/// </summary>
	public void Run(ref FieldDataMeta data)
	{
		// Each entry is a flooded tile index plus the direction from it toward a tile of another
		// height; these seed the first widening round.
		var edgeSet = new List<(int index, Direction dir)>(); // インデックスと方向
		switch (position)
		{
		case StartPosition.LowestRoom:
			SoakLowestRoom(ref data, ref edgeSet);
			break;
		
		case StartPosition.RandomPoint:
			SoakRandomPoint(ref data, ref edgeSet);
			break;
		}
		var nextSet = new List<(int index, Direction dir)>();
		for ( int xcnt=0; edgeSet.Count>0; xcnt++)
		{
			// The arguments grow with the round counter, so later rounds are more likely to stop.
			if ( FriendsUtil.RandBool( xcnt, xcnt+4 ) ) break;  // 徐々に終了条件を満たし易くする。諦める
			FriendsUtil.Shuffle( edgeSet );
			nextSet.Clear();
			foreach ( var (index,dir) in edgeSet )
			{
				var isValid = MakeWaterUp( ref data, index, dir );
				if ( isValid != null )
				{
					MakeRoomLake( ref data, isValid.Value.index, isValid.Value.dir, ref nextSet );
					// After a successful step, the rest of this round's shuffled edges can be
					// dropped, because edgeSet is replaced by nextSet below.
					if ( FriendsUtil.RandBool(3,4) ) break; //一撃で打ち切る。新しい hint を残すため
				}
			}
			// Only edges produced by MakeRoomLake this round carry over; if none were produced,
			// the loop ends.
			edgeSet.Clear();
			edgeSet.AddRange( nextSet );
		}
		DryUpIfSoaked( ref data );
	}

	/// <summary>
	// 浸水したインデックスを「水」扱いにする( typesデータを書き換える
	/// </summary>
	void SoakWater( ref FieldDataMeta data, IEnumerable<int> indexs, bool downHeight = true )
	{
		// Every tile becomes Water; with downHeight its height drops by one but never below 1,
		// e.g. 3 becomes 2 while 1 stays 1.
		foreach ( var i in indexs )
		{
			if ( downHeight&&1<data.heights[i] ) data.heights[i] -= 1;
			data.types[i] = MetaType.Water;
		}
	}
	/// <summary>
	/// もっとも低い部屋タイルを浸水させる
	/// </summary>
	void SoakLowestRoom( ref FieldDataMeta data, ref List<(int index, Direction dir)> edgeSet )
	{
		// Heights of 33 or more are never chosen; if no tile has height 1 to 32, startRow and
		// startColumn stay -1.
		var lowest = 33;
		var startRow = -1;
		var startColumn = -1;
		// 最も低い部屋と始点を見つける
		for ( var r=0; r<data.rows;r++)
		for ( var c=0; c<data.columns;c++)
		{
			var index = data.Index(r,c);
			var height = data.heights[index];
			// Height 0 is skipped, and the strict comparison keeps the first tile in row-major
			// order among equal heights.
			if ( 1<=height && height < lowest )
			{
				lowest=height;
				startRow = r;
				startColumn = c;
			}
		}
		var indexSet = new HashSet<int>();
		FindSameHeightTile(lowest, startRow, startColumn, data, ref indexSet, ref edgeSet );
		SoakWater( ref data, indexSet );
	}
	/// <summary>
	/// 同じ高さの部屋を見つけて、浸水させる。別の高さにに接したらそれを記録しておく
	/// </summary>
	bool FindSameHeightTile(int h, int r, int c, FieldDataMeta data, ref HashSet<int> indexSet, ref List<(int index, Direction dir)> edgeSet )
	{
		// Recursive flood fill: leaving the grid counts as success, so borders are not recorded as
		// edges, while a different height returns false so the caller records its own tile and
		// that direction.
		if ( !data.ValidPos(r,c) ) return true; // 壁かないため
		var index = data.Index(r,c);
		if ( data.heights[index] != h ) return false;
		if ( indexSet.Contains( index ) ) return true;
		indexSet.Add( index );
		// Starting at DL, Rot is applied until it returns to DL, so each direction in that cycle
		// is tried once.
		var dir=	Direction.DL;
		do
		{
			var isValid = FindSameHeightTile(h, r+dir.R(), c+dir.C(), data, ref indexSet, ref edgeSet );
			if ( !isValid ) edgeSet.Add( (index,dir) );
			dir = dir.Rot();
		} while ( dir!=Direction.DL );
		return true;
	}

	/// <summary>
	/// 室内にランダムで始点を取って、水たまりにする
	/// </summary>
	private void SoakRandomPoint( ref FieldDataMeta data, ref List<(int index, Direction dir)> edgeSet )
	{
		// Up to ten random tries; if all fail, edgeSet stays empty and Run's widening loop never
		// runs.
		edgeSet.Clear();
		// 始点
		for ( var cnt=10; 0<cnt; cnt--)  // できなかったらあきらめる数
		{
			var r = FriendsUtil.Rand( 1, data.rows-1 );
			var c = FriendsUtil.Rand( 1, data.columns-1 );
			var i = data.Index(r,c);
			if ( !data.ValidPos( r, c ) ) continue;
			if ( data.types[i] != MetaType.Room ) continue;
			var height=data.heights[i];
			if ( height == 0 ) continue;
			if ( height == 1 ) 
			{
				// 高度１では水たまりにはならないため。
				SoakLowestRoom( ref data, ref edgeSet );
				return;
			}
			// 始点の周り
			if ( !IsSideWaterable(data,r+1,c,height, false) ) continue;
			if ( !IsSideWaterable(data,r-1,c,height, false) ) continue;
			if ( !IsSideWaterable(data,r,c+1,height, false) ) continue;
			if ( !IsSideWaterable(data,r,c-1,height, false) ) continue;
			// SoakWater lowers the start by one, so MakeRoomLake's target of height+1 equals the
			// start's original height and the pool spreads over same-height tiles.
			SoakWater( ref data, new int[1]{i} );

			// 始点から両方向へ拡げる
			MakeRoomLake( ref data, i, Direction.DL, ref edgeSet );
			MakeRoomLake( ref data, i, Direction.UR, ref edgeSet );
			return;
		}
	}

	/// <summary>
	/// 水たまりが置ける同じ高度の部屋を拡げる
	/// </summary>
	private (int index, Direction dir)? MakeWaterUp( ref FieldDataMeta data, int index, Direction dir )
	{
		// Walks in a straight line from the edge tile, returning null on leaving the grid, height
		// 0, a non-room tile, or forward or side neighbours that fail IsSideWaterable.
		var (startr,startc) = data.RC(index);
		var r = startr;
		var c = startc;
		var dirC = dir.Rot(); // 直交方向
		// Counts RoomEdge tiles crossed; once a Room tile follows at least one edge, bridgeCnt
		// counts it.
		var edgeCnt = 0; // 房の縁タイルに触れた数
		var bridgeCnt = 0; // ブリット数
		var touchSet =new Dictionary<int,List<int>>(); // 高度ごとにインデックス
		int? resPos   = null; // 返すインデックス
		// 無限Forループでデッドポイントで抜ける
		while ( true )
		{
			// ひとつ進める（引数で方向渡し
			r += dir.R();
			c += dir.C();

			// 範囲外はこの方向からの侵入禁止
			if ( !data.ValidPos( r, c ) ) return null;

			var i = data.Index( r, c );
			var height = data.heights[i];
			
			// 高度0(ない)はこの方向からの侵入禁止
			if ( height == 0 ) return null; 
			
			//        |
			// #|_____|_____|
			//  @     | @   |
			//  		|     |
			// @から#の方向(前方斜)の壁がない高低差は侵入禁止(水たまり作れないので
			if ( !IsSideWaterable(data,r+dir.R(),c+dir.C(),height,true) ) return null;

			//    +--- @ ---+
			//        |
			// #|_____|_____|
			//  @     |     |
			//  		|     |
			// 同じく両サイドの斜も
			if ( !IsSideWaterable(data,r+dirC.R(),c+dirC.C(),height) ) return null;
			if ( !IsSideWaterable(data,r-dirC.R(),c-dirC.C(),height) ) return null;
			var metaType = data.types[i];
			if ( metaType != MetaType.Room && metaType != MetaType.RoomEdge ) return null; 
			if ( metaType == MetaType.RoomEdge ) // 房の端
			{
				edgeCnt += 1;
				// An edge reached after a bridge tile ends the walk before it is recorded, so
				// resPos stays on the last room tile.
				if ( 0 < bridgeCnt ) break; // 橋が置けなくなる
			}

			{// 同じ高さのデータを更新
				if ( !touchSet.ContainsKey( height ) ) touchSet.Add( height, new List<int>() );
				touchSet[height].Add( i );
			}

			// 房の頂上(後で踏むかも)
			resPos = i;

			// 房入り口
			if ( metaType == MetaType.Room )
			{
				if ( 0< edgeCnt )
				{
					bridgeCnt += 1;
					// The walk may stop at random after each such tile; if it ends with no edge or
					// no bridge counted, null is returned and the data is untouched.
					if ( FriendsUtil.RandBool(1,4) ) break;
				}
			}
			}

			// 失敗(房の近くできなかった)
			if ( edgeCnt<1 || bridgeCnt<1 || resPos == null ) return null;

			//今回の房の変更
			foreach ( var v in touchSet.Values )
			{
				// For each height group of three or more tiles, the tile at Rand(1, Count-1)
				// becomes a Bridge and is left at its height; the others become water one step
				// lower. For example, a group of 4 gives 1 bridge and 3 water tiles. The last tile
				// is returned with dir, so MakeRoomLake continues the same way.
				if ( 3<=v.Count ) // ３つ以上あるとき
				{
					//橋にするタイルを決める
					var cursor =FriendsUtil.Rand(1,v.Count-1); //最後は無理、最初タイルだから
					data.types[v[cursor]] = MetaType.Bridge;
					v.RemoveAt(cursor);
				}
				//浸水タイルにする
				if ( 0 < v.Count ) SoakWater( ref data, v );
			}
			// 新しい房を作ったら、その上の縁から繰り返す
			return (resPos.Value,dir);
	}
	/// <summary>
	// 水たまりが置ける条件を満たしているか
	/// </summary>
	private bool IsSideWaterable( FieldDataMeta data, int r, int c, int baseHeight, bool isMainDirection=false ) 
	{
		// 範囲外が許されるのは中心方向
		if ( !data.ValidPos(r,c) ) return isMainDirection;
		// Out-of-grid tiles pass only in the main direction; non-room tiles fail except PathEdge
		// on side checks; a tile passes only if no lower than baseHeight.
		var index = data.Index(r,c);
		var metaType = data.types[index];
		// 部屋ではない　通路の縁が許されるのは中心方向以外
		if ( metaType != MetaType.Room && metaType != MetaType.RoomEdge )
			if ( isMainDirection || metaType != MetaType.PathEdge ) return false; 
		// 高さが満たしているか。同じか高いこと。
		if ( data.heights[index] < baseHeight ) return false;
		return true;
	}

	/// <summary>
	/// Breadth-first fill of tiles exactly one higher than the entrance tile, stepping forward or
	/// to either side of dir. A candidate whose forward or side neighbours fail IsSideWaterable at
	/// that height is excluded. A rim tile, or one chosen on a random draw, instead becomes a
	/// next-round edge, stored as the tile it was reached from. Other candidates join the lake and
	/// are enqueued.
	/// </summary>
	private void MakeRoomLake( ref FieldDataMeta data, int index, Direction dir, ref List<(int index, Direction dir)> edgeSet )
	{
		var h = data.heights[index]+1; // 一段高いところを探す
		var indexDataWait = new Queue<(int r, int c)>();  // 房の上から探してく
		var touchSet =new HashSet<int>(); // 水たまりインデックスセット
		var touchSet2 =new HashSet<(int r, int c)>(); // 除外する座標セット
		var (startR,startC) = data.RC(index); // 入口
		indexDataWait.Enqueue((startR,startC));
		
		// 真上を最優先  ->縦の自由度が広がる
		var dirSet = new Direction[3]{ dir, dir.Rot(), dir.RotInv() };
		while ( 0 < indexDataWait.Count )
		{
			var (r,c) = indexDataWait.Dequeue();
			if ( touchSet2.Contains( (r,c) ) ) continue;
			// Past 1000 queued entries, the method logs and returns, so none of the tiles gathered
			// so far are soaked.
			if ( 1000 < indexDataWait.Count )  // おそらく連続した塊。この先行き止まりだから没にする
			{
				Debug.LogError( "infinit loop!? " + touchSet.Count + " " + edgeSet.Count );
				return;
			}
			foreach ( var newDir in dirSet )
			{
				var newR = newDir.R();
				var newC = newDir.C();
				var nextR = r + newR;
				var nextC = c + newC;
				//範囲外は、行き止まり
				if ( !data.ValidPos(nextR,nextC) ) continue;
				index = data.Index(nextR,nextC);
				if ( touchSet.Contains(index) ) continue;
				// 帰り方向は戻らない
				if ( (nextR-startR)*newR + (nextC-startC)*newC < 0  ) continue;
				// The preceding check takes the dot product of the offset from the entrance with
				// the step, e.g. entrance row 5, step (+1,0) landing on row 4 gives -1 and is
				// skipped.
				var typeDir = data.types[index];
				if ( typeDir != MetaType.Room && typeDir != MetaType.RoomEdge ) continue;
				if ( data.heights[index] == h ) // 一段高い房だけを見る
				{

					//その高さの部屋に食い込んでないと、水たまりになりません
					if ( !IsSideWaterable( data, nextR+newR, nextC+newC, h ) ) touchSet2.Add( (nextR,nextC) );  //前方
					else if ( !IsSideWaterable( data, nextR+newC, nextC-newR, h ) ) touchSet2.Add( (nextR,nextC) );	//サイド
					else if ( !IsSideWaterable( data, nextR-newC, nextC+newR, h ) ) touchSet2.Add( (nextR,nextC) );	//逆サイド
					// 丁度房の縁であった
					else if ( data.types[index] == MetaType.RoomEdge || FriendsUtil.RandBool(1,4) )
						edgeSet.Add( (data.Index(r,c),newDir) ); // 次の周回でそこから再開する
					else
					{
						// 自由に広がれる
						touchSet.Add(index);
						indexDataWait.Enqueue( (nextR,nextC) );
					}
				}
			}
		}
		// Lake tiles drop one step, to the entrance's level at call time.
		SoakWater( ref data, touchSet );
	}

	/// <summary>
	/// 部屋タイルが少なすぎたら、水たまりだったところを部屋に戻す
	/// </summary>
	void DryUpIfSoaked(ref FieldDataMeta data)
	{
		var roomTypes = 0;
		var soaked = 0;
		foreach ( var type in data.types ) switch ( type ) 
		{
		case MetaType.None: case MetaType.Wall: case MetaType.WallOuter: break;
		case MetaType.Water:
		case MetaType.Bridge:
			soaked++; break;
		case MetaType.Room:	case MetaType.RoomEdge:
			roomTypes++; break;
		default: break;
		}
		// Ten or more Room/RoomEdge tiles keep the pools; otherwise every Water and Bridge tile
		// becomes Room again, while lowered heights stay lowered.
		if ( 10 <= roomTypes ) return;// 部屋が十分ある

		//浸水エリアをもとに戻す
		for ( var r=0; r<data.rows; r++)
		for ( var c=0; c<data.columns; c++)
		{
			var x = data.Index(r,c);
			switch ( data.types[x] )
			{
			case MetaType.Bridge:
			case MetaType.Water:
				data.types[x] = MetaType.Room;
				break;
			}
		}
	}
}
}
