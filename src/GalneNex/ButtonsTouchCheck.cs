using UnityEngine;

namespace GalneNex
{
    // Sends ButtonAction to each active button of the page in use that a press lands on.
    public class ButtonsTouchCheck : MonoBehaviour
    {
        public static ButtonsTouchCheck instance;
        public Transform[] buttonsTransforms;
        public Transform[] buttonsEntryPage;
        public Transform[] buttonsOptions;

        void Awake()
        {
            instance = this;
        }

        public static void SetActiveButtons(Transform[] buttons, bool active)
        {
            if (null == buttons) return;
            foreach (Transform t in buttons)
            {
                if (null != t) t.gameObject.SetActive(active);
            }
        }

        void Update()
        {
            if (!Input.GetMouseButtonDown(0) || null == buttonsTransforms) return;
            Vector3 touchPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            foreach (Transform t in buttonsTransforms)
            {
                if (null == t || !t.gameObject.activeSelf) continue;
                // The button's rectangle is its scale around its position; the point has no size.
                Vector3 s = t.localScale;
                if (LibMath.Rect.RectCollideRect(t.position.x - s.x * 0.5f, t.position.y - s.y * 0.5f, s.x, s.y, touchPoint.x, touchPoint.y, 0, 0))
                {
                    t.gameObject.SendMessage("ButtonAction", touchPoint);
                }
            }
        }
    }
}
