using UnityEngine;
using Vietnam.GameSystems;

namespace Vietnam.GameSystems
{
	/// <summary>
	/// Mission data used for saving the object naming. Puts data in a neat little container for easy loading and saving
	/// </summary>
	public class NameData
	{
		/// <summary>
		/// The selection index for each naming scheme.
		/// </summary>
		public int[] SelectionIndices;
	}
	
	/// <summary>
	/// Object name manager. Handles providing names to saveable objects
	/// </summary>
	public class ObjectNameManager : Singleton<ObjectNameManager>
	{
		public NamingSchemeSettings[] Schemes;
		private static string[] NATOs = new string[]
		{
			"Alpha", "Bravo", "Charlie", "Delta", "Echo", "Foxtrot", "Golf", "Hotel", "India",
			"Juliett", "Kilo", "Lima", "Mike", "November", "Oscar", "Papa", "Quebec", "Romeo",
			"Sierra", "Tango", "Uniform", "Victor", "Whiskey", "X-Ray", "Yankee", "Zulu"
		};

		private NameData NameData;

		/// <summary>
		/// Initialize the name manager. Only call once
		/// </summary>
		/// <param name="Seed">Seed for the name manager</param>
		public void Initialize(int Seed)
		{
			// Seeding before shuffling gives the same name order for the same seed. Saved
			// selection indices then map to the same names after a reload.
			UnityEngine.Random.seed = Seed;
			for (int i = 0; i < Schemes.Length; ++i)
			{
				NamingSchemeSettings Scheme = Schemes[i];
				if (Scheme.RandomNames.Length > 0)
				{
					Scheme.RandomizedList = Utils.Shuffle(Scheme.RandomNames);
				}
				Schemes[i] = Scheme;
			}
			NameData = new NameData();
			NameData.SelectionIndices = new int[Schemes.Length];
		}

		/// <summary>
		/// load the name manager's save data
		/// </summary>
		/// <param name="Seed">Seed for the name manager</param>
		/// <param name="SaveData">Previously saved name data</param>
		public void InitializeFromSaveData(int Seed, NameData SaveData)
		{
			UnityEngine.Random.seed = Seed;
			for (int i = 0; i < Schemes.Length; ++i)
			{
				NamingSchemeSettings Scheme = Schemes[i];
				if (Scheme.RandomNames.Length > 0)
				{
					Scheme.RandomizedList = Utils.Shuffle(Scheme.RandomNames);
				}
				Schemes[i] = Scheme;
			}
			NameData = SaveData;
			if (NameData == null)
			{
				NameData = new NameData();
			}
			if (NameData.SelectionIndices == null)
			{
				NameData.SelectionIndices = new int[Schemes.Length];
			}
			// Saves with fewer schemes are padded with zeros, so new schemes start at their first
			// name. Longer arrays are kept as they are.
			if (NameData.SelectionIndices.Length < Schemes.Length)
			{
				System.Array.Resize(ref NameData.SelectionIndices, Schemes.Length);
			}
		}

		/// <summary>
		/// Retrieves the name for an object with the indicated naming scheme. Scheme must exist
		/// </summary>
		/// <param name="Scheme">The naming scheme to use</param>
		/// <returns>A name from the naming scheme</returns>
		public string GetName(TileObjectNamingScheme Scheme)
		{
			int SchemeIndex = (int)Scheme;
			// An unknown scheme logs an error and returns an empty string without advancing any
			// index.
			if (Schemes.Length > SchemeIndex)
			{
				NamingSchemeSettings SchemeSettings = Schemes[SchemeIndex];
				System.Text.StringBuilder NameBuilder = new System.Text.StringBuilder();

				int SelectionIndex = NameData.SelectionIndices[SchemeIndex];
				
				if (SchemeSettings.PrefixType != PrefixType.None)
				{
					NameBuilder.Append(GetPrefix(SchemeSettings.PrefixType, SelectionIndex));
				}
				if (SchemeSettings.RandomizedList != null && SchemeSettings.RandomizedList.Length > 0)
				{
					if (NameBuilder.Length > 0) NameBuilder.Append(" ");

					// Names repeat once the list runs out. With 5 names, selection 7 gives index
					// 2.
					int NameIndex = SelectionIndex % SchemeSettings.RandomizedList.Length;
					NameBuilder.Append(SchemeSettings.RandomizedList[NameIndex]);
				}
				if (!string.IsNullOrEmpty(SchemeSettings.Suffix))
				{
					if (NameBuilder.Length > 0) NameBuilder.Append(" ");
					NameBuilder.Append(SchemeSettings.Suffix);
				}
				// The index advances once per call, whether or not a prefix, name or suffix was
				// appended.
				NameData.SelectionIndices[SchemeIndex]++;
				return NameBuilder.ToString();
			}
			Debug.LogError("No naming scheme settings for " + Scheme);
			return string.Empty;
		}

		/// <summary>
		/// Gets the Object name managers save data
		/// </summary>
		/// <returns>Save data for the object name manager</returns>
		public NameData GetSaveData()
		{
			return NameData;
		}
		
		private string GetPrefix(PrefixType Prefix, int Number)
		{
			switch (Prefix)
			{
				case PrefixType.NATO:
					// NATO prefixes wrap after 26, so number 27 gives "Bravo".
					Number = Number % NATOs.Length;
					return NATOs[Number];
				case PrefixType.Number:
					int Ordinal = Number + 1;
					// Ordinals ending in 11, 12 or 13 (such as 12 or 111) take "th". Selection 21
					// gives "22nd".
					if (Ordinal % 100 >= 11 && Ordinal % 100 <= 13)
					{
						return Ordinal + "th";
					}
					switch (Ordinal % 10)
					{
						case 1:
							return Ordinal + "st";
						case 2:
							return Ordinal + "nd";
						case 3:
							return Ordinal + "rd";
						default:
							return Ordinal + "th";
					}
			}
			// Unhandled prefix types return null, which StringBuilder.Append adds as nothing.
			return null;
		}
	}
}
