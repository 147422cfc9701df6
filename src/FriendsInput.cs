/*
 * Reads player input through named bindings and gates it with a nesting lock. OK and Cancel come
 * from Unity's Submit and Cancel buttons and ignore the lock; every other button checks its pad
 * binding, then its keyboard binding, from FriendsInputConfigure. The axis readers reduce each
 * axis to -1, 0 or +1 and can pass a held direction through a Repeater for auto-repeat. Bindings
 * load from keyconfig.txt after the first scene loads.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;


public static class FriendsInput
{
	public static readonly float intervalSec = 0.3f;

	public static readonly FriendsInputConfigure config = new FriendsInputConfigure();

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void OnRuntimeMethodLoad()
	{
		FriendsInput.config.Load();
	}


	private static FriendsInput.Repeater repeatX = new FriendsInput.Repeater();
	private static FriendsInput.Repeater repeatY = new FriendsInput.Repeater();

	/// <summary>
	/// Auto-repeat for one axis: a new direction passes at once and arms a 0.5 s delay. Holding it
	/// is blocked until then, after which it passes every 0.05 s. Holding right from t = 0 passes
	/// at 0, at the first frame after 0.5, then roughly every 0.05 s.
	/// </summary>
	private class Repeater
	{
		private float?	untilTimeSec;
		private int?	prev;

		public bool Block(int value)
		{
			if (this.prev == value && this.untilTimeSec.HasValue) {
				if (Time.time < this.untilTimeSec.Value) {
					return true;
				}
				this.untilTimeSec = Time.time + 0.05f;
			}
			else {
				this.untilTimeSec = Time.time + 0.5f;
			}

			this.prev = value;
			return false;
		}

		public void Reset()
		{
			// Keeping prev but clearing the time makes the next Block take the first-press path,
			// so the 0.5 s delay is re-armed.
			this.untilTimeSec = null;
		}
	}

	private static int lockCount = 0;

	static bool IsLocked => FriendsInput.lockCount > 0;


	public static bool IsDown(FButton btn)
	{
		// OK and Cancel have no entry in either binding map, so they are answered from Unity's
		// virtual buttons before any lookup.
		if (btn == FButton.OK) {
			return Input.GetButtonDown("Submit");
		}

		if (btn == FButton.Cancel) {
			return Input.GetButtonDown("Cancel");
		}

		if (!FriendsInput.IsLocked) {
			if (Input.GetKeyDown(FriendsInput.config.Pad(btn))) {
				return true;
			}
			if (Input.GetKeyDown(FriendsInput.config.Keyboard(btn))) {
				return true;
			}
		}

		return false;
	}

	public static bool IsPress(FButton btn)
	{
		if (btn == FButton.OK) {
			return Input.GetButton("Submit");
		}

		if (btn == FButton.Cancel) {
			return Input.GetButton("Cancel");
		}

		if (!FriendsInput.IsLocked) {
			if (Input.GetKey(FriendsInput.config.Pad(btn))) {
				return true;
			}
			if (Input.GetKey(FriendsInput.config.Keyboard(btn))) {
				return true;
			}
		}

		return false;
	}

	public static bool IsAnyDown()
	{
		foreach (FButton btn in System.Enum.GetValues(typeof(FButton))) {
			// Menu is left out here; GetInputType checks it separately.
			if (btn != FButton.Menu && FriendsInput.IsDown(btn)) {
				return true;
			}
		}

		return false;
	}

	public static bool IsAnyPress()
	{
		foreach (FButton btn in System.Enum.GetValues(typeof(FButton))) {
			if (btn != FButton.Menu && FriendsInput.IsPress(btn)) {
				return true;
			}
		}

		return false;
	}

	public static FriendsInputConfigure.Type? GetInputType()
	{
		if (Input.anyKeyDown) {
			// Any typed character this frame means the keyboard; a button press with no character
			// is taken as the pad.
			if (Input.inputString != "") {
				return FriendsInputConfigure.Type.Keyboard;
			}

			if (FriendsInput.IsAnyDown() || FriendsInput.IsDown(FButton.Menu)) {
				return FriendsInputConfigure.Type.Pad;
			}
		}

		return null;
	}


	public static int GetAxisX(bool repeat = false)
	{
		// While locked, the repeater is reset, so the first reading after release passes at once.
		if (FriendsInput.IsLocked) {
			FriendsInput.repeatX.Reset();
			return 0;
		}

		// Only the sign of the axis counts, so analog strength is ignored.
		float vertical = Input.GetAxis("Horizontal");

		if (vertical > 0) {
			if (repeat && FriendsInput.repeatX.Block(+1)) {
				return 0;
			}
			return +1;
		}

		if (vertical < 0) {
			if (repeat && FriendsInput.repeatX.Block(-1)) {
				return 0;
			}
			return -1;
		}

		// Returning to neutral re-arms the initial repeat delay.
		FriendsInput.repeatX.Reset();
		return 0;
	}

	public static int GetAxisY(bool repeat = false)
	{
		if (FriendsInput.IsLocked) {
			FriendsInput.repeatY.Reset();
			return 0;
		}

		float vertical = Input.GetAxis("Vertical");

		if (vertical > 0) {
			if (repeat && FriendsInput.repeatY.Block(+1)) {
				return 0;
			}
			return +1;
		}

		if (vertical < 0) {
			if (repeat && FriendsInput.repeatY.Block(-1)) {
				return 0;
			}
			return -1;
		}

		FriendsInput.repeatY.Reset();
		return 0;
	}


	public static bool IsAxisNeutral()
	{
		return FriendsInput.GetAxisX() == 0 &&
			FriendsInput.GetAxisY() == 0;
	}


	public static void Lock()
	{
		FriendsInput.lockCount++;
		// Only the first of nested locks disables the current EventSystem, and only the release
		// that brings the count to zero enables it again.
		if (FriendsInput.lockCount == 1 && EventSystem.current != null) {
			EventSystem.current.enabled = false;
		}
	}

	public static void Release()
	{
		// Extra releases never drive the count below zero.
		if (FriendsInput.lockCount > 0) {
			FriendsInput.lockCount--;
		}
		if (FriendsInput.lockCount == 0 && EventSystem.current != null) {
			EventSystem.current.enabled = true;
		}
	}
}

public class FriendsInputConfigure
{
	public enum Type {
		Keyboard,
		Pad,
	}

	public static readonly string[] PadButtons = new string[] {
		"joystick button 0", "joystick button 1", "joystick button 2", "joystick button 3", "joystick button 4", 
		"joystick button 5", "joystick button 6", "joystick button 7", "joystick button 8", "joystick button 9", 
		"joystick button 10", "joystick button 11", "joystick button 12", "joystick button 13", "joystick button 14", 
		"joystick button 15", "joystick button 16", "joystick button 17", "joystick button 18", "joystick button 19", 
	};

	/// <summary>
	/// Set when a setter changes a binding; Load and Save clear it.
	/// </summary>
	public bool isDirty { get; private set; }

	public Direction UpDirection
	{
		get;
		internal set;
	}

	// Default bindings, which Load overwrites from keyconfig.txt (or Save writes when it is missing).
	private Dictionary<FButton, string> pad_config = new Dictionary<FButton, string> {
		{ FButton.Hand, "joystick button 0" }, { FButton.Item, "joystick button 1" }, { FButton.Foot, "joystick button 2" }, { FButton.Call, "joystick button 3" },
		{ FButton.Rotate, "joystick button 4" }, { FButton.ItemMenu, "joystick button 5" }, { FButton.Help, "joystick button 6" }, { FButton.Menu, "joystick button 7" },
	};
	private Dictionary<FButton, string> key_config = new Dictionary<FButton, string> {
		{ FButton.Hand, "z" }, { FButton.Item, "x" }, { FButton.Foot, "c" }, { FButton.Call, "v" },
		{ FButton.Rotate, "a" }, { FButton.ItemMenu, "s" }, { FButton.Help, "d" }, { FButton.Menu, "q" },
	};

	public string Keyboard(FButton button)
	{
		return this.key_config[button];
	}

	public string Pad(FButton button)
	{
		return this.pad_config[button];
	}

	public void Keyboard(FButton button, string name)
	{
		this.SetConfig(this.key_config, button, name);
	}

	public void Pad(FButton button, string name)
	{
		this.SetConfig(this.pad_config, button, name);
	}

	private void SetConfig(Dictionary<FButton, string> target, FButton button, string name)
	{
		// Assigning the same name does not mark the config dirty.
		if (target[button] != name) {
			target[button] = name;
			this.isDirty = true;
		}
	}

	private const string configFile = "keyconfig.txt";

	public string KeyShortName(FButton button)
	{
		string name = this.Keyboard(button);
		// Multi-character key names such as "space" give an empty string.
		return (1 < name.Length) ? "" : name;
	}

	public string PadShortName(FButton button)
	{
		return this.Pad(button).Replace("joystick button ", "");
	}

	public static string KeyButtonToDisplay(string Key_btn_name)
	{
		return Key_btn_name.ToUpper();
	}

	public static string KeyDisplayToButton(string Key_display_name)
	{
		return Key_display_name.ToLower();
	}

	public static string PadButtonToDisplay(string pad_btn_name)
	{
		return pad_btn_name.Replace("joystick button ", "Button");
	}

	public static string PadDisplayToButton(string pad_display_name)
	{
		// Reverses PadButtonToDisplay: "Button7" is lowered to "button7" and becomes "joystick
		// button 7".
		return pad_display_name.ToLower().Replace("button", "joystick button ");
	}

	public void Load()
	{
		this.isDirty = false;
		string config;

		try {
			config = System.IO.File.ReadAllText(FriendsUtil.MakePath(FriendsInputConfigure.configFile), System.Text.Encoding.UTF8);
		}
		catch {
			this.Save();
			return;
		}

		string[] lines = config.Split(new char[] { '\n', '\r', });
		char[] delimiter = new char[] { '=', '&', };

		foreach (string line in lines) {
			// Lines under three characters or starting with # are skipped, and the rest are split
			// on = and &.
			if (3 <= line.Length && !line.StartsWith("#")) {
				string[] work = line.Split(delimiter);
				// A line like "Hand = Z & Button0" binds Hand to "z" and "joystick button 0".
				// Button names match case-insensitively, unknown names are skipped, and a later
				// line for the same button wins.
				if (3 <= work.Length) {
					string btn_str = work[0].Trim();
					string key_str = work[1].Trim();
					string pad_str = work[2].Trim();

					FButton btn;
					if (!System.Enum.TryParse(btn_str, true, out btn)) {
						continue;
					}
 
					// Load assigns directly, bypassing SetConfig, so isDirty stays false.
					if (this.key_config.ContainsKey(btn)) this.key_config[btn] = FriendsInputConfigure.KeyDisplayToButton(key_str);
					if (this.pad_config.ContainsKey(btn)) this.pad_config[btn] = FriendsInputConfigure.PadDisplayToButton(pad_str);
				}
			}
		}
	}

	public void Save()
	{
		this.isDirty = false;

		System.Text.StringBuilder output = new System.Text.StringBuilder();
		output.Append("#\n");
		output.Append("# フレンズインザダーク！キーコンフィグ用ファイル\n");
		output.Append("#\n");
		output.Append("\n");

		// Writes every button from Hand to Menu, so those must stay contiguous in FButton and
		// all be present in both maps.
		for (int i = (int)FButton.Hand; i <= (int)FButton.Menu; i++) {
			FButton btn = (FButton)i;
			output.Append(string.Format("{0} = {1} & {2}\n", btn, FriendsInputConfigure.KeyButtonToDisplay(this.key_config[btn]), FriendsInputConfigure.PadButtonToDisplay(this.pad_config[btn])));
		}

		System.IO.File.WriteAllText(FriendsUtil.MakePath(FriendsInputConfigure.configFile), output.ToString(), System.Text.Encoding.UTF8);
	}
}
