/*
 * Tracks a village's hearts-and-minds score, an intelligence cooldown and a last-known score, all
 * kept in a VillageSavableData object so they survive save and load. Initialize shows the flag
 * matching the last-known score straight away. GatherIntelligence rolls for intel, restarts the
 * cooldown and raises the score, then copies the score into the last-known value and animates a
 * flag change if the band moved. OnPlayerTurnStart counts the cooldown down, and UpdateFire ties
 * fire particles and villager models to that countdown. The guarding unit is stored as a reference
 * before saving and resolved after loading.
 */
using UnityEngine;
using System;
using Vietnam.Units;
using Gamelogic.Grids;
using Vietnam.GameSystems;
using System.Collections.Generic;
using System.Collections;

using Vietnam.AI;
using JsonFx.Json;
using Vietnam.UI;
using Vietnam.Audio;
using Vietnam.Effects;
using Vietnam.Terrain;

namespace Vietnam.Terrain
{
    /// <summary>
    /// Represents villages on a <see cref="MapTile"/>. Villages can change their Hearts and Minds value 
    /// and can supply the player with intelligence.
    /// </summary>
    public class Village : Building
    {
        /// <summary>
        /// Optional; UpdateFlag plays it only when it is assigned and the flag band changes.
        /// </summary>
        public Animation AnimatorToUse;

        /// <summary>
        /// One flag per score band. None are null-checked, so all four must be assigned before
        /// Initialize or FlagSwitchCoroutine runs.
        /// </summary>
        public GameObject NVAFlag;
        public GameObject USAFlag;
        public GameObject VietnamFlag;
        public GameObject VCFlag;
        /// <summary>
        /// Null entries are skipped by UpdateFire.
        /// </summary>
        public ParticleSystem[] FireParticles;
        /// <summary>
        /// The flag chosen for the current band; UpdateFlag compares against it to decide whether a
        /// switch is needed.
        /// </summary>
        private GameObject DisplayedFlag;
        /// <summary>
        /// Villager i is shown only while IntelligenceRecharge - IntelligenceCountdown &gt; i + 1,
        /// so more villagers appear as the cooldown runs down.
        /// </summary>
        public GameObject[]Villagers;
        
        /// <summary>
        /// Turns left until intel can be gathered again; 0 means intel is available.
        /// </summary>
        public int IntelligenceCountdown
        {
            get { return ((VillageSavableData)SaveData).IntelligenceCountdown; }
            protected set { ((VillageSavableData)SaveData).IntelligenceCountdown = value; }
        }

        /// <summary>
        /// ModifyHeartsAndMinds keeps this within 0..100.
        /// </summary>
        public int HeartsAndMinds
        {
            get { return ((VillageSavableData)SaveData).HeartsAndMinds; }
            protected set { ((VillageSavableData)SaveData).HeartsAndMinds = value; }
        }

		/// <summary>
		/// The score the flag reflects. It is updated only in GatherIntelligence, so the flag lags
		/// behind score changes until intel is next gathered.
		/// </summary>
		public int LastKnownHeartsAndMinds
		{
            get { return ((VillageSavableData)SaveData).LastKnownHeartsAndMinds; }
            protected set { ((VillageSavableData)SaveData).LastKnownHeartsAndMinds = value; }
		}

        /// <summary>
        /// Value the cooldown is reset to after gathering; with 5, five player turn starts bring it
        /// back to 0.
        /// </summary>
        public int IntelligenceRecharge = 5;

        /// <summary>
        /// Saved indirectly through VillageSavableData.GuardingUnit in OnPreSave and OnPostLoad.
        /// </summary>
        public EnemyUnit GuardingUnit { get; set; }

        // decrement our intelligence counter
        public override void OnPlayerTurnStart()
        {
            // Stops at 0, so the countdown never goes negative and UpdateFire runs only when the
            // value changes.
            if (IntelligenceCountdown > 0)
            {
                IntelligenceCountdown--;
                UpdateFire();
            }
        }

		public override void Initialize(MapTile StartTile)
        {
            base.Initialize(StartTile);

            // Set here and in ModifyHeartsAndMinds, so the controller's flag is raised whenever a
            // village appears or its score changes.
            GameController.Instance.HeartsAndMindsDirty = true;

    		// Bands: 60 and up gives USA, 50 to 59 Vietnam, 40 to 49 VC, below 40 NVA. For
    		// example, 55 selects VietnamFlag. UpdateFlag uses the same thresholds.
    		if (LastKnownHeartsAndMinds >= 60)
    		{
    			DisplayedFlag = USAFlag;
    		}
    		else if (LastKnownHeartsAndMinds >= 50)
    		{
    			DisplayedFlag = VietnamFlag;
    		}
    		else if (LastKnownHeartsAndMinds >= 40)
    		{
    			DisplayedFlag = VCFlag;
    		}
    		else
    		{
    			DisplayedFlag = NVAFlag;
    		}

    		// These conditions mirror the chain above, so exactly one flag is active, with no
    		// animation or delay.
    		USAFlag.SetActive(LastKnownHeartsAndMinds >= 60);
    		VietnamFlag.SetActive(LastKnownHeartsAndMinds >= 50 && LastKnownHeartsAndMinds < 60);
    		VCFlag.SetActive(LastKnownHeartsAndMinds >= 40 && LastKnownHeartsAndMinds < 50);
    		NVAFlag.SetActive(LastKnownHeartsAndMinds < 40);
    		
            // Brings fire and villagers in line with a restored countdown.
            UpdateFire();

			// randomly rotate the village models so they have more variation
			transform.Rotate(Vector3.up, UnityEngine.Random.Range(0, 6) * 60);
        }

