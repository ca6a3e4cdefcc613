using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class CursorController : MonoBehaviour
{
    public enum CursorState
    {
        mouse,
        drag
    }

    public List<Texture2D> cursorImages;
    public int currentCursor;
    public bool isDefaultCursor = true;

    void Update()
    {
        if (Mouse.current.leftButton.wasReleasedThisFrame && !isDefaultCursor)
        {
            SetCursorImage((int)CursorType.Mouse);
        }
    }

    public void SetCursorImage(int index)
    {
        currentCursor = index;
        isDefaultCursor = index == (int)CursorType.Mouse;
        Cursor.SetCursor(cursorImages[index], Vector2.zero, CursorMode.Auto);
    }

    public void SetCursorImage(CursorState cursorState)
    {
        SetCursorImage((int)cursorState);
    }
}
