/*
 * Moves a board cursor from pointer input and snaps it to a zero-valued cell of
 * Owner.BrdDisposer.Board when one is found. Start fills Owner.Coordinates with a local position
 * for every column and row, with index 9 at the origin, and moveCursor places GbjCursor from that
 * table. While Owner.PredictState is Predict, Update turns a quick click into the cell under the
 * pointer. It turns a press-and-drag into an offset from the cell held at press time, scaled by
 * the cursor sensitivity setting. The past row and column hold the last settled cell, which each
 * drag is measured from.
 */
using System;

using Veltafen.Client.HandTalk.Managers;

using UnityEngine;

namespace Veltafen.Client.HandTalk.Boards
{
	public class Receiver : MonoBehaviour
	{
		#region PROPERTY

		private	float					m_x_step;
		private	float					m_y_step;

		private	Vector3					m_vec_pos				= Vector3.zero;

		private bool					m_is_mouseDown			= false;
		private bool					m_is_moveMouse			= false;

		private	float					m_global_cursor_sensitivity	= 1.0f;

		public	GameObject				GbjCursor;
		public	GameObject				GbjEdge;

		/// <summary>
		/// The past cell changes only on release, in InitCursor and in ForceMoveCursor, while the
		/// current cell follows the pointer during a drag.
		/// </summary>
		private	int						m_past_row, m_past_col;
		private	int						m_current_row, m_current_col;

		private string					m_scene_name			= string.Empty;

		#endregion

		internal	int					CurrentCol
		{
			get { return m_current_col < _board_col ? m_current_col : _board_col - 1; }
		}

		internal	int					CurrentRow
		{
			// Uses the column count on purpose; Coordinates is built as _board_col by _board_col.
			get { return m_current_row < _board_col ? m_current_row : _board_col - 1; }
		}

		internal	Mother				Owner
		{
			get;
			set;
		}

		private		int					_board_col
		{
			get { return Owner.COL_COUNT; }
		}

		private		byte[,]				_block_map
		{
			get { return Owner.BrdDisposer.Board; }
		}

		#region MONOBEHAVIOU

		private void Awake()
		{
			m_past_row = m_past_col = m_current_col = m_current_row = 9;

			m_global_cursor_sensitivity = GameMng.Instance.currentSetting.CursorSensitivity;
		}

		private void Start()
		{
			if (Owner.IsReferenceMode) {
				m_x_step	= 53.0f;
				m_y_step	= 58.0f;
			} else {
				m_x_step	= 2.125f;
				m_y_step	= 2.300f;
			}

			// Cell (i, j) lands at ((i - 9) * x step, (9 - j) * y step), so columns grow to the
			// right and rows grow downward; in the non-reference mode column 11, row 7 sits at
			// (4.25, 4.6).
			Owner.Coordinates	= new Vector2[_board_col, _board_col];

			for (int i = 0; i < _board_col; ++i) {
				for (int j = 0; j < _board_col; ++j) {
					Owner.Coordinates[i, j] =
						new Vector2((i - 9) * m_x_step, (9 - j) * m_y_step);
				}
			}
		}

