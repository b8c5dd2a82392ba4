/*
 * Describes a named sound as a list of clips with integer weights, defaulting to 100, and hands
 * them with their cached total to Utils.WeightedSelection to pick one. WeightSum stays 0 until
 * SumWeights or MergeClips runs, so one of them must precede GetRandomClip; weights 100 and 50
 * give a sum of 150.
 */
using System;
using UnityEngine;

namespace Vietnam.Audio
{
	[Serializable]
	public class ClipInfo
	{
		public AudioClip Clip;
		public int Weight = 100;
	}
	
	[Serializable]
	public class SoundInfo
	{
		public string Name;
		public ClipInfo[] Clips;
		
		public int WeightSum { get; private set; }
		
		public void SumWeights()
		{
			WeightSum = 0;
			
			for (int ClipIndex = 0; ClipIndex < Clips.Length; ClipIndex++)
			{
				ClipInfo Clip = Clips[ClipIndex];
				WeightSum += Clip.Weight;
			}
		}
		
		public void MergeClips(SoundInfo MoreClips)
		{
			// The current clips keep their order and the new ones follow them.
			ClipInfo[] MergedClips = new ClipInfo[MoreClips.Clips.Length + Clips.Length];
			Array.Copy(Clips, 0, MergedClips, 0, Clips.Length);
			Array.Copy(MoreClips.Clips, 0, MergedClips, Clips.Length, MoreClips.Clips.Length);
			Clips = MergedClips;
			
			SumWeights();
		}

		public ClipInfo GetRandomClip()
		{
			return Utils.WeightedSelection(Clips, WeightSum, (clip) => clip.Weight);
		}
	}
}
