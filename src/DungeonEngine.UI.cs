using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class DungeonEngine
{
	[SerializeField] private Staffroller staffroller = default;

	/// <summary>
	/// ダンジョンのUI: HUD、通知、ダメージ表示、吹き出し、緞帳
	/// </summary>
	public class DungeonUI
	{
		/// <summary>
		/// Notices stack in the system balloon, which shows at most three lines; each new one keeps
		/// it open for kNoticeSec more.
		/// </summary>
		static readonly int kNoticeLines = 3;
		static readonly float kNoticeSec = 2f;

		readonly DungeonEngine engine;
		readonly List<string> notices = new List<string>();
		float noticeEnd;

		public DungeonUI(DungeonEngine engine)
		{
			this.engine = engine;
		}

		Balloon SystemBalloon => BalloonLayer.Instance.GetSystemBalloon();

		public void NotifyAsync(NoticeType type, ThinkingChara ownerChara = null, string param = null)
		{
			Post(type, ownerChara, param);
		}

		/// <summary>
		/// wait: the caller waits while the notice is shown (every caller passes true).
		/// </summary>
		public IEnumerator Notify(NoticeType type, ThinkingChara owner, string param, bool wait)
		{
			if (Post(type, owner, param) && wait)
			{
				yield return new WaitForSeconds(kNoticeSec);
			}
		}

		bool Post(NoticeType type, ThinkingChara owner, string param)
		{
			var message = type.Message(param);
			if (message == null) return false;

			// A closed notice window starts a new stack.
			if (Time.time > noticeEnd) notices.Clear();
			notices.Add(message);
			if (notices.Count > kNoticeLines) notices.RemoveAt(0);
			noticeEnd = Time.time + kNoticeSec;

			var balloon = SystemBalloon;
			balloon.SetMessage(string.Join("\n", notices), MessageType.System);
			balloon.SetName(owner != null ? owner.nickname : "");
			balloon.Show(false);
			balloon.DelayClose(kNoticeSec);
			return true;
		}

		public void PopDamage(ThinkingChara target, Damage damage)
		{
			if (damage.attr == Damage.Attribute.miss)
			{
				PopDamage(target, "MISS");
				return;
			}
			// Only HP changes show a number; status, SP and growth have their own sounds and poses.
			if (damage.hp == null) return;

			var type = damage.hp < 0 ? DamageText2.Type.Recover
				: damage.attr == Damage.Attribute.critical ? DamageText2.Type.Critical : DamageText2.Type.Damage;
			Pop(target, Mathf.Abs(damage.hp.Value).ToString(), type, false);
		}

		public void PopDamage(ThinkingChara target, string text, DamageText2.Type type = DamageText2.Type.Damage)
		{
			Pop(target, text, type, true);
		}

		void Pop(ThinkingChara target, string text, DamageText2.Type type, bool bulk)
		{
			DamageTextBundle.Instance.GetSprites(text, out var sprites);
			target.GetComponentInChildren<DamageTextContainer2>(true).Pop(sprites, type, bulk);
		}

		/// <summary>
		/// Shows each message as a page of the system balloon and waits for a key on every page.
		/// </summary>
		public IEnumerator ShowSystemMessage(string title, string[] messages)
		{
			var balloon = SystemBalloon;
			notices.Clear();
			foreach (var message in messages)
			{
				// Closed first, as Speaker does, so that every page plays its own show animation.
				balloon.Close(false);
				balloon.SetMessage(message, MessageType.System);
				balloon.SetName(title ?? "");
				balloon.Show(false);
				yield return balloon.WaitMessageComplete();
				yield return balloon.WaitPush();
			}
			balloon.Close();
		}

		public void ShutupSystemMessage()
		{
			SystemBalloon.Close();
		}

		public IEnumerator Question(string title, string message, string okTitle, Action onOk, string cancelTitle, Action onCancel)
		{
			var balloon = SystemBalloon;
			var choice = BalloonLayer.Instance.GetChoiceBalloon();
			balloon.Close(false);
			balloon.SetMessage(message, MessageType.System);
			balloon.SetName(title ?? "");
			choice.SetChoice(okTitle, cancelTitle);
			yield return choice.ShowChoice(balloon, selected => (selected == ChoiceBalloon.OK ? onOk : onCancel)?.Invoke());
		}

		public IEnumerator Input(string title, string initialText, int maxLength, Action<string> onDone)
		{
			return BalloonLayer.Instance.GetInputBalloon().ShowInput(title, initialText, maxLength, onDone);
		}

		public void UpdateItemName()
		{
			engine.hudController.UpdateMainSlot();
		}

		public bool IsItemMenuExpanded()
		{
			return engine.hudController.IsItemMenuExpanded();
		}

		public void ExpandItemMenu(bool expand)
		{
			engine.hudController.ExpandItemMenu(expand);
		}

		public void MoveItemCursor(int dx, int dy)
		{
			engine.hudController.MoveItemCursor(dx, dy);
		}

		public void FadeHud(bool show)
		{
			engine.hudController.Show(show, true);
		}

		/// <summary>
		/// The engine is the overlay's caller, so it is disabled until the pause menu closes.
		/// </summary>
		public void Pause()
		{
			engine.StartCoroutine(Overlay.Pop("PauseMenu", engine));
		}

		public void ShowCurtain(bool show)
		{
			engine.staffroller.ShowCurtain(show);
		}

		public IEnumerator SetCurtainColor(Color c)
		{
			return engine.staffroller.SetCurtainColor(c);
		}

		public void ResetCurtainColor()
		{
			engine.staffroller.ResetCurtainColor();
		}

		public IEnumerator ShowStaffroll(string title, string names, float sec, bool overlay)
		{
			return engine.staffroller.ShowRoll(title, names, sec, overlay);
		}

		public IEnumerator CloseStaffroll()
		{
			return engine.staffroller.CloseRoll();
		}
	}
}