		private void Update()
		{
			if (Owner.PredictState != PredictStatus.Predict) {
				return;
			}

			// Input only counts while the pointer is over this object; a button-up elsewhere only
			// ends the press, so a later hover over the board is not taken for a drag.
			GameObject obj = getClickedObject();

			if (obj == null || !obj.Equals(gameObject)) {
				if (Input.GetMouseButtonUp(0)) {
					m_is_mouseDown = false;
				}
				return;
			}

			if (Input.GetMouseButtonDown(0)) {
				m_is_mouseDown = true;
				m_is_moveMouse = false;

				m_vec_pos = getRelativePoint(gameObject);
			} else if (m_is_mouseDown && Input.GetMouseButtonUp(0)) {
				// It's a quick click
				if (!m_is_moveMouse) {
					Vector3 pos = getRelativePoint(gameObject);

					// Inverts the Coordinates mapping: with x step 2.125, a local x of 5.0 gives
					// 2.35, rounded to 2, so column 11. If the board has no zero cell, moveCursor
					// is skipped but the raw indices still become the past cell on release.
					m_current_row = 9 - getRow(pos.y);
					m_current_col = getColumn(pos.x) + 9;

					if (findNearPoint(ref m_current_col, ref m_current_row)) {
						moveCursor(m_current_row, m_current_col);
					}
				}

				m_is_mouseDown = false;
				m_is_moveMouse = false;

				m_past_row	= m_current_row;
				m_past_col	= m_current_col;
			} else if (m_is_mouseDown) {
				// The event of moving a mouse
				Vector3 pos = getRelativePoint(gameObject);

				// Offsets are measured from the press point rather than the previous frame and
				// applied to the past cell, so the move is cumulative over the whole drag.
				float x_diff = pos.x - m_vec_pos.x;
				float y_diff = pos.y - m_vec_pos.y;

				m_current_row = m_past_row;
				m_current_col = m_past_col;

				// A step counts once the offset exceeds one cell divided by the sensitivity, and
				// the offset is multiplied by the sensitivity before rounding: with sensitivity 2
				// and x step 2.125, an x_diff of 3.0 passes the 1.0625 threshold and gives 6.0 /
				// 2.125 = 2.82, three columns. Rows subtract because local y grows upward while
				// the row index grows downward.
				if (Mathf.Abs(x_diff) > (m_x_step / m_global_cursor_sensitivity)) {
					m_is_moveMouse = true;
					m_current_col = m_past_col + getColumn(x_diff * m_global_cursor_sensitivity);
				}
				if (Mathf.Abs(y_diff) > (m_y_step / m_global_cursor_sensitivity)) {
					m_is_moveMouse = true;
					m_current_row = m_past_row - getRow(y_diff * m_global_cursor_sensitivity);
				}

				if (m_is_moveMouse) {
					int past_col_safer = m_past_col;
					int past_row_safer = m_past_row;
					int future_col_safer = m_current_col;
					int future_row_safer = m_current_row;

					bool result = false;

					// On each axis that moved, the snap search covers only the span from the past
					// cell, inclusive, to the board edge in the direction moved, so the cursor is
					// not pulled back behind the drag; an axis that did not change searches its
					// full range.
					if (past_col_safer - future_col_safer > 0) {
						if (past_row_safer - future_row_safer > 0) {
							result = findNearPoint(ref m_current_col, ref m_current_row, 0, past_col_safer, 0, past_row_safer);
						} else if (past_row_safer - future_row_safer < 0) {
							result = findNearPoint(ref m_current_col, ref m_current_row, 0, past_col_safer, past_row_safer, _board_col - 1);
						} else {
							result = findNearPoint(ref m_current_col, ref m_current_row, 0, past_col_safer, 0, _board_col - 1);
						}
					} else if (past_col_safer - future_col_safer < 0) {
						if (past_row_safer - future_row_safer > 0) {
							result = findNearPoint(ref m_current_col, ref m_current_row, past_col_safer, _board_col - 1, 0, past_row_safer);
						} else if (past_row_safer - future_row_safer < 0) {
							result = findNearPoint(ref m_current_col, ref m_current_row, past_col_safer, _board_col - 1, past_row_safer, _board_col - 1);
						} else {
							result = findNearPoint(ref m_current_col, ref m_current_row, past_col_safer, _board_col - 1, 0, _board_col - 1);
						}
					} else {
						if (past_row_safer - future_row_safer > 0) {
							result = findNearPoint(ref m_current_col, ref m_current_row, 0, _board_col - 1, 0, past_row_safer);
						} else if (past_row_safer - future_row_safer < 0) {
							result = findNearPoint(ref m_current_col, ref m_current_row, 0, _board_col - 1, past_row_safer, _board_col - 1);
						}
					}

					// When neither axis differs from the past cell, as when the pointer returns
					// inside the threshold during a drag, no search runs and the cursor goes back
					// to the past cell.
					if (!result) {
						m_current_col = past_col_safer;
						m_current_row = past_row_safer;
					}

					moveCursor(m_current_row, m_current_col);
				}
			}
		}

		#endregion

		internal	void ChangeVisibleEdge(bool visible)
		{
			NGUITools.SetActive(GbjEdge, visible);
		}

		internal	void SetEdge(Vector2 pos)
		{
			float z = GbjEdge.transform.localPosition.z;

			GbjEdge.transform.localPosition = new Vector3(pos.x, pos.y, z);
		}

		/// <summary>
		/// Passes forbidden_color to BrdDisposer.BlockCursor before searching, then snaps from the
		/// centre cell (9, 9) to the closest zero cell on the whole board, staying at the centre if
		/// none is found; past is set too, so the next drag starts here.
		/// </summary>
		internal void InitCursor(int forbidden_color)
		{
			Owner.BrdDisposer.BlockCursor(forbidden_color);

			m_current_col = m_current_row = 9;

			findNearPoint(ref m_current_col, ref m_current_row);

			m_past_col	= m_current_col;
			m_past_row	= m_current_row;

			moveCursor(m_current_row, m_current_col);
		}

		internal void ForceMoveCursor(int col, int row)
		{
			m_past_col = m_current_col = col;
			m_past_row = m_current_row = row;

			moveCursor(row, col);
		}

