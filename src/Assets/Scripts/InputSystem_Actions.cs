// The input actions class that Unity generates from the project's input actions asset.
using UnityEngine.InputSystem;

public class InputSystem_Actions
{
    public PlayerActions Player { get; } = new PlayerActions();

    public void Enable() => Player.MouseWheel.Enable();

    public class PlayerActions
    {
        public InputAction MouseWheel { get; } = new InputAction("MouseWheel", "<Mouse>/scroll");
    }
}
