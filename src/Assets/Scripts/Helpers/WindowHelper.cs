/*
 * Returns where the mouse ray meets the plane at depth z, using t = (z − origin.z) / direction.z
 * along the ray.
 */
using UnityEngine;

public static class WindowHelper
{
    public static Vector3 GetMouseWorldOnPlane(float z, Camera camera)
    {
        Ray ray = camera.ScreenPointToRay(Input.mousePosition);
        float distance = (z - ray.origin.z) / ray.direction.z;
        return ray.origin + ray.direction * distance;
    }
}
