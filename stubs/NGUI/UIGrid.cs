// Stand-in for NGUI's UIGrid and UIAnchor (the grid lays its active children out in cells).
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool sorted;

	protected void Start()
	{
		Reposition();
	}

	/// <summary>Places the active children row by row (or column by column), from the top left, maxPerLine a line.</summary>
	public void Reposition()
	{
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform t = transform.GetChild(i);
			if (t.gameObject.activeSelf)
			{
				children.Add(t);
			}
		}
		if (sorted)
		{
			children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		}
		int x = 0, y = 0;
		foreach (Transform t in children)
		{
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

public class UIAnchor : MonoBehaviour
{
}
