namespace Vietnam.UI {
    using Gamelogic.Grids;
    using Vietnam.Terrain;
    using Vietnam.Units;
    using UnityEngine;

    /// <summary>
    /// A floating popup that appears either centered over a tile, over a unit or (rarely) centered in space
    /// </summary>
    public class FloatingPopup : MonoBehaviour {
        public TileObject AttachObject { get; private set; }

        public Vector3 WorldPosition { get; private set; }

        public float DampenFactor;

        public Vector3 WorldOffset;

        private Vector3 CurrentWorldPos;
        private Vector3 PanVelocity;

        public float PopupUIDepth = 1.0f;

        /// <summary>
        /// A popup, floating in space, centered around a position
        /// </summary>
        public virtual void Show(Vector3 WorldPosition) {
            this.gameObject.SetActive(true);
            this.AttachObject = null;
            this.WorldPosition = WorldPosition + WorldOffset;
            // Snap the drawn position to the target and clear the velocity, so a reused popup
            // appears in place instead of gliding over from where it was last shown.
            CurrentWorldPos = WorldPosition + WorldOffset;
            this.PanVelocity = Vector3.zero;
            // Place the popup this frame rather than waiting for the next Update. This does
            // nothing if GameUI or MapManager is missing.
            this.Update();
        }

        /// <summary>
        /// A popup, floating on the map grid, centered around a tile
        /// </summary>
        public virtual void Show(PointyHexPoint MapPosition) {
            // Without a MapManager this call does nothing, and the popup keeps its previous shown
            // or hidden state.
            if (MapManager.InstanceExists) {
                Vector3 WorldPos = MapManager.Instance.Map[MapPosition];
                this.Show(WorldPos);
            }
        }

        /// <summary>
        /// A popup, attached to a GameObject (such as a unit), centered over that object
        /// </summary>
        public virtual void Show(TileObject AttachObject) {
            this.gameObject.SetActive(true);
            this.AttachObject = AttachObject;

            Transform AttachPointTransform;
            if (this.AttachObject.UIAttachPoint != null) {
                AttachPointTransform = this.AttachObject.UIAttachPoint;
            } else {
                AttachPointTransform = this.AttachObject.transform;
            }

            this.WorldPosition = AttachPointTransform.position + WorldOffset;
            this.CurrentWorldPos = this.WorldPosition;
            this.PanVelocity = Vector3.zero;
            this.Update();
        }

        public virtual void Hide() {
            this.gameObject.SetActive(false);
        }

        public virtual void Update() {
            if (GameUI.InstanceExists && MapManager.InstanceExists) {
                // If we're attached to an object, update our position so that we track in space with it
                if (this.AttachObject != null) {
                    Transform AttachPointTransform;
                    if (this.AttachObject.UIAttachPoint != null) {
                        AttachPointTransform = this.AttachObject.UIAttachPoint;
                    } else {
                        AttachPointTransform = this.AttachObject.transform;
                    }

                    this.WorldPosition = AttachPointTransform.position + WorldOffset;
                }

                // Smooth out the position we actually draw at, to match how the Camera pans
                Vector3 TargetPos = this.WorldPosition;
                // DampenFactor is the smoothing time. PanVelocity must persist across frames for
                // SmoothDamp to ease rather than jump.
                this.CurrentWorldPos = Vector3.SmoothDamp(this.CurrentWorldPos, TargetPos, ref this.PanVelocity, this.DampenFactor);
                Vector3 UIPosition = GameUI.Instance.GetWorldSpaceInUISpace(CurrentWorldPos);
                // The depth is fixed, so popups always sit on the same UI layer whatever z the
                // conversion produced.
                UIPosition.z = PopupUIDepth;

                this.transform.position = UIPosition;
            }
        }
    }
}
