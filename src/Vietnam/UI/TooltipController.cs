/*
 * Shows a delayed hover tooltip for registered controls. RegisterTooltip stores each control's
 * text and hooks OnTooltipInput, which on pointer events calls ShowTooltip or HideTooltip; these
 * only set the current control, the text and a countdown. Update owns the panel: once the
 * countdown expires with a control still current, it brings the panel in, sizes its sprites to the
 * text and places it by the cursor, and otherwise it dismisses the panel. OnDestroy unhooks every
 * registered control.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Vietnam.UI
{
    public class TooltipController : Singleton<TooltipController>
    {
        public SpriteText TooltipString;

        public UIPanel TooltipPanel;
        public SimpleSprite TooltipBackgroundSprite;
        public SimpleSprite TooltipForegroundSprite;

        /// <summary>
        /// Seconds the pointer must stay on a control before its tooltip appears; ShowTooltip
        /// restarts the countdown from this value.
        /// </summary>
        public float TooltipTimeout = 1f;
        /// <summary>
        /// Added once, in the text's units, to both the width and the height of the measured text.
        /// </summary>
        public float SizePadding = 0.02f;

        /// <summary>
        /// Outline thickness in screen pixels on each side, so the background ends up twice this
        /// many pixels larger than the foreground.
        /// </summary>
        public float OutlinePixelWidth = 1.0f;

        /// <summary>
        /// Z value written into the panel position after the cursor is converted to UI space.
        /// </summary>
        public float TooltipDepth = 0.2f;

        /// <summary>
        /// Compared against ptr.targetObj; null means no tooltip is pending or shown, which Update
        /// treats as the signal to dismiss.
        /// </summary>
        private object CurrentTooltipControl;
        private string CurrentTooltip;

        /// <summary>
        /// Maps each registered control to its text, and is also the set of controls OnDestroy
        /// unhooks.
        /// </summary>
        private Dictionary<IUIObject, string> TooltipDictionary;

        private float TooltipTimer;

        /// <summary>
        /// Registers a control for displaying tooltips
        /// </summary>
        /// <param name="Control">Control that will show the tooltip</param>
        /// <param name="Tooltip">Tooltip text</param>
        public void RegisterTooltip(IUIObject Control, string Tooltip)
        {
            if (TooltipDictionary == null) TooltipDictionary = new Dictionary<IUIObject, string>();

            // Dictionary.Add throws when the same control is registered twice, so in that case the
            // delegate is not hooked a second time.
            TooltipDictionary.Add(Control, Tooltip);
            Control.AddInputDelegate(OnTooltipInput);
        }

        /// <summary>
        /// Shows a tooltip for a particular control
        /// </summary>
        /// <param name="Control">Control for which to show the tooltip</param>
        /// <param name="Tooltip">Tooltip text</param>
        public void ShowTooltip(object Control, string Tooltip)
        {
            // Restarting the timer here means the panel appears only after TooltipTimeout seconds,
            // even when moving straight from another control.
            TooltipTimer = TooltipTimeout;
            CurrentTooltipControl = Control;
            CurrentTooltip = Tooltip;
        }

        /// <summary>
        /// Hides any current tooltips
        /// </summary>
        public void HideTooltip()
        {
            // Update sees the null control and dismisses the panel on its next frame.
            CurrentTooltipControl = null;
            CurrentTooltip = null;
        }

        private void OnTooltipInput(ref POINTER_INFO ptr)
        {
            // Hide any existing tooltip for this control
            if (CurrentTooltipControl != null)
            {
                // A move off, or any event from a different control, clears the current tooltip
                // before a new one is considered.
                if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || ptr.targetObj != CurrentTooltipControl)
                {
                    HideTooltip();
                }
            }

            // If pointer is moving over a new tooltip, show it
            if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
            {
                string Tooltip;
                // Further MOVE events on the control that is already current are ignored, so the
                // countdown is not restarted while the pointer moves over it; unregistered targets
                // show nothing.
                if (ptr.targetObj != CurrentTooltipControl && TooltipDictionary.TryGetValue(ptr.targetObj, out Tooltip))
                {
                    ShowTooltip(ptr.targetObj, Tooltip);
                }
            }
        }

        private void Update()
        {
            // Update countdown to displaying new tooltip
            if (CurrentTooltipControl != null && TooltipTimer > 0)
            {
                TooltipTimer -= Time.deltaTime;
            }

            // If timer is expired, show tooltip
            if (CurrentTooltipControl != null && TooltipTimer <= Mathf.Epsilon)
            {
                // Only brings the panel in from fully hidden. Switching controls passes through
                // HideTooltip and a restarted timer, so the panel is dismissed first and returns
                // with the new text.
                if (!TooltipPanel.IsTransitioning && !TooltipPanel.gameObject.activeSelf)
                {
                    TooltipPanel.BringIn();

                    // Update text and size of background to fit the message
                    if (TooltipString != null)
                    {
                        TooltipString.Text = CurrentTooltip;

                        // Example: two display lines with LineSpan 0.05 and SizePadding 0.02 give
                        // a height of 0.12.
                        Vector2 Size = new Vector2(TooltipString.TotalWidth + SizePadding, (TooltipString.LineSpan * TooltipString.GetDisplayLineCount()) + SizePadding);

                        // With OutlinePixelWidth 1 this is 2 pixels, one for each side.
                        float ExtraSize = OutlinePixelWidth * 2;

                        if (TooltipBackgroundSprite != null)
                        {
                            // OutlinePixelWidth on each side is converted to world units.
                            Vector2 BackgroundSize = Size + TooltipBackgroundSprite.GetWorldUnitsForPixels(new Vector2(ExtraSize, ExtraSize));
                            TooltipBackgroundSprite.SetSize(BackgroundSize.x, BackgroundSize.y);
                        }
                        if (TooltipForegroundSprite != null)
                        {
                            TooltipForegroundSprite.SetSize(Size.x, Size.y);
                        }
                    }

                    // Position tooltip panel at current cursor position + ~20px (flip to above cursor if near bottom of screen)
                    if (GameUI.InstanceExists)
                    {
                        Vector3 ScreenPosition = Input.mousePosition;

                        // Input.mousePosition counts y up from the bottom, so this tests for the
                        // cursor within 30 pixels of the top edge; with height 1080, y 1060
                        // becomes 1030 while y 500 becomes 520.
                        if (ScreenPosition.y > Screen.height - 30)
                        {
                            ScreenPosition.y -= 30;
                        }
                        else
                        {
                            ScreenPosition.y += 20;
                        }

                        // Don't overlap screen edge
                        const float HalfPixelWidth = 0.5f;
                        // Half the background width in pixels, or 0 with no background; for
                        // example, PixelSize.x 200 clamps x to between 100 and Screen.width - 100.
                        float TooltipWidth = TooltipBackgroundSprite != null ? TooltipBackgroundSprite.PixelSize.x * HalfPixelWidth : 0f;

                        if (ScreenPosition.x < TooltipWidth) ScreenPosition.x = TooltipWidth;
                        if (ScreenPosition.x > Screen.width - TooltipWidth) ScreenPosition.x = Screen.width - TooltipWidth;

                        // Converts the adjusted screen point into UI space, then replaces its
                        // depth with TooltipDepth.
                        Vector3 Position = GameUI.Instance.GetScreenSpaceInUISpace(ScreenPosition);
                        Position.z = TooltipDepth;

                        TooltipPanel.transform.position = Position;
                    }
                }
            }
            else
            {
                // Reached when no control is current or the countdown is still running, which
                // includes a freshly restarted timer.
                if (!TooltipPanel.IsTransitioning && TooltipPanel.gameObject.activeSelf)
                {
                    TooltipPanel.Dismiss();
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Replaces any dictionary that RegisterTooltip created lazily, so registrations made
            // before this Awake are dropped from it.
            TooltipDictionary = new Dictionary<IUIObject, string>();
        }

        protected virtual void Start()
        {
            if (TooltipBackgroundSprite != null)
            {
                // The sprites' Start is called directly here, before Update first calls SetSize on
                // them.
                TooltipBackgroundSprite.Start();
            }

            if (TooltipForegroundSprite != null)
            {
                TooltipForegroundSprite.Start();
            }

            if (TooltipPanel != null)
            {
                // Starting with the panel inactive lets the first expired countdown pass Update's
                // not-active test and call BringIn.
                TooltipPanel.gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            foreach (var kvp in TooltipDictionary)
            {
                kvp.Key.RemoveInputDelegate(OnTooltipInput);
            }
        }
    }
}
