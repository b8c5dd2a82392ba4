/*
 * A US building that trains ARVN units one step per Train call and keeps track of the units it has
 * produced. The training progress counter lives in the save data, so partial progress survives a
 * save and load. When the counter reaches TrainTime, a unit is spawned on the base's tile and
 * added to ActiveARVN. That list enforces TrainLimit, decides how many flag objects are shown, and
 * shrinks when a tracked unit's OnDestroyed event fires. On save, the list is written out as
 * object references; on load, those references are resolved back into units and re-subscribed, and
 * then the flags are refreshed.
 */
using System.Collections.Generic;
using Vietnam.Audio;
using Vietnam.GameSystems;
using Vietnam.UI;
using Vietnam.Terrain;
using UnityEngine;

namespace Vietnam.Units
{
	/// <summary>
	/// Save record for a forward base: the trained units as references into the saved object list,
	/// plus the current training progress.
	/// </summary>
	[System.Serializable]
	public class ForwardBaseSavableData : TargetableBuildingSavableData
	{
		/// <summary>
		/// Written by OnPreSave and read by OnPostLoad; it is set to null when no units are tracked
		/// at save time.
		/// </summary>
		public List<SavableObjectReference> ARVN;
		public int TrainCounter;
	}

    /// <summary>
    /// The US forward base structure, capable of train ARVN units to help your cause.
    /// </summary>
    public class USAForwardBase : USATargetableBuilding
    {
        public GameObject[] Flags;

        /// <summary>
        /// The live units spawned by this base, created or emptied by Initialize; it is not
        /// serialized itself but is rebuilt from the ARVN references on load.
        /// </summary>
        private List<Unit> ActiveARVN;

        public int TrainTime = 3;
        public int TrainLimit = 3;

		/// <summary>
		/// Backed by SaveData rather than a field, so the step count toward TrainTime is persisted
		/// with the building.
		/// </summary>
		public int TrainCounter
		{
			get { return ((ForwardBaseSavableData)SaveData).TrainCounter; }
			private set { ((ForwardBaseSavableData)SaveData).TrainCounter = value; }
		}

        public int NumARVN
        {
            get { return ActiveARVN != null ? ActiveARVN.Count : 0; }
        }

        public override void Initialize(MapTile StartTile)
        {
            // Start on tile
            base.Initialize(StartTile);

            // Clear ARVN
            if (ActiveARVN == null)
                ActiveARVN = new List<Unit>();
            else
                ActiveARVN.Clear();
        }

        /// <summary>
        /// Free slots open up only as tracked units are destroyed and removed by
        /// OnARVNUnitDestroyed.
        /// </summary>
        public bool CanTrain()
        {
            return ActiveARVN.Count < TrainLimit;
        }

        /// <summary>
        /// Returns true while training is still in progress, and false when a unit completes or the
        /// limit is reached. Example with TrainTime 3 and the counter at 0: the first two calls
        /// leave the counter at 1 and 2 and return true; the third reaches 3, resets it to 0,
        /// spawns a unit and returns false.
        /// </summary>
        public bool Train(){
            if (ActiveARVN.Count < TrainLimit)
            {
                TrainCounter = TrainCounter + 1;

                if (TrainCounter >= TrainTime)
                {
				    var controller = GameController.Instance;
                    TrainCounter = 0;
				    var unit      = controller.SpawnUnit(SavableObjectType.ARVNUnit, ContainingTile.Position);

                    // The new unit is auto-selected only when it spawned idle and the game is not
                    // waiting for autoplay.
                    if(unit!=null && unit.State == UnitState.Idle && controller.State != GameState.WaitingForAutoplay)
                        controller.SelectObject(unit);

                    // If spawning fails, the counter has still been reset and the completion voice
                    // line still plays, but nothing is tracked.
                    if (unit != null)
                    {
                        ActiveARVN.Add(unit);
                        // This subscription is what later frees the training slot and lowers the
                        // flag count when the unit dies.
                        unit.OnDestroyed += OnARVNUnitDestroyed;
                    }

                    VOQueue.EnqueueSound("VOTrainComplete");

                    UpdateVisualState();

                    return false;
                }

                return true;
            }
            VOQueue.EnqueueSound("VOTrainLimit");

            return false;
        }

        /// <summary>
        /// Flag i is shown when i &lt; NumARVN. For example, with 2 units and 3 flags, flags 0 and
        /// 1 are on and flag 2 is off; null entries are skipped.
        /// </summary>
        protected override void UpdateVisualState()
        {
            int NumARVN = this.NumARVN;

            for (int i = 0; i < Flags.Length; i++)
            {
                var flagObject = Flags[i];

                if (flagObject != null)
                    flagObject.SetActive(i < NumARVN);
            }

            base.UpdateVisualState();
        }

        /// <summary>
        /// The cast holds because Train and OnPostLoad subscribe only objects they have already
        /// confirmed are Units.
        /// </summary>
        void OnARVNUnitDestroyed(TileObject DestroyedObject)
        {
            // Forget a demised unit
            ActiveARVN.Remove((Unit)DestroyedObject);
            UpdateVisualState();
        }

        protected override SavableObjectData CreateSavableData()
        {
            return new ForwardBaseSavableData();
        }

        protected override void PopulateInitialSavableData(SavableObjectType ObjectType)
        {
            base.PopulateInitialSavableData(ObjectType);

			((ForwardBaseSavableData)SaveData).TrainCounter = 0;
        }

        public override void OnPreSave(List<SavableObject> AllSavedObjects)
        {
            base.OnPreSave(AllSavedObjects);

			var data = (ForwardBaseSavableData)SaveData;

			// An empty list is stored as null, so the load path skips restoring entirely.
			if (ActiveARVN != null && ActiveARVN.Count > 0)
			{
				data.ARVN = new List<SavableObjectReference>(ActiveARVN.Count);

				for (int i = 0; i < ActiveARVN.Count; i++)
					data.ARVN.Add(new SavableObjectReference(ActiveARVN[i], AllSavedObjects));
			}
			else
				data.ARVN = null;
        }

        public override void OnPostLoad(List<SavableObject> AllLoadedObjects)
        {
            base.OnPostLoad(AllLoadedObjects);

			// Restore units
			var data = (ForwardBaseSavableData)SaveData;

			if (data.ARVN != null && data.ARVN.Count > 0)
			{
				for (int i = 0; i < data.ARVN.Count; i++)
				{
					// The reference is resolved against the loaded object list; anything that is
					// not a Unit is logged and left out of ActiveARVN.
					var soUnit = data.ARVN[i].GetObject(AllLoadedObjects);
					var unit   = soUnit as Unit;

					if (unit != null)
					{
						ActiveARVN.Add(unit);
						unit.OnDestroyed += OnARVNUnitDestroyed;
					}
					else
					{
						Debug.LogError("Couldn't restore ARVN unit reference. Our referenced object was " + soUnit);
					}
				}
			}

			// Runs even when nothing was restored, so the flags always match the rebuilt list.
			UpdateVisualState();
        }
    }
}
