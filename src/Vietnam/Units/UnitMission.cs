using UnityEngine;
using System.Collections.Generic;
using JsonFx.Json;
using Vietnam.GameSystems;

namespace Vietnam.Units
{
	/// <summary>
	/// Abstract class that represents a task that a player assigns to a unit that will take at least one turn to complete.
	/// </summary>
	public abstract class UnitMission
	{
		/// <summary>
		/// CanContinue says whether a step can run this turn, while HasMoreSteps says whether the
		/// mission still has work left at all.
		/// </summary>
		public abstract bool CanContinue();
		public abstract UnitState Continue();
		public abstract bool HasMoreSteps();

		public UnitMission()
		{
			
		}

		/// <summary>
		/// The parameterless constructor exists for deserialization; Unit is then set again in
		/// OnPostLoad.
		/// </summary>
		public UnitMission(Unit Unit)
		{
			this.Unit = Unit;
		}
		
		/// <summary>
		/// The unit is not serialized, so every subclass must restore it through OnPostLoad.
		/// </summary>
		[JsonIgnore]
		public Unit Unit { get; private set; }

		public virtual void ShowPath()
		{
			// do nothing unless overridden
		}

		public virtual void OnPreSave(List<SavableObject> AllSavedObjects)
		{
			// do nothing unless overridden
		}

		public virtual void OnPostLoad(Unit Unit, List<SavableObject> AllLoadedObjects)
		{
			this.Unit = Unit;
		}
	}
}
