/*
 * Settings for naming map objects: a prefix style, a suffix and a pool of random names for each
 * naming scheme.
 */
using System;

namespace Vietnam.GameSystems
{
	public enum PrefixType
	{
		Number = 0,
		NATO = 1,
		None = 2
	}

	public enum TileObjectNamingScheme
	{
		Infantry = 0,
		Battery = 1,
		Armour = 2,
		AirCavalry = 3,
		Village = 4,
		Base = 5,
		Support = 6,
		Cavalry = 7,
		None = 8
	}

	[Serializable]
	public struct NamingSchemeSettings
	{
		public PrefixType PrefixType;
		public string Suffix;
		public string[] RandomNames;
		/// <summary>
		/// This field is not serialized, so after loading it holds its default value, not saved
		/// contents.
		/// </summary>
		[NonSerialized]
		public string[] RandomizedList;
	}
}
