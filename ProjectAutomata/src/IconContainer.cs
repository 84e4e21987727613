/*
 * Lays out the overlay icons of one target object in a near-square grid centred on that target,
 * and keeps their sibling order matching uiOrder. AddIcon and RemoveIcon keep the icons list and
 * its visibility listeners in step. Any visibility or Enabled change on a listed icon reruns
 * UpdateContentSize. That method only writes each icon's tracker offset, and it counts only icons
 * that are visible, enabled and not set to ignore layout.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

namespace ProjectAutomata
{
	public class IconContainer
	{
		/// <summary>
		/// Equality and hash use only the icon and ignore the flag, so RemoveIcon can find an entry
		/// by building a new one with any flag value.
		/// </summary>
		public struct OverlayIconEntry : System.IEquatable<OverlayIconEntry>
		{
			public readonly OverlayIcon icon;
			public bool lastIsVisible;

			public OverlayIconEntry(OverlayIcon icon, bool visible)
			{
				this.icon = icon;
				lastIsVisible = visible;
			}

			public bool Equals(OverlayIconEntry other)
			{
				return icon.Equals(other.icon);
			}

			public override bool Equals(object obj)
			{
				if (obj is OverlayIconEntry overlayIconEntry)
				{
					return Equals(overlayIconEntry);
				}
				return false;
			}

			public override int GetHashCode()
			{
				if (!icon)
				{
					return base.GetHashCode();
				}
				return icon.GetInstanceID();
			}
		}

		private int spacing;

		public Transform transform;

		public GameObject target;

		public List<OverlayIconEntry> icons = new List<OverlayIconEntry>();

		public ICullObject cullTarget;

		public bool cullingEnabled;

		public IconContainer(int spacing, Transform transform)
		{
			this.spacing = spacing;
			this.transform = transform;
		}

		public void Initialize(GameObject target)
		{
			transform.name = "Icon Container - " + target.name;
			this.target = target;
			cullTarget = target.GetComponent<ICullObject>();
		}

		public void AddIcon(OverlayIcon icon, bool visible)
		{
			icons.Add(new OverlayIconEntry(icon, visible));
			icon.OnVisibilityChanged.AddListener(IconVisibilityChanged);
			// With a single entry there is nothing to order against, so layout, sorting and
			// sibling reordering are skipped here.
			if (icons.Count <= 1)
			{
				return;
			}
			UpdateContentSize();
			icons.Sort(IconComparison);
			UpdateHierarchy();
		}

		private int IconComparison(OverlayIconEntry lhs, OverlayIconEntry rhs)
		{
			return lhs.icon.uiOrder.CompareTo(rhs.icon.uiOrder);
		}

		private void UpdateHierarchy()
		{
			for (int i = 0; i < icons.Count; i++)
			{
				icons[i].icon.transform.SetSiblingIndex(i);
			}
		}

		public void RemoveIcon(OverlayIcon icon)
		{
			if (icons.Remove(new OverlayIconEntry(icon, false)))
			{
				icon.OnVisibilityChanged.RemoveListener(IconVisibilityChanged);
				UpdateContentSize();
			}
		}

		private void IconVisibilityChanged(bool isVisible)
		{
			UpdateContentSize();
		}

		private void UpdateContentSize()
		{
			// The finally block returns the pooled list, and it also runs on the early return when
			// no icon qualifies.
			List<OverlayIcon> setIcons = ListPool<OverlayIcon>.Get();
			foreach (OverlayIconEntry icon in icons)
			{
				if (icon.icon.isVisible && icon.icon.Enabled && !icon.icon.ignoreLayout)
				{
					setIcons.Add(icon.icon);
				}
			}
			try
			{
				if (setIcons.Count == 0)
				{
					return;
				}
				setIcons.Sort((OverlayIcon a, OverlayIcon b) => a.priority.CompareTo(b.priority));
				// The grid has ceil(sqrt(n)) columns and ceil(n/columns) rows. With 5 icons of
				// 40×40 this gives 3 columns and 2 rows, totalLine 120 and totalHeight 80.
				// Placement starts at the top-left corner (-60, 40) and puts the centres at (-40,
				// 20), (0, 20), (40, 20), then (-40, -20) and (0, -20), so a short last row stays
				// left-aligned.
				int wrapCount = Mathf.CeilToInt(Mathf.Sqrt(setIcons.Count));
				int numRows = (setIcons.Count - 1) / wrapCount + 1;
				float[] rowHeights = new float[numRows];
				float totalLine = 0f;
				float totalHeight = 0f;
				for (int j = 0; j < numRows; j++)
				{
					float lineLength = 0f;
					float lineHeight = 0f;
					int internalNumRows = 0;
					for (int x = 0; x < wrapCount; x++)
					{
						int iconIndex = j * wrapCount + x;
						if (iconIndex < setIcons.Count)
						{
							internalNumRows++;
							lineLength += setIcons[iconIndex].originalSize.x;
							lineHeight = Mathf.Max(lineHeight, setIcons[iconIndex].originalSize.y);
						}
					}
					totalLine = Mathf.Max(totalLine, lineLength);
					rowHeights[j] = lineHeight;
					totalHeight += lineHeight;
				}
				Vector2 sizePointer = new Vector2(0f - totalLine, totalHeight) * 0.5f;
				for (int k = 0; k < numRows; k++)
				{
					for (int y = 0; y < wrapCount; y++)
					{
						int iconIndex = k * wrapCount + y;
						if (iconIndex < setIcons.Count)
						{
							// Icons with lockOffset keep their own offset but still take up their
							// width in the row.
							if (!setIcons[iconIndex].lockOffset)
							{
								setIcons[iconIndex].trackerOffset = new Vector3(sizePointer.x + setIcons[iconIndex].originalSize.x * 0.5f, sizePointer.y - rowHeights[k] * 0.5f, 0f);
							}
							sizePointer.x += setIcons[iconIndex].originalSize.x;
						}
					}
					sizePointer.y -= rowHeights[k];
					sizePointer.x = (0f - totalLine) * 0.5f;
				}
			}
			finally
			{
				ListPool<OverlayIcon>.Return(setIcons);
			}
		}
	}
}
