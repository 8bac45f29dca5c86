/*
 * Each frame, moves this object along its parent's forward ray to where that ray meets the y=0
 * plane.
 */
using UnityEngine;

namespace LansaLix
{
    public class PositionAtFloorPlaneRelativeToParent : MonoBehaviour
    {
        private Plane floorPlane;

        void Awake()
        {
            floorPlane = new Plane(Vector3.up, 0);
        }

        void Update()
        {
            var ray = new Ray(transform.parent.position, transform.parent.forward);
            if (floorPlane.Raycast(ray, out var distance))
            {
                transform.localPosition = new Vector3(0, 0, distance);
            }
            else
            {
                // The ray misses the plane (parallel or pointing away), so use a fixed 35 units
                // ahead.
                transform.localPosition = new Vector3(0, 0, 35);
            }
        }
    }
}
