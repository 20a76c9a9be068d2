/*
 * Drives controller or keyboard navigation over a set of JalririaSimpleButton targets handed to
 * Init, keeping one current index until Close clears the set. Move picks the next button from a
 * UIKeyNavigation rule on the current button or, failing that, by a geometric search along the
 * movement direction. MoveSelector applies the choice by placing the selector sprite, switching
 * highlight and hover state, or clicking at once. Select clicks the current button, while Close,
 * Reset and mouse input in Update end the session. SampleMove runs the same search without
 * changing anything. Init resets the tunable public fields, so callers set them afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;


public class ControllerSelector : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so Instance returns whichever instance woke last.
    /// </summary>
    private static ControllerSelector _instance;
    [HideInInspector]
    public bool Initialized = false;
    [SerializeField]
    private UISprite selector;
    /// <summary>
    /// Realtime stamp of the last navigation step taken by Move; it throttles held input in Move
    /// and SampleMove, and blocks Init for 0.3 seconds while no session is open.
    /// </summary>
    private float lastMovement;
    private List<JalririaSimpleButton> _buttons = new List<JalririaSimpleButton>();
    /// <summary>
    /// -1 means no selection; Close returns it to -1.
    /// </summary>
    private int _currentIndex = -1;
    private bool _useSelector;
    private bool _hoverOnSelect;
    /// <summary>
    /// Set by Init and cleared by the first Move; while set in hover-on-select mode, that first
    /// Move ignores the direction.
    /// </summary>
    public bool firstMove = false;

    /// <summary>
    /// Minimum seconds between steps while the axis stays off zero; Init restores 0.25.
    /// </summary>
    public float moveInterval = 0.25f;


    /// <summary>
    /// Scales the current button's collider box that a candidate must reach to be chosen; Init
    /// restores 1, and the fallback pass uses three times this value.
    /// </summary>
    public float acquistionStrength = 1;
    public bool playSound = true;
    public bool ignoreColliderCheck = false;
    public static ControllerSelector Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// True in selector mode, in hover-on-select mode, or when the current button has hoverAsClick;
    /// when false, MoveSelector clicks each button it lands on instead of highlighting it.
    /// </summary>
    bool UseHighlight
    {
        get
        {
            return _useSelector || _hoverOnSelect || (_currentIndex > -1 && _currentIndex < _buttons.Count && _buttons[_currentIndex].hoverAsClick);
        }
    }

    void Awake()
    {
        _instance = this;
    }

    public JalririaSimpleButton CurrentSelection
    {
        get
        {
            if (_buttons.Count > _currentIndex && _currentIndex > -1)
                return _buttons[_currentIndex];
            return null;
        }
    }

    public int CurrentIndex
    {
        get { return _currentIndex; }
    }

    /// <summary>
    /// Replaces the navigable buttons and selects the clamped start index without a sound. A call
    /// made within 0.3 seconds of the last Move while no session is open is dropped. With no
    /// buttons it only sets Initialized, leaving the list, index and modes as they were. The four
    /// tunable fields are reset at the end, so custom values must be set after this call.
    /// </summary>
    public void Init(bool useSelector, bool hoverOnSelect, int startIndex, params JalririaSimpleButton[] buttons)
    {

        if (!Initialized && lastMovement + 0.3f > Time.realtimeSinceStartup)
        {
            return;
        }

        if (buttons.Length == 0)
        {
            Initialized = true;
            return;
        }
        WaitingReset = false;
        // Clears the highlight on the previous session's button before the list is replaced.
        if (UseHighlight && _currentIndex > -1 && _currentIndex < _buttons.Count && _buttons[_currentIndex] != null)
            _buttons[_currentIndex].ControllerHighlight(false);
        // MoveSelector returns early when asked for the current index, so resetting to -1 here
        // guarantees the start index is applied even if it equals the old one.
        _currentIndex = -1;
        _buttons = new List<JalririaSimpleButton>(buttons);
        _useSelector = useSelector;
        _hoverOnSelect = hoverOnSelect;
        selector.enabled = _useSelector;
        Initialized = true;
        firstMove = true;
        // Clamping keeps the start in range: startIndex 7 with 3 buttons becomes 2.
        MoveSelector(Mathf.Clamp(startIndex, 0, buttons.Length - 1), true);
        acquistionStrength = 1;
        moveInterval = 0.25f;
        playSound = true;
        ignoreColliderCheck = false;
    }

    /// <summary>
    /// Steps the selection one button in the given direction. While the last axis movement is not
    /// zero (input held), calls are ignored until moveInterval has passed since the last step; a
    /// fresh movement from zero passes at once.
    /// </summary>
    public void Move(Vector2 movement)
    {
        if (!Initialized || _buttons.Count == 0 || (JalririaInputManager.Instance.lastAxisMovement != Vector2.zero && lastMovement + moveInterval > Time.realtimeSinceStartup))
        {
            return;
        }

        // The first move after Init in hover-on-select mode only confirms the start button: a zero
        // direction projects every candidate onto the current point, so the geometric search below
        // finds nothing.
        if (firstMove && _hoverOnSelect)
        {
            movement = Vector2.zero;
        }
        firstMove = false;

        float min = 1000;
        int toReturn = _currentIndex;



        // A destroyed or missing current button ends the session.
        if (_buttons[_currentIndex] == null)
        {
            Close();
            return;
        }

        // UISlider Controller support
        if (_buttons[_currentIndex].GetComponent<UISlider>() != null)
        {
            var slider = _buttons[_currentIndex].GetComponent<UISlider>();
            if (slider.fillDirection == UIProgressBar.FillDirection.LeftToRight &&
               slider.onChange.Count > 0)
            {
                if (Vector3.right.AxisCompareTo(movement, 0.75f))
                {
                    slider.value += -0.01f;
                    return;
                }
                else if (Vector3.left.AxisCompareTo(movement, 0.75f))
                {
                    slider.value += 0.01f;
                    return;
                }
            }
        }

        // TAVERN Filters
        if (_buttons[_currentIndex].GetComponent<TavernSlotDrag>() != null)
        {
            var tavern = ScreenHelper.Instance.GetScreen<TavernScreen>("Panel-Tavern");

            if (Vector3.right.AxisCompareTo(movement, 0.75f))
            {
                tavern.ControllerIndex = _currentIndex;
                tavern.SelectSlot(_buttons[_currentIndex].GetDataholder().intParamValue - 1);
                Close();
                if (playSound)
                    MediaLibrary.Instance.PlayNavigateSound();
                return;
            }
            else if (Vector3.left.AxisCompareTo(movement, 0.75f))
            {
                tavern.ControllerIndex = _currentIndex;
                tavern.SelectSlot(_buttons[_currentIndex].GetDataholder().intParamValue + 1);
                Close();
                if (playSound)
                    MediaLibrary.Instance.PlayNavigateSound();
                return;
            }
        }


        lastMovement = Time.realtimeSinceStartup;
        JalririaSimpleButton current = _buttons[_currentIndex];
        JalririaSimpleButton target = null;
        if (current == null)
        {
            Close();
            return;
        }
        // An explicit UIKeyNavigation rule wins over the geometric search. If its target is not in
        // the list, the target's own rule for the same direction is followed once; if that also
        // fails, toReturn is -1 and MoveSelector ignores it.
        if (HasMovementRule(_buttons[_currentIndex], movement, out target))
        {
            toReturn = _buttons.FindIndex(x => x == target);

            if (toReturn == -1 && HasMovementRule(target, movement, out target))
                toReturn = _buttons.FindIndex(x => x == target);
        }
        else
        {
            // Directions are taken negated, as in HasMovementRule: the search segment runs 100
            // units from the current centre opposite to movement. Each other button's centre is
            // projected onto it; buttons that project onto the start point are skipped, and the
            // rest go into evaluated. A candidate counts only if its collider reaches a box at the
            // projection sized like the current collider times acquistionStrength. The lowest sum
            // of distance along the segment plus sideways distance wins.
            List<JalririaSimpleButton> evaluated = new List<JalririaSimpleButton>();
            for (int i = 0; i < _buttons.Count; i++)
            {
                if (_buttons[_currentIndex] == _buttons[i])
                {
                    continue;
                }

                target = _buttons[i];
                if (target == null)
                    continue;

                Vector3 curpos = current.transform.TransformPoint(current.Collider.center);
                Vector3 tarpos = target.transform.TransformPoint(target.Collider.center);

                // Depth is dropped so that only screen-plane distance counts.
                curpos.z = 0;
                tarpos.z = 0;

                // Normalizing and then rounding snaps the input to one of eight directions: (0.9,
                // 0.3) normalizes to about (0.95, 0.32) and rounds to (1, 0), while (0.7, 0.7)
                // rounds to (1, 1).
                movement = movement.normalized;
                movement = new Vector2(Mathf.Round(movement.x), Mathf.Round(movement.y));

                Vector3 moveToVector = new Vector3(movement.x, movement.y);

                var Projected = ClosestPointOnLine(curpos, curpos + moveToVector.normalized * -100f, tarpos);

                var bounds = new Bounds(Projected, current.Collider.bounds.size * acquistionStrength);
                var closestToCollider = target.Collider.ClosestPointOnBounds(Projected);
                closestToCollider.z = 0;
                if (Projected != curpos)
                {
                    evaluated.Add(target);
                    if (bounds.Contains(closestToCollider))
                    {
                        float distanceToCurrent = (curpos - Projected).magnitude;
                        // Sideways distance counts as zero when the projection lies on the
                        // target's bounds. For the current centre at (0,0), movement (0,-1) and a
                        // target centre at (5,40), the projection is (0,40), so the score is 40 +
                        // 5 = 45 unless the bounds cover the projection.
                        float distanceToTarget = (Projected == closestToCollider) ? 0 : (Projected - tarpos).magnitude;

                        if (distanceToCurrent + distanceToTarget < min)
                        {
                            toReturn = i;
                            min = distanceToCurrent + distanceToTarget;
                        }
                    }
                }
            }

            // not found!?
            if (toReturn == _currentIndex)
            {
                foreach (var button in evaluated)
                {
                    Vector3 curpos = current.transform.TransformPoint(current.Collider.center);
                    Vector3 tarpos = button.transform.TransformPoint(button.Collider.center);
                    curpos.z = 0;
                    tarpos.z = 0;
                    movement = movement.normalized;
                    movement = new Vector2(Mathf.Round(movement.x), Mathf.Round(movement.y));
                    Vector3 moveToVector = new Vector3(movement.x, movement.y);
                    var Projected = ClosestPointOnLine(curpos, curpos + moveToVector.normalized * -100f, tarpos);

                    var bounds = new Bounds(Projected, current.Collider.bounds.size * acquistionStrength * 3);
                    var closestToCollider = button.Collider.ClosestPointOnBounds(Projected);
                    closestToCollider.z = 0;
                    float distanceToCurrent = (curpos - Projected).magnitude * 0.1f;
                    float distanceToTarget = (Projected == closestToCollider) ? 0 : (Projected - tarpos).magnitude;

                    if (bounds.Contains(closestToCollider) && distanceToCurrent + distanceToTarget < min)
                    {
                        toReturn = _buttons.FindIndex(x => x == button);
                        min = distanceToCurrent + distanceToTarget;
                    }

                }
            }
        }
        // Does nothing when toReturn is still the current index or is -1.
        MoveSelector(toReturn);

    }


    /// <summary>
    /// Projects point onto the segment and clamps the result to its ends. For start (0,0), end
    /// (0,100) and point (5,40), t is 40 and the result is (0,40). A t of 0 or less returns the
    /// start, a t of 100 or more returns the end, and a zero-length segment always yields the
    /// start.
    /// </summary>
    Vector3 ClosestPointOnLine(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
    {
        Vector3 vVector1 = point - lineStart;
        Vector3 vVector2 = (lineEnd - lineStart).normalized;
        float d = Vector3.Distance(lineStart, lineEnd);
        float t = Vector3.Dot(vVector2, vVector1);

        if (t <= 0)
            return lineStart;

        if (t >= d)
            return lineEnd;

        Vector3 vVector3 = vVector2 * t;

        Vector3 vClosestPoint = lineStart + vVector3;

        return vClosestPoint;
    }

    /// <summary>
    /// Looks up the UIKeyNavigation neighbour for the negated movement, testing up, down, left and
    /// right in that order. It returns true only when that neighbour has a JalririaSimpleButton; a
    /// neighbour without one logs a warning and yields false.
    /// </summary>
    bool HasMovementRule(JalririaSimpleButton button, Vector2 movement, out JalririaSimpleButton target)
    {
        GameObject finalTarget = null;
        target = null;
        var rule = button.GetComponent<UIKeyNavigation>();

        if (rule == null)
            return false;

        if (Vector3.up.AxisCompareTo(-movement, 0.5f))
        {
            finalTarget = rule.onUp;
        }
        else if (Vector3.down.AxisCompareTo(-movement, 0.5f))
        {
            finalTarget = rule.onDown;
        }
        else if (Vector3.left.AxisCompareTo(-movement, 0.5f))
        {
            finalTarget = rule.onLeft;
        }
        else if (Vector3.right.AxisCompareTo(-movement, 0.5f))
        {
            finalTarget = rule.onRight;
        }

        if (finalTarget != null)
        {
            target = finalTarget.GetComponent<JalririaSimpleButton>();
            if (target == null)
            {
                Debug.LogWarning(button.ToString() + ": UIKeyNavigation rule exists but couldn't find JalririaSimpleButton component");
            }
        }
        return target != null;
    }

    /// <summary>
    /// Makes i current unless it is out of range or already current. The outgoing button's
    /// highlight and UIButton hover are cleared based on the old UseHighlight value. The new button
    /// is then highlighted, or clicked through Select when UseHighlight, now read from the new
    /// button's hoverAsClick, is false. Only the initial move from Init is silent.
    /// </summary>
    public void MoveSelector(int i, bool initial = false)
    {
        if (i < 0 || i >= _buttons.Count || _currentIndex == i)
        {
            return;
        }

        if (UseHighlight)
        {
            if (_currentIndex >= 0 && _currentIndex < _buttons.Count)
            {

                _buttons[_currentIndex].ControllerHighlight(false);
                if (_buttons[_currentIndex].GetComponent<UIButton>() != null)
                    _buttons[_currentIndex].GetComponent<UIButton>().SetState(UIButtonColor.State.Normal, true);

            }
        }

        _currentIndex = i;

        if (_useSelector)
        {
            // The selector sprite follows the button's collider centre in world space.
            transform.position = _buttons[i].transform.TransformPoint(_buttons[i].Collider.center);
        }
        if(!UseHighlight)
        {
            Select(true);
        }

        if (UseHighlight)
        {
            _buttons[_currentIndex].ControllerHighlight(true);
            if (_buttons[_currentIndex].GetComponent<UIButton>() != null)
                _buttons[_currentIndex].GetComponent<UIButton>().SetState(UIButtonColor.State.Hover, true);

        }

        if (!initial && playSound)
            MediaLibrary.Instance.PlayNavigateSound();
    }

    /// <summary>
    /// Clicks the current button if it is active and enabled; in highlight mode its collider must
    /// also be enabled unless ignoreColliderCheck is set. An invalid index closes the session, and
    /// in selector mode every Select closes it.
    /// </summary>
    public void Select(bool fromMovement = false)
    {
        if (!Initialized)
        {
            return;
        }
        if (_currentIndex < 0 || _currentIndex >= _buttons.Count)
        {
            Close();
            return;
        }

        var button = _buttons[_currentIndex];
        if (button.gameObject.activeInHierarchy && button.IsEnabled)
        {
            if (ignoreColliderCheck || !UseHighlight || (UseHighlight && button.collider.enabled))
                button.ControllerClick();
        }

        if (_useSelector)
            Close();
    }

    /// <summary>
    /// Ends the session: clears the highlight, hides the selector, empties the list and marks the
    /// selector uninitialised. WaitingReset is raised unless exit is true, and Init lowers it
    /// again.
    /// </summary>
    public void Close(bool exit = false)
    {
        if (!Initialized)
        {
            return;
        }

        if (UseHighlight && _buttons.Count > _currentIndex && _currentIndex > -1 && _buttons[_currentIndex] != null)
            _buttons[_currentIndex].ControllerHighlight(false);

        selector.enabled = false;
        _buttons.Clear();
        _currentIndex = -1;
        Initialized = false;

        if (!exit)
            WaitingReset = true;
    }

    public bool WaitingReset { get; set; }

    /// <summary>
    /// Closes without raising WaitingReset and sends an empty axis movement to the input manager.
    /// </summary>
    public void Reset()
    {
        if (!Initialized)
        {
            return;
        }
        Close(true);
        JalririaInputManager.Instance.SendEmptyAxisMovement();
    }

    /// <summary>
    /// A left click or positive mouse-axis motion hands control back to the mouse by closing
    /// without raising WaitingReset.
    /// </summary>
    void Update()
    {
        if (Initialized && (
            Input.GetMouseButtonDown(0) || Input.GetAxis("mouse x") > 0 || Input.GetAxis("mouse y") > 0))
        {
            Close(true);
        }
    }

    /// <summary>
    /// Predicts the index Move would reach, using the same throttle, rule lookup and two-pass
    /// search, but changes no state. It skips slider and tavern handling and the second rule hop,
    /// does not stamp lastMovement and does not clear firstMove. It returns true when the predicted
    /// index differs, including -1 when a rule target is not in the list.
    /// </summary>
    public bool SampleMove(Vector2 movement, out int newIndex)
    {
        newIndex = _currentIndex;
        if (!Initialized || _buttons.Count == 0 || (JalririaInputManager.Instance.lastAxisMovement != Vector2.zero && lastMovement + moveInterval > Time.realtimeSinceStartup))
        {
            return false;
        }

        if (firstMove && _hoverOnSelect)
        {
            movement = Vector2.zero;
        }

        float min = 1000;
        

        JalririaSimpleButton current = _buttons[_currentIndex];
        JalririaSimpleButton target = null;

        if (HasMovementRule(_buttons[_currentIndex], movement, out target))
        {
            newIndex = _buttons.FindIndex(x => x == target);
        }
        else
        {
            List<JalririaSimpleButton> evaluated = new List<JalririaSimpleButton>();
            for (int i = 0; i < _buttons.Count; i++)
            {
                if (_buttons[_currentIndex] == _buttons[i])
                {
                    continue;
                }

                target = _buttons[i];

                Vector3 curpos = current.transform.TransformPoint(current.Collider.center);
                Vector3 tarpos = target.transform.TransformPoint(target.Collider.center);

                curpos.z = 0;
                tarpos.z = 0;

                movement = movement.normalized;
                movement = new Vector2(Mathf.Round(movement.x), Mathf.Round(movement.y));

                Vector3 moveToVector = new Vector3(movement.x, movement.y);

                var Projected = ClosestPointOnLine(curpos, curpos + moveToVector.normalized * -100f, tarpos);

                var bounds = new Bounds(Projected, current.Collider.bounds.size * acquistionStrength);
                var closestToCollider = target.Collider.ClosestPointOnBounds(Projected);
                closestToCollider.z = 0;
                if (Projected != curpos)
                {
                    evaluated.Add(target);
                    if (bounds.Contains(closestToCollider))
                    {
                        float distanceToCurrent = (curpos - Projected).magnitude;
                        float distanceToTarget = (Projected == closestToCollider) ? 0 : (Projected - tarpos).magnitude;

                        if (distanceToCurrent + distanceToTarget < min)
                        {
                            newIndex = i;
                            min = distanceToCurrent + distanceToTarget;

                        }
                    }
                }
            }

            // not found!?
            if (newIndex == _currentIndex)
            {
                foreach (var button in evaluated)
                {
                    Vector3 curpos = current.transform.TransformPoint(current.Collider.center);
                    Vector3 tarpos = button.transform.TransformPoint(button.Collider.center);
                    curpos.z = 0;
                    tarpos.z = 0;
                    movement = movement.normalized;
                    movement = new Vector2(Mathf.Round(movement.x), Mathf.Round(movement.y));
                    Vector3 moveToVector = new Vector3(movement.x, movement.y);
                    var Projected = ClosestPointOnLine(curpos, curpos + moveToVector.normalized * -100f, tarpos);

                    var bounds = new Bounds(Projected, current.Collider.bounds.size * acquistionStrength * 3);
                    var closestToCollider = button.Collider.ClosestPointOnBounds(Projected);
                    closestToCollider.z = 0;
                    float distanceToCurrent = (curpos - Projected).magnitude * 0.1f;
                    float distanceToTarget = (Projected == closestToCollider) ? 0 : (Projected - tarpos).magnitude;

                    if (bounds.Contains(closestToCollider) && distanceToCurrent + distanceToTarget < min)
                    {
                        newIndex = _buttons.FindIndex(x => x == button);
                        min = distanceToCurrent + distanceToTarget;
                    }

                }
            }
        }
        return newIndex != _currentIndex;
    }
}