		// modifies our HeartsAndMinds, ensures we dont go above 100 or below 0
		public void ModifyHeartsAndMinds(int Delta)
		{
            GameController GC = GameController.Instance;

            // Only losses are adjusted. On Easy the loss is scaled and CeilToInt rounds toward
            // zero, so with a modifier of 0.5, -5 becomes -2.5 and then -2. On Elite one more
            // point is lost, so -5 becomes -6.
            if (Delta < 0 && GC.AIDifficulty == GameSettings.AISetting.Easy)
				Delta = Mathf.CeilToInt(Delta * GameController.Instance.EasyModeHMModifier);
			else if (Delta < 0 && GC.AIDifficulty == GameSettings.AISetting.Elite) 
				Delta -= 1;

			// The effect size uses the adjusted Delta. Losses of -1 to -3 are small, -4 to -7
			// medium and -8 or less large. Gains of 1 to 3 are small, 4 to 7 medium and 8 or more
			// large. Zero emits nothing.
			if (EffectsManager.InstanceExists)
			{
				if (Delta < 0)
				{
					if (Delta > -4)
						EffectsManager.Instance.Emit("HMDownSmall", this.transform.position);
					else if (Delta > -8)
						EffectsManager.Instance.Emit("HMDownMed", this.transform.position);
					else
						EffectsManager.Instance.Emit("HMDownLarge", this.transform.position);
				}
				else if (Delta > 0)
				{
					if (Delta < 4)
						EffectsManager.Instance.Emit("HMUpSmall", this.transform.position);
					else if (Delta < 8)
						EffectsManager.Instance.Emit("HMUpMed", this.transform.position);
					else
						EffectsManager.Instance.Emit("HMUpLarge", this.transform.position);
				}
			}

			// Examples: 98 + 5 clamps to 100, and 2 - 6 clamps to 0.
			HeartsAndMinds = Mathf.Clamp(HeartsAndMinds + Delta, 0, 100);
            GameController.Instance.HeartsAndMindsDirty = true;
		}
		
        // when a At Base or Patrol type intelligence unit is here our player can get intel
        // tutorial likes to overrule this for videos
        // if our IntelligenceCountdown is > 0 it means the village has no intelligence available so we stop here
        public virtual void GatherIntelligence(float ChanceModifier)
        {
            // Since && binds tighter than ||, being in the GatherIntel tutorial state guarantees
            // success. Otherwise the roll succeeds when Random.value < HeartsAndMinds / 100 *
            // ChanceModifier, so a score of 70 with modifier 1 gives a 70% chance.
            if (IntelligenceCountdown <= 0)
            {
                //Officially, our chance of getting intel is equal to our Hearts and Minds value.
				if (Singleton<GameController>.InstanceExists && GameController.Instance.TutorialState == TutorialState.GatherIntel || UnityEngine.Random.value < HeartsAndMinds / 100f * ChanceModifier)
				{
                    GameController.Instance.GetIntelligence(ContainingTile.Position, IntelligenceType.Village);
					UnityEngine.Debug.Log("Gathering intelligence from a village");
				}
				else
				{
					// A failed roll plays a voice line instead.
					VOQueue.EnqueueSound("VONoVillageIntel");
				}

                // The cooldown restarts whether or not the roll succeeded. With recharge 5, fire
                // stops and all villagers hide at once.
                IntelligenceCountdown = IntelligenceRecharge;
                UpdateFire();

                // randomly increase HM every time a player gathers intel
                ModifyHeartsAndMinds(UnityEngine.Random.Range(1, 6));
            }

			// Update our flag
			LastKnownHeartsAndMinds = HeartsAndMinds;
			// Reached even while the cooldown blocks a roll, so every call refreshes the
			// last-known score and the flag, including any gain just added.
			UpdateFlag();
        }

		/// <summary>
		/// Writes only the live score. LastKnownHeartsAndMinds and the displayed flag keep their
		/// current values.
		/// </summary>
		public void SetStartingHM(int HM)
		{
			HeartsAndMinds = HM;
		}

