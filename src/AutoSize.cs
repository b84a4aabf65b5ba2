/*
 * Every frame, in both Update and LateUpdate, sizes this RectTransform to Target's size plus the
 * padding on each side.
 */
using UnityEngine;

public class AutoSize : MonoBehaviour
{
	public RectTransform Target;
	public float XPadding;
	public float YPadding;

	void Update()
	{
		UpdateSize();
	}

	private void LateUpdate()
	{
		UpdateSize();
	}

	void UpdateSize()
	{
		var rect = GetComponent<RectTransform>();
		var size = Target.sizeDelta;
		size.x += XPadding * 2;
		size.y += YPadding * 2;
		rect.sizeDelta = size;
	}
}
