using System;
using UnityEngine;

namespace Vietnam.GameSystems
{
    /// <summary>
    /// Reads the mouse each frame and raises pointer events. A button going down is a press; a
    /// press that moves further than DragThreshold becomes a drag, raised every frame until the
    /// button goes up; a button going up without having dragged is a tap. Any change of the
    /// pointer position is a move, and the scroll wheel spins the wheel. Touches reach it as the
    /// mouse (Input.simulateMouseWithTouches).
    /// </summary>
    public class InputController : Singleton<InputController>
    {
        /// <summary>
        /// Screen pixels a press may move before it becomes a drag.
        /// </summary>
        public float DragThreshold = 10f;
        /// <summary>
        /// World units of zoom per unit of the scroll wheel axis.
        /// </summary>
        public float WheelZoomSpeed = 10f;

        public event Action<PointerActionInfo> OnPress;
        public event Action<PointerInfo> OnTap;
        public event Action<PointerInfo> OnMove;
        public event Action<PointerActionInfo> OnDrag;
        public event Action<WheelInfo> OnSpinWheel;

        public int ActiveTouchCount
        {
            get { return Input.touchCount; }
        }

        private MouseInfo[] Buttons;
        private PointerInfo Pointer;

        protected override void Awake()
        {
            base.Awake();
            Vector2 Position = Input.mousePosition;
            Pointer = new PointerInfo { CurrentPosition = Position, PreviousPosition = Position };
            Buttons = new MouseInfo[3];
            for (int i = 0; i < Buttons.Length; i++)
            {
                Buttons[i] = new MouseInfo { MouseButtonID = i };
            }
        }

        private void Update()
        {
            Vector2 Position = Input.mousePosition;
            Pointer.PreviousPosition = Pointer.CurrentPosition;
            Pointer.CurrentPosition = Position;
            Pointer.Delta = Position - Pointer.PreviousPosition;
            if (Pointer.Delta.x != 0f || Pointer.Delta.y != 0f)
            {
                if (OnMove != null)
                {
                    OnMove(Pointer);
                }
            }

            for (int i = 0; i < Buttons.Length; i++)
            {
                UpdateButton(Buttons[i], Position);
            }

            float Wheel = Input.GetAxis("Mouse ScrollWheel");
            if (Wheel != 0f && OnSpinWheel != null)
            {
                OnSpinWheel(new WheelInfo { ZoomAmount = Wheel * WheelZoomSpeed });
            }
        }

        private void UpdateButton(MouseInfo Info, Vector2 Position)
        {
            int Button = Info.MouseButtonID;
            if (Input.GetMouseButtonDown(Button))
            {
                Info.IsDown = true;
                Info.StartPosition = Position;
                Info.CurrentPosition = Position;
                Info.PreviousPosition = Position;
                Info.Delta = new Vector2();
                Info.TotalMovement = 0f;
                Info.IsDrag = false;
                if (OnPress != null)
                {
                    OnPress(Info);
                }
            }
            else if (Info.IsDown)
            {
                Info.PreviousPosition = Info.CurrentPosition;
                Info.CurrentPosition = Position;
                Info.Delta = Position - Info.PreviousPosition;
                Info.TotalMovement += Mathf.Sqrt(Info.Delta.x * Info.Delta.x + Info.Delta.y * Info.Delta.y);
                if (!Info.IsDrag && Info.TotalMovement > DragThreshold)
                {
                    Info.IsDrag = true;
                }

                if (!Input.GetMouseButton(Button))
                {
                    Info.IsDown = false;
                    if (!Info.IsDrag && OnTap != null)
                    {
                        OnTap(Info);
                    }
                    Info.IsDrag = false;
                }
                else if (Info.IsDrag && OnDrag != null)
                {
                    OnDrag(Info);
                }
            }
        }
    }
}