        /// <summary>
        /// With recharge 5, a countdown of 3 shows villager 0 (2 &gt; 1). A countdown of 0 shows
        /// villagers 0 to 3 (5 &gt; 4). Fire burns only at a countdown of 0.
        /// </summary>
        void UpdateFire()
        {
            for(int i = 0; i < FireParticles.Length; i++)
            {
                ParticleSystem Fire = FireParticles[i];
                if (Fire != null)
                {
					Fire.enableEmission = IntelligenceCountdown <= 0;
                }
            }

            for (int i = 0; i < Villagers.Length; i++)
            {
                GameObject Villager = Villagers[i];
                if (Villager != null)
                {
					Villager.SetActive(IntelligenceRecharge - IntelligenceCountdown > i + 1);
                }
            }
        }

		/// <summary>
		/// Starts the animation and the delayed swap only when the band changes, so repeated calls
		/// within one band do nothing.
		/// </summary>
		void UpdateFlag()
		{
    		if (LastKnownHeartsAndMinds >= 60)
    		{
    			if (DisplayedFlag != USAFlag)
                {
                    DisplayedFlag = USAFlag;
                    if (AnimatorToUse != null)
                        AnimatorToUse.Play();
                    StartCoroutine(FlagSwitchCoroutine());
                }
    		}
    		else if (LastKnownHeartsAndMinds >= 50)
    		{
                if (DisplayedFlag != VietnamFlag)
                {
                    DisplayedFlag = VietnamFlag;
                    if (AnimatorToUse != null)
                        AnimatorToUse.Play();
                    StartCoroutine(FlagSwitchCoroutine());
                }
    		}
    		else if (LastKnownHeartsAndMinds >= 40)
    		{
                if (DisplayedFlag != VCFlag)
                {
                    DisplayedFlag = VCFlag;
                    if (AnimatorToUse != null)
                        AnimatorToUse.Play();
                    StartCoroutine(FlagSwitchCoroutine());
                }
    		}
    		else
    		{
                if (DisplayedFlag != NVAFlag)
                {
                    DisplayedFlag = NVAFlag;
                    if (AnimatorToUse != null)
                        AnimatorToUse.Play();
                    StartCoroutine(FlagSwitchCoroutine());
                }
    		}
		}

        /// <summary>
        /// Reads DisplayedFlag after the wait, so overlapping switches all end showing the most
        /// recent choice.
        /// </summary>
        IEnumerator FlagSwitchCoroutine()
        {
            yield return new WaitForSeconds(1f);

            VCFlag.SetActive(false);
		    NVAFlag.SetActive(false);
		    VietnamFlag.SetActive(false);
		    USAFlag.SetActive(false);
		    
            DisplayedFlag.SetActive(true);
        }
        
		/// <summary>
		/// Every property cast to VillageSavableData relies on this subtype being created.
		/// </summary>
		protected override SavableObjectData CreateSavableData()
        {
            return new VillageSavableData();
        }

        /// <summary>
        /// A new village starts at 50, in the Vietnam band, with intel available and fire burning.
        /// </summary>
        protected override void PopulateInitialSavableData(SavableObjectType ObjectType)
        {
            base.PopulateInitialSavableData(ObjectType);

            ((VillageSavableData)SaveData).HeartsAndMinds = 50;
			((VillageSavableData)SaveData).LastKnownHeartsAndMinds = 50;
            ((VillageSavableData)SaveData).IntelligenceCountdown = 0;
        }
        
		/// <summary>
		/// Clears the stored reference when there is no guard, so an old reference is not written
		/// out.
		/// </summary>
		public override void OnPreSave(List<SavableObject> AllSavedObjects)
		{
			base.OnPreSave(AllSavedObjects);
            
			// Add references for all guarding NVA units.
			if (GuardingUnit != null)
				((VillageSavableData)SaveData).GuardingUnit = new SavableObjectReference(GuardingUnit, AllSavedObjects);
			else
				((VillageSavableData)SaveData).GuardingUnit = null;
		}

		/// <summary>
		/// If the resolved object is not an EnemyUnit, GuardingUnit keeps its previous value and an
		/// error is logged.
		/// </summary>
		public override void OnPostLoad(List<SavableObject> AllLoadedObjects)
		{
			base.OnPostLoad(AllLoadedObjects);

			SavableObjectReference Ref = ((VillageSavableData)SaveData).GuardingUnit;
			if (Ref != null)
			{
				SavableObject Object = Ref.GetObject(AllLoadedObjects);
				EnemyUnit GuarderAsNVA = Object as EnemyUnit;
				if (GuarderAsNVA != null)
				{
					GuardingUnit = GuarderAsNVA;
				}
				else
				{
					Debug.LogError("Couldn't restore guarding NVA unit. Our referenced object was " + Object);
				}
			}
		}
	}

    /// <summary>
    /// Serialized state that the Village properties read and write through SaveData.
    /// </summary>
    public class VillageSavableData : BuildingSavableData
    {
        public int IntelligenceCountdown;
        public int HeartsAndMinds;
		public int LastKnownHeartsAndMinds;
        public SavableObjectReference GuardingUnit;
    }
}
