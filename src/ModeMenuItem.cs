/*
 * Fills a menu entry's info text with a save summary.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModeMenuItem : MonoBehaviour
{
	[SerializeField] private Text InfoText;

	public void SetSummary(bool is_fenec_mode, int? depth) {
		// With a depth, shows the mode name and the depth with group separators; for example, 1234
		// becomes 1,234m under a culture that groups with commas. Without a depth, shows a fixed
		// text.
		if (depth.HasValue) {
			string mode_text = is_fenec_mode ? "フェネック" : "アライさん";
			InfoText.text = string.Format("{0} {1}m", mode_text, depth.Value.ToString("N0"));
		}
		else {
			InfoText.text = "地上から";
		}
	}
}