		/// <summary>
		/// Stop hides the cursor; any other status shows it and rewinds every attached tweener,
		/// leaving them enabled only for Predict.
		/// </summary>
		internal	void ChangeCursor(PredictStatus status)
		{
			if (status == PredictStatus.Stop) {
				NGUITools.SetActive(GbjCursor, false);
			} else {
				NGUITools.SetActive(GbjCursor, true);

				UITweener[] twp = GbjCursor.GetComponents<UITweener>();
				
				for (int i = 0; i < twp.Length; ++i) {
					twp[i].PlayForward();
					twp[i].ResetToBeginning();

					twp[i].enabled = status == PredictStatus.Predict;
				}
			}
		}

		#region PRIVATE

		/// <summary>
		/// Clamps out-of-range indices to the board edge so Coordinates is never indexed outside its
		/// bounds.
		/// </summary>
		private	void moveCursor(int row, int col)
		{
			if (row < 0) {
				row = 0;
			} else if (row >= _board_col) {
				row = _board_col - 1;
			}

			if (col < 0) {
				col = 0;
			} else if (col >= _board_col) {
				col = _board_col - 1;
			}

			float z = GbjCursor.transform.localPosition.z;

			Vector2 pos	= Owner.Coordinates[col, row];

			GbjCursor.transform.localPosition = new Vector3(pos.x, pos.y, z);
		}

		/// <summary>
		/// Convert.ToInt32 rounds to the nearest integer and halves to the even one, so 2.5 steps
		/// gives 2 and 3.5 gives 4; negative offsets give negative counts.
		/// </summary>
		private	int getColumn(float local_x)
		{
			float col = local_x / m_x_step;

			return Convert.ToInt32(col);
		}

		private	int getRow(float local_y)
		{
			float row = local_y / m_y_step;

			return Convert.ToInt32(row);
		}

		private	bool findNearPoint(ref int col, ref int row)
		{
			return findNearPoint(ref col, ref row, 0, _board_col - 1, 0, _board_col - 1);
		}

		/// <summary>
		/// Keeps the zero cell in the inclusive spans with the smallest squared distance to (col,
		/// row), accepting only distances below the starting bound; ties keep the lowest column,
		/// then the lowest row. On success col and row are overwritten, otherwise they are left
		/// unchanged.
		/// </summary>
		private	bool findNearPoint(ref int col, ref int row, int col_from, int col_through, int row_from, int row_thourgh)
		{
			int nearest_col = 9;
			int nearest_row = 9;

			double nearest_distance	= 649;

			bool found_nearest_one = false;

			for (int i = col_from; i <= col_through; ++i) {
				for (int j = row_from; j <= row_thourgh; ++j) {
					if (_block_map[i, j] == 0) {
						double distance = Mathf.Pow(i - col, 2) + Mathf.Pow(j - row, 2);

						if (distance < nearest_distance) {
							nearest_distance = distance;
							nearest_col = i;
							nearest_row = j;
							found_nearest_one = true;
						}
					}
				}
			}

			if (found_nearest_one) {
				col = nearest_col;
				row = nearest_row;
			}

			return found_nearest_one;
		}

		/// <summary>
		/// In reference mode the NGUI hovered object is used as is; otherwise a main-camera raycast
		/// runs only when no UI object is hovered or the hovered one carries the game view scene
		/// name, which is fetched once and cached.
		/// </summary>
		private	GameObject getClickedObject()
		{
			GameObject obj = null;

			if (Owner.IsReferenceMode) {
				obj = UICamera.hoveredObject;
			} else {
				if (string.IsNullOrEmpty(m_scene_name)) {
					m_scene_name = SceneMng.Instance.GetSceneName(SceneKind.GameView);
				}

				if (UICamera.hoveredObject == null || UICamera.hoveredObject.name.Equals(m_scene_name)) {
					RaycastHit hit;

					Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

					if (Physics.Raycast(ray.origin, ray.direction * 10, out hit)) {
						obj	= hit.collider.gameObject;
					}
				}
			}

			return	obj;
		}

		/// <summary>
		/// Converts the raycast hit point into obj's local space; a null obj gives Vector3.one.
		/// </summary>
		private	Vector3	getRelativePoint(GameObject obj)
		{
			if (obj != null) {
				if (Owner.IsReferenceMode) {
					// UI Camera raycast
					Ray ray = UICamera.mainCamera.ScreenPointToRay(Input.mousePosition);

					RaycastHit hit;

					Physics.Raycast(ray, out hit);

					return obj.transform.InverseTransformPoint(hit.point);
				} else {
					Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

					RaycastHit hit;

					Physics.Raycast(ray, out hit);

					return	obj.transform.InverseTransformPoint(hit.point);
				}
			}

			return Vector3.one;
		}

		#endregion
	}
}
