/*
 * Serializable pairing of a lookup name with a ProjectileEffect prefab, read by EffectsManager.
 */
using System;
using UnityEngine;
using Vietnam;

namespace Vietnam.Effects
{
	[Serializable]
	public class ProjectileSettings
	{
		public string Name;
		public ProjectileEffect Effect;
	}
}
