// Part of the Unity engine stand-in: Unity's OnMouse* messages (Down, Drag, Up, UpAsButton, Enter, Over, Exit) to the collider under the mouse.
namespace UnityEngine
{
    // Once a frame before Update: a ray from Camera.main through the mouse finds the nearest 3D collider and the nearest
    // 2D collider (within the far clip distance, in the camera's culling mask, not on "Ignore Raycast"); each of the two
    // gets the messages in turn, 3D first: Exit/Enter/Over, then Down, Up and UpAsButton or Drag. Drag goes every frame the button stays down to the object it went down on,
    // Up to that object wherever the mouse is, UpAsButton only if it is released over that same object.
    internal static class MouseEvents
    {
        static readonly GameObject[] lastHit = new GameObject[2];
        static readonly GameObject[] downHit = new GameObject[2];

        internal static void Reset()
        {
            lastHit[0] = lastHit[1] = downHit[0] = downHit[1] = null;
        }

        internal static void Process()
        {
            var current = new GameObject[2];
            var cam = Camera.main;
            var mouse = Input.mousePosition;
            if (cam && cam.pixelRect.Contains(mouse))
            {
                var ray = cam.ScreenPointToRay(mouse);
                float distance = cam.farClipPlane - cam.nearClipPlane;
                int mask = cam.cullingMask & Physics.DefaultRaycastLayers;
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, distance, mask))
                {
                    current[0] = hit.collider.gameObject;
                }
                var hit2D = Physics2D.GetRayIntersection(ray, distance, mask);
                if (hit2D)
                {
                    current[1] = hit2D.collider.gameObject;
                }
            }
            bool down = Input.GetMouseButtonDown(0);
            bool up = Input.GetMouseButtonUp(0);
            bool held = Input.GetMouseButton(0);
            for (int i = 0; i < 2; i++)
            {
                var target = current[i];
                var last = lastHit[i];
                if (target && target == last)
                {
                    Send(target, "OnMouseOver");
                }
                else
                {
                    if (last)
                    {
                        Send(last, "OnMouseExit");
                    }
                    if (target)
                    {
                        Send(target, "OnMouseEnter");
                        Send(target, "OnMouseOver");
                    }
                }
                if (down && target)
                {
                    downHit[i] = target;
                    Send(target, "OnMouseDown");
                }
                if (up)
                {
                    var pressed = downHit[i];
                    downHit[i] = null;
                    if (pressed)
                    {
                        if (pressed == target)
                        {
                            Send(pressed, "OnMouseUpAsButton");
                        }
                        Send(pressed, "OnMouseUp");
                    }
                }
                else if (held && !down && downHit[i])
                {
                    Send(downHit[i], "OnMouseDrag");
                }
                lastHit[i] = target;
            }
        }

        // To every script of the object, as SendMessage does; a message written as a coroutine is started.
        static void Send(GameObject go, string message)
        {
            if (!go || !go.activeInHierarchy)
            {
                return;
            }
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    Messages.Send(mb, message, null, false, true);
                }
            }
        }
    }
}
