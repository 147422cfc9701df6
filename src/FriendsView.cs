/*
 * RenderCheck keeps every live instance in a static set and flags each one when a camera is about
 * to render it. AllClear resets the flags, and DumpCount logs how many are flagged, how many
 * report visible, and the total. PathAttribute carries a base path that defaults to
 * Assets/Resources.
 */
using System.Collections.Generic;

using UnityEngine;


[RequireComponent(typeof(SpriteRenderer))]
public class RenderCheck : MonoBehaviour
{
	private SpriteRenderer sprite;

	public bool IsRender = false;

	public static HashSet<RenderCheck> AllObjects { get; } = new HashSet<RenderCheck>();

	public static void DumpCount()
	{
		int render = 0;
		int visible = 0;

		foreach (RenderCheck chk in RenderCheck.AllObjects) {
			if (chk.IsRender) render++;
			if (chk.sprite.isVisible) visible++;
		}

		Debug.Log($"render count = {(render, visible, RenderCheck.AllObjects.Count)}");
	}

	private void Awake()
	{
		RenderCheck.AllObjects.Add(this);
		this.sprite = this.GetComponent<SpriteRenderer>();
	}

	private void OnDestroy()
	{
		RenderCheck.AllObjects.Remove(this);
	}

	public static void AllClear()
	{
		foreach (RenderCheck chk in RenderCheck.AllObjects) {
			chk.IsRender = false;
		}
	}

	// 描画された
	private void OnWillRenderObject()
	{
		this.IsRender = true;
	}
}

public class PathAttribute : PropertyAttribute
{
	public string basePath = "Assets/Resources";

	public PathAttribute( string basePath )
	{
		this.basePath = basePath;
	}

	public PathAttribute()
	{
	}
}
