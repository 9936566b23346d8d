/*
 * Builds one move vector and rise flag per frame from keyboard axes or an on-screen touch
 * joystick, and sends them to the game client.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
    public RectTransform JoystickBG;
    public RectTransform Joystick;

    private Vector2 _touchBegin;
    private int _beginFinger = -1;
    private bool _lastTouch;

    // Update is called once per frame
    void Update()
    {
        var myInput = Input.GetAxis("Horizontal") * Vector2.right + Input.GetAxis("Vertical") * Vector2.up;
        myInput.Normalize();

        bool rise = Input.GetButton("Jump");

        // The joystick radius is an eighth of screen width. The background is twice that, and the
        // knob is a quarter of the radius.
        var size = Screen.width / 8f;
        JoystickBG.sizeDelta = new Vector2(size, size) * 2;
        Joystick.sizeDelta = JoystickBG.sizeDelta / 8;

        // A negative x here means no joystick touch this frame.
        var selectedTouch = -1000 * Vector2.right;
        var selectedFinger = -1;

        foreach(var t in Input.touches)
        {
            // A touch drives the joystick if it is in the left two thirds of the screen or is the
            // finger that began the joystick; the last such touch wins. Any other touch counts as
            // rise.
            if (t.position.x < Screen.width * 2f / 3f || t.fingerId == _beginFinger)
            {
                selectedTouch = t.position;
                selectedFinger = t.fingerId;
            }
            else
            {
                rise = true;
            }
        }

        bool isTouched = selectedTouch.x >= 0;
        if (isTouched)
        {
            if (!_lastTouch)
            {
                // A fresh touch fixes the joystick origin and its owning finger.
                _touchBegin = selectedTouch;
                _beginFinger = selectedFinger;
            }

            JoystickBG.anchoredPosition = _touchBegin;
            var diff = selectedTouch - _touchBegin;
            diff = Vector2.ClampMagnitude(diff, size);
            Joystick.anchoredPosition = diff;

            // Touch input replaces keyboard input. With size 100, a drag of (50,0) gives (0.5,0),
            // and longer drags are clamped to length 1.
            myInput = diff / size;
        }
        else
        {
            // With no touch, the background moves to the off-screen sentinel and the finger is
            // released.
            JoystickBG.anchoredPosition = selectedTouch;
            _beginFinger = -1;
        }

        _lastTouch = isTouched;
        GameClient.Instance?.SendInput(myInput, rise);
    }
}
