/*
 * Builds a Unity menu that lists every achievement in a scroll list and shows the player's surname
 * on a name tag. Start calls Show, which refills the list and fills the tag from stored stats. If
 * no surname is stored, it uses the Steam persona name, or opens the name entry panel when Steam
 * is not initialized. CommitName stores the typed text, updates the tag and saves global data.
 */
using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.Audio;
using Vietnam.Helpers;

namespace Vietnam.UI
{
	public class DecorationsMenu : MonoBehaviour
	{
		public static bool ReturnToMenu;
		
		public UIScrollList ScrollList;
		
		public DecorationsItem ItemPrefab;
		
		public UISlider Slider;
		
		public GameObject NameEntryRoot;
		public UITextField TextEntry;
		
		public SpriteText NameTag;
		
		#region Implementation
		
		public void Show()
		{
			gameObject.SetActive(true);
			// Clearing first keeps repeated Show calls from adding a second copy of every
			// achievement item.
			ScrollList.ClearList(false);
			
			
			if(Achievements.InstanceExists)
			{
				Achievements achievements = Achievements.Instance;
				
				for(int i = 0;i < achievements.AllAchievements.Length;i++)
				{
					DecorationsItem item = Instantiate(ItemPrefab);
					item.ShowForAchievement(achievements.AllAchievements[i]);
					ScrollList.AddItem(item);
				}
				
				if(Slider != null)
					Slider.gameObject.SetActive(true);
			}
			
			NameEntryRoot.SetActive(false);
			
			if(PlayerStats.InstanceExists)
			{
				// An empty string counts as no surname, just like null.
				if(string.IsNullOrEmpty(PlayerStats.Instance.GlobalStats.Surname))
				{
					if(SteamManager.Initialized)
					{
						// The chained assignment stores the upper-cased persona name in the stats
						// and on the tag at once, without saving global data.
						NameTag.Text = PlayerStats.Instance.GlobalStats.Surname = Steamworks.SteamFriends.GetPersonaName().ToUpper();
					}
					else
					{
						GetName();
					}
				}
				else if(PlayerStats.Instance.GlobalStats.Surname != null)
				{
					NameTag.Text = PlayerStats.Instance.GlobalStats.Surname.ToUpper();
				}
			}
		}
		#endregion
		#region Events
		public void Back()
		{
			SoundBank.PlaySound("UIImportantClick", Vector3.zero);
			LoadingManager.LoadScene("MainMenu");
		}
		
		public void GetName()
		{
			if(PlayerStats.InstanceExists)
			{
				NameEntryRoot.SetActive(true);
				
				// Prefills the field with any existing surname so the player edits it rather than
				// retyping it.
				if(PlayerStats.Instance.GlobalStats.Surname != null)
					TextEntry.Text = PlayerStats.Instance.GlobalStats.Surname;
			}
		}
		
		public void CommitName()
		{
			NameEntryRoot.SetActive(false);
			// Relies on a PlayerStats instance, which GetName checks before it opens this panel.
			PlayerStats.Instance.GlobalStats.Surname = TextEntry.Text;
			NameTag.Text = PlayerStats.Instance.GlobalStats.Surname.ToUpper();
			PlayerStats.Instance.SaveGlobalData();
		}
		#endregion
	
		#region MonoBehaviour implementation
		public void Start ()
		{
			Show();
		}
		#endregion
	}
}
