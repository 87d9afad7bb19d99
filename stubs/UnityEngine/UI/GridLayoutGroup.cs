// Stand-in for the Unity engine (Unity 5): UnityEngine.UI.GridLayoutGroup. It places its active
// children in cells (upper-left start, rows filled left to right) by setting their size and local
// position, so child positions are real. It lays out when a setting changes and after each frame.
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class GridLayoutGroup : UIBehaviour
	{
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

		[SerializeField] Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] Vector2 m_Spacing;
		[SerializeField] Constraint m_Constraint;
		[SerializeField] int m_ConstraintCount = 2;

		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; SetDirty(); } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; SetDirty(); } }
		public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; SetDirty(); } }
		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); SetDirty(); } }

		void LateUpdate() { SetDirty(); }

		void SetDirty()
		{
			List<RectTransform> children = new List<RectTransform>();
			foreach (Transform t in transform)
				if (t.gameObject.activeSelf && t is RectTransform) children.Add((RectTransform)t);
			if (children.Count == 0) return;
			RectTransform rt = transform as RectTransform;
			Rect area = rt != null ? rt.rect : new Rect(0, 0, 0, 0);
			int columns;
			if (m_Constraint == Constraint.FixedColumnCount) columns = m_ConstraintCount;
			else if (m_Constraint == Constraint.FixedRowCount) columns = Mathf.CeilToInt(children.Count / (float)m_ConstraintCount);
			else columns = Mathf.Max(1, (int)((area.width + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
			for (int i = 0; i < children.Count; i++)
			{
				int col = i % columns, row = i / columns;
				RectTransform child = children[i];
				child.sizeDelta = m_CellSize;
				float x = area.xMin + col * (m_CellSize.x + m_Spacing.x) + m_CellSize.x * child.pivot.x;
				float y = area.yMax - row * (m_CellSize.y + m_Spacing.y) - m_CellSize.y * (1 - child.pivot.y);
				child.localPosition = new Vector3(x, y, child.localPosition.z);
			}
		}
	}
}
