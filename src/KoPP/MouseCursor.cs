/*
 * Draws a software cursor as an NGUI sprite while the UI control scheme is Controller, and swaps
 * hardware cursor textures on button presses while it is Mouse. It also owns the tooltip that
 * ToolTip's static methods drive. Awake keeps one instance, and DontDestroyOnLoad carries it
 * across scenes. MoveCursor stores a destination in static fields, which the software loop applies
 * on its next frame; a selected UI object overrides that destination every frame.
 */
using JalririaGames;
using System;
using System.Collections;
using UnityEngine;

namespace KoPP {

    public class MouseCursor : MonoBehaviour {
        private UISprite cursor;
        private Vector3 lastMousePosition;
        /// <summary>
        /// These are static so MoveCursor works without an instance; wantsMove is cleared once the
        /// software loop has applied the position.
        /// </summary>
        private static Vector3 moveDestination;
        private static bool wantsMove = false;

        [SerializeField]
        private Texture2D _cursorNormal;
        [SerializeField]
        private Texture2D _cursorPressed;

        private UICamera.ControlScheme _controlType = UICamera.ControlScheme.Touch;

        public GameObject tooltipPrefab = null;
        [HideInInspector]
        public ToolTip toolTip = null;

        private static MouseCursor _instance;

        public MouseCursor() {
        }

        /// <summary>
        /// A second cursor destroys its GameObject; the first stays the instance.
        /// </summary>
        private void Awake() {
            if(_instance != null)
                Destroy(this.gameObject);
            else
                _instance = this;
        }

        public static MouseCursor Instance {
            get { return _instance; }
        }

        public static void MoveCursor(Vector3 destination) {
            moveDestination = destination;
            wantsMove = true;
        }

        // Use this for initialization
        private void Start() {
            lastMousePosition = Vector3.zero;
            cursor = GetComponentInChildren<UISprite>();
            cursor.spriteName = "cursor_icon_normal";
            cursor.MakePixelPerfect();

            // A tooltip assigned before Start is reused. Otherwise one is built from tooltipPrefab
            // and parented under the cursor with unit scale and zero offset, so it follows the
            // cursor.
            if(toolTip == null) {
                toolTip = (Instantiate(tooltipPrefab) as GameObject).GetComponent<ToolTip>();
                toolTip.transform.parent = this.transform;
                toolTip.transform.localScale = Vector3.one;
                toolTip.transform.localPosition = Vector3.zero;
            }

            // The hardware cursor is hidden here and only shown again by EnableFakeCursor(false).
            // The cursor is kept across scene loads, where a second one destroys itself.
            Screen.showCursor = false;
            DontDestroyOnLoad(this.gameObject);
        }

        /// <summary>
        /// True hides the hardware cursor and shows the sprite; false does the reverse.
        /// </summary>
        private void EnableFakeCursor(bool enabled) {
            Screen.showCursor = !enabled;
            cursor.enabled = enabled;
            NGUITools.SetActive(cursor.gameObject, enabled);
        }

        private IEnumerator UpdateSoftwareMouse() {
            EnableFakeCursor(true);
            while(UICamera.currentScheme == UICamera.ControlScheme.Controller) {
                Vector3 newPosition = Input.mousePosition;
                // The position is recomputed only when the mouse actually moved, so a still mouse
                // does not undo a controller-set position.
                if(!newPosition.Equals(lastMousePosition)) {
                    lastMousePosition = Input.mousePosition;
                    transform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    // Keeps x and y from the screen-to-world conversion but pins local z at -1100.
                    transform.localPosition = new Vector3(
                        transform.localPosition.x,
                        transform.localPosition.y,
                        -1100
                    );
                }

                // A selected object pulls the cursor to its centre. It uses the UISprite world
                // centre if there is one, else the BoxCollider bounds centre, else the transform
                // position.
                if(UICamera.selectedObject != null) {
                    var sprite = UICamera.selectedObject.GetComponent<UISprite>();
                    if(sprite != null) {
                        moveDestination = sprite.worldCenter;
                    }
                    else {
                        var collider = UICamera.selectedObject.GetComponent<BoxCollider>();
                        if(collider != null) {
                            moveDestination = collider.bounds.center;
                        }
                        else {
                            moveDestination = UICamera.selectedObject.transform.position;
                        }
                    }
                }

                // Selection applies every frame; a MoveCursor request applies once and is then
                // cleared.
                if(wantsMove || UICamera.selectedObject) {
                    wantsMove = false;
                    transform.position = moveDestination;
                }

                if(Input.GetMouseButtonDown(0)) {
                    cursor.spriteName = "cursor_icon_pressed";
                    cursor.MakePixelPerfect();
                }
                else if(Input.GetMouseButtonUp(0)) {
                    cursor.spriteName = "cursor_icon_normal";
                    cursor.MakePixelPerfect();
                }
                yield return null;
            }
            yield break;
        }

        /// <summary>
        /// Mouse mode shows the system cursor and swaps its texture on left button down and up,
        /// with the hotspot at the texture's top-left.
        /// </summary>
        private IEnumerator UpdateHardwareMouse() {
            EnableFakeCursor(false);
            while(UICamera.currentScheme == UICamera.ControlScheme.Mouse) {
                if(Input.GetMouseButtonDown(0)) {
                    Cursor.SetCursor(_cursorPressed, Vector2.zero, CursorMode.Auto);
                }
                else if(Input.GetMouseButtonUp(0)) {
                    Cursor.SetCursor(_cursorNormal, Vector2.zero, CursorMode.Auto);
                }
                yield return null;
            }
            yield break;
        }
    }
}
