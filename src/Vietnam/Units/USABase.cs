/*
 * Runs a player base building. It adds the build-units option to its menu and, on spawn, applies
 * two overlay fills around its tile before revealing hidden enemies. CheckDetection goes through
 * the game controller's enemy units and reveals any hidden unit within detection range, which is 1
 * unless a subclass overrides it.
 */
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;

namespace Vietnam.Units {

	public class USABase : Building, IDetector{

        public USABase() {

        }

        public virtual bool HasDetection {
            get {
                return true;
            }
        }

        public override void OnSpawn(MapTile StartTile) {
            // The wider fill runs first, then the smaller one; both run before detection and
            // before base.OnSpawn.
            MapManager.Instance.FillOverlayRaggedRangeBounded(StartTile.Position, 5, OverlayType.Jungle, OverlayType.River, false, 3);
            MapManager.Instance.FillOverlayRaggedRangeBounded(StartTile.Position, 2, OverlayType.Jungle, OverlayType.River, false, 1);
            CheckDetection();
            base.OnSpawn(StartTile);
        }

        public override PopupOptions GetSelectionUI() {
            return base.GetSelectionUI() | PopupOptions.BuildUnits;
        }

        public virtual bool CanDetectEnemy(IDetectable enemy) {
            // Only objects whose class is Unit can be detected by a base.
            return enemy.ObjectClass == TileObjectClass.Unit;
        }

        public virtual int GetDetectionRange(IDetectable unit) {
            return 1;
        }

        public void CheckDetection() {

            // Inactive bases detect nothing, and no error is logged for them.
            if(!Active) {
                return;
            }

            if (!GameController.InstanceExists) {
                UnityEngine.Debug.LogError("Can't check for detection without game controller");
                return;
            }
            var enemyUnits = GameController.Instance.EnemyUnits;
            foreach (EnemyUnit enemyUnit in enemyUnits) {
                CheckObjectDetection(enemyUnit);
            }
        }

        /// <summary>
        /// Only hidden, detectable targets are tested. The distance is the magnitude of the
        /// position difference, so range 1 covers the base's own tile and its neighbours. Any
        /// target within range is revealed by OnDetect(false).
        /// </summary>
        private bool CheckObjectDetection(IDetectable Detectable) {
            if (Detectable != null && !Detectable.Visible && CanDetectEnemy(Detectable)) {
                int DetectionRange = GetDetectionRange(Detectable);
                
                if (((Detectable.ContainingTile.Position - ContainingTile.Position).Magnitude() <= DetectionRange)) {
                    Detectable.OnDetect(false);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Explicit interface members that pass the building's own tile and active flag through to
        /// IDetector.
        /// </summary>
        MapTile IDetector.ContainingTile
        {
            get
            {
                return ContainingTile;
            }
        }


        bool IDetector.Active
        {
            get
            {
                return Active;
            }
        }
    }

}
