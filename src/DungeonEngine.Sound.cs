using UnityEngine;

public partial class DungeonEngine
{
	/// <summary>
	/// ダンジョン内の位置付き効果音
	/// </summary>
	public class DungeonSE
	{
		readonly DungeonEngine engine;

		public DungeonSE(DungeonEngine engine)
		{
			this.engine = engine;
		}

		public void Ring(QuarterObject source, string seName)
		{
			Ring(source.posQ, seName);
		}

		/// <summary>
		/// Pans with the source's place on the screen. Inside the view it plays at full volume;
		/// outside it fades to silence one more half view away.
		/// </summary>
		public void Ring(Vector3 posQ, string seName)
		{
			var d = engine.charaCamera.EvalFromCenter(posQ);
			var volume = Mathf.Clamp(2f - Mathf.Max(Mathf.Abs(d.x), Mathf.Abs(d.y)), 0f, 1f);
			if (volume <= 0) return;
			SoundPlayer.RingSE(seName, volume, Mathf.Clamp(d.x, -1f, 1f));
		}
	}
}
