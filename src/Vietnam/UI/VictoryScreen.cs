/*
 * Hidden at startup; Show picks the victory, defeat and decisive panels from the game controller's
 * end state and plays a success or failure sound. Once EndTimeout real seconds pass, Update shows
 * the continue prompt and any click, touch or key loads the "Uniform" scene.
 */
using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.Helpers;
using Vietnam.Audio;

namespace Vietnam.UI
{
	public class VictoryScreen : MonoBehaviour 
	{
		public GameObject Victory;
		public GameObject Defeat;
		public GameObject Decisive;
		
		public SpriteText TapToContinue;
		public string PCEndString;
		public string MobileEndString;
		
		public float EndTimeout = 1.0f;
		private float ShowTime;
		
		public void Show()
		{
			// Real time keeps counting even when Time.timeScale is zero, so the timeout runs
			// during a paused game.
			ShowTime = Time.realtimeSinceStartup;
			gameObject.SetActive(true);
			GameController gameController = Singleton<GameController>.Instance;	
			if(Decisive != null)
			{
				Decisive.SetActive(gameController.EndGameState.Decisive);	
			}
			if(Victory != null)
			{
				Victory.SetActive(gameController.EndGameState.Victory);	
			}
			if(Defeat != null)
			{
				// Defeat is shown whenever Victory is false, so exactly one of the two panels is
				// active.
				Defeat.SetActive(!gameController.EndGameState.Victory);	
			}
			
			if(TapToContinue != null)
			{
				TapToContinue.Text = PCEndString;
				TapToContinue.gameObject.SetActive(false);
			}
			
			// A score of exactly 50 counts as success.
			if(gameController != null && gameController.HeartsAndMinds >= 50f)
			{
				SoundBank.PlaySound("UISuccess", Vector3.zero);
			}
			else
			{
				SoundBank.PlaySound("UIFailure", Vector3.zero);	
			}
		}
		
		public void Update()
		{
			// For example, Show at 10.0 s with a timeout of 1.0 accepts input only after 11.0 s.
			if(ShowTime + EndTimeout < Time.realtimeSinceStartup)
			{
				if(TapToContinue != null)
				{
					TapToContinue.gameObject.SetActive(true);
				}
				if(Input.GetMouseButtonDown(0) || Input.touchCount > 0 || Input.anyKeyDown)
				{
					DecorationsMenu.ReturnToMenu = true;
					LoadingManager.LoadScene("Uniform");	
				}		
			}
		}
		
		public void Awake()
		{
			// While the object is inactive, Update does not run until Show reactivates it.
			gameObject.SetActive(false);
		}
	}
}
