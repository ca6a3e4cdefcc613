// Stand-in for Unity's input: the legacy Input.mousePosition and the Input System package
// (Mouse, Keyboard, InputAction). The host sets the devices' state between frames.
// Written for OA-App from its callers; Unity is not on these machines.
using System;

namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition => InputSystem.Mouse.current.position.ReadValue();

        internal static void BeginFrame()
        {
            InputSystem.Mouse.current.leftButton.BeginFrame();
            InputSystem.Keyboard.current.escapeKey.BeginFrame();
        }

        internal static void EndFrame()
        {
            InputSystem.Mouse.current.scroll.Set(Vector2.zero);
            InputSystem.Keyboard.current.escapeKey.Set(false);
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class InputControl<T>
    {
        T value;
        public T ReadValue() => value;
        public void Set(T v) => value = v;
    }

    public class ButtonControl
    {
        bool down, wasDown;
        public bool isPressed => down;
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }
        public bool IsPressed() => down;
        /// <summary>Host call: the button's state from the next frame on.</summary>
        public void Set(bool pressed) => down = pressed;
        internal void BeginFrame()
        {
            wasPressedThisFrame = down && !wasDown;
            wasReleasedThisFrame = !down && wasDown;
            wasDown = down;
        }
    }

    public class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public InputControl<Vector2> position { get; } = new InputControl<Vector2>();
        public InputControl<Vector2> scroll { get; } = new InputControl<Vector2>();
        public ButtonControl leftButton { get; } = new ButtonControl();
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public ButtonControl escapeKey { get; } = new ButtonControl();
    }

    public class InputAction
    {
        readonly string binding;
        bool enabled;
        public InputAction(string name = null, string binding = null) { this.binding = binding; }
        /// <summary>An action reads its control only once it is enabled, as in the Input System.</summary>
        public void Enable() => enabled = true;
        public T ReadValue<T>() where T : struct => !enabled ? default : binding switch
        {
            "<Mouse>/scroll" => (T)(object)Mouse.current.scroll.ReadValue(),
            _ => default
        };
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    /// <summary>Placeholder: the files name this namespace and call nothing from it.</summary>
    public struct InputEventPtr { }
}

namespace UnityEngine.Networking
{
    /// <summary>Placeholder: the files name this namespace and call nothing from it.</summary>
    public class UnityWebRequest { }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Placeholder: the files name this namespace and call nothing from it.</summary>
    public static class SceneManager { }
}
