using System;
using UnityEngine;
using Vietnam;

namespace Vietnam.Effects
{
	/// <summary>
	/// Pairs a lookup name with an effect prefab in EffectsManager.
	/// </summary>
	[Serializable]
	public class EffectSettings
	{
		public string Name;
		public Effect Effect;
	}
}
