using UnityEngine;
using UnityEngine.InputSystem;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Debug fly camera: WASD moves, Q and E go down and up, shift moves faster. DisableUpdate
    /// holds it still while it stays enabled (the camera system sets it while input is locked).
    /// </summary>
    public class FreeCameraArtemis : MonoBehaviour
    {
        [SerializeField]
        private float moveSpeed = 10f;
        [SerializeField]
        private float fastMoveMultiplier = 3f;

        public bool DisableUpdate { get; set; }

        private void Update()
        {
            Keyboard keyboard = Keyboard.current;
            if (DisableUpdate || keyboard == null)
            {
                return;
            }

            Vector3 move = Vector3.zero;
            if (keyboard[Key.W].isPressed) move += transform.forward;
            if (keyboard[Key.S].isPressed) move -= transform.forward;
            if (keyboard[Key.D].isPressed) move += transform.right;
            if (keyboard[Key.A].isPressed) move -= transform.right;
            if (keyboard[Key.E].isPressed) move += Vector3.up;
            if (keyboard[Key.Q].isPressed) move -= Vector3.up;

            float speed = moveSpeed * (keyboard[Key.LeftShift].isPressed ? fastMoveMultiplier : 1f);
            transform.position += move * (speed * Time.unscaledDeltaTime);
        }
    }
}
