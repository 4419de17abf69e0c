using UnityEngine;

namespace Veltafen.Client.HandTalk.Utils
{
    /// <summary>
    /// unity ui를 운영하는데 필요한 util함수 정의
    /// </summary>
	public class UIUtil
	{
        /// <summary>
        /// 쉽게 부모 오브젝트에 자식 오브젝트를 추가한다.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child"></param>
		public static void AddChild(GameObject parent, GameObject child)
		{
			// Does nothing if either argument is null.
			if (parent != null && child != null)
			{
				// Setting parent keeps the world transform, so the locals are reset to sit exactly
				// at the parent's origin.
				child.transform.parent = parent.transform;
				child.transform.localScale = Vector3.one;
				child.transform.localRotation = Quaternion.identity;
				child.transform.localPosition = Vector3.zero;
				// Copies the layer so the child is drawn by the same layer-filtered camera as its
				// parent.
				child.layer = parent.layer;
			}
		}

        /// <summary>
        /// 해당 오브젝트의 모든 children 오브젝트들을 제거
        /// </summary>
        /// <param name="parent"></param>
        /// <remarks>NGUITools.DestoryImediate를 직접 호출하는 경우 에러를 발생함.</remarks>
		public static void DestroyChildren(GameObject parent)
		{
			// A null parent throws.
			int childrenCount = parent.transform.childCount;
			if(childrenCount > 0)
			{
				// Walks backwards because DestroyImmediate removes each child at once, which would
				// shift the indices of the ones after it.
				for (int i = childrenCount - 1; i >= 0; i--) 
				{
					Transform eachChild = parent.transform.GetChild (i);
					if (eachChild != null) {
						NGUITools.DestroyImmediate(eachChild.gameObject);
					}
				}
			}
		}

		public static bool IsHangulJamo(char ch)
		{
			// Covers the Hangul Jamo block U+1100 to U+11FF and Compatibility Jamo U+3130 to
			// U+318F.
			return (0x1100 <= ch && ch < 0x1200)
				|| (0x3130 <= ch && ch <= 0x318f);
		}

		// 줄바꿈 단계에서 고려할 추가 중점 문자 검사
		public static bool IsMiddleDot(char ch)
		{
			// 0x318d, 0x119e and 0x11a2 also fall inside the IsHangulJamo ranges, so those
			// characters pass both checks.
			return ch == 0x318d || ch == 0x119e || ch == 0x11a2 || ch == 0x2022 || ch == 0x2025 || ch == 0xb7 || ch == 0xfe55;
		}
	}
}
