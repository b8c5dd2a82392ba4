/*
 * Keeps SelectedIndex within Labels after every change, so stepping past either end wraps around.
 */
using System;
using UnityEngine;
using Vietnam.Audio;
using Vietnam.GameSystems;

// Handles labels, and cycling the shown label
//  Allows implementation of up/down lists

namespace Vietnam.UI
{
	public class SelectionComponent : MonoBehaviour
	{
		//
		// Properties
		//
		public Boolean IsEnabled { get; private set; }
		/// <summary>
		/// IsEnabled starts false, so taps do nothing until SetEnabled(true) is called.
		/// </summary>
		public Int32 SelectedIndex { get; private set; }

		//
		// Methods
		//
		public void SetEnabled(Boolean Enabled)
		{
			IsEnabled = Enabled;
			if (RightButton != null)
				RightButton.controlIsEnabled = Enabled;
			
			if (LeftButton != null)
				LeftButton.controlIsEnabled = Enabled;
		}

		/// <summary>
		/// Any integer is accepted and wrapped into range, e.g. 7 with 3 labels becomes 1.
		/// </summary>
		public void SetIndex(Int32 NewIndex)
		{
			SelectedIndex = NewIndex;
			
			UpdateLabel();
		}
		
		//
		// Private Methods
		//
		private void ButtonClick(ref POINTER_INFO ptr)
		{
			// Clicks are ignored while disabled; only taps count.
			if (!IsEnabled ||
				ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
			{
				return;
			}

			SoundBank.PlaySound("UIImportantClick", Vector3.zero);
			
			if (ptr.targetObj == RightButton)
			{
				SelectedIndex++;
				UpdateLabel();
			}
			else if (ptr.targetObj == LeftButton)
			{
				SelectedIndex--;
				UpdateLabel();
			}
		}

		private void UpdateLabel()
		{
			// C#'s % keeps the sign, so -1 % 3 is -1, and the loop adds the length to get 2.
			// Labels needs at least one entry, because a length of zero makes % throw.
			SelectedIndex = SelectedIndex % Labels.Length;
			while (SelectedIndex < 0)
			{
				SelectedIndex += Labels.Length;
			}
			
			if (CenterLabel != null)
			{
				CenterLabel.Text = Labels[SelectedIndex];
			}
		}

		private void Awake()
		{
			if (RightButton != null)
				RightButton.AddInputDelegate(ButtonClick);
			if (LeftButton != null)
				LeftButton.AddInputDelegate(ButtonClick);
			
			UpdateLabel();
		}

		public UIButton RightButton;
		public UIButton LeftButton;
		public SpriteText CenterLabel;
		public String[] Labels;

	}
}
