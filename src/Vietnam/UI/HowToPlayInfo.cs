/*
 * Serializable records edited in the inspector: one describes a help screen, and one names a
 * chapter's prefab resource and its label.
 */
using System;
using UnityEngine;


namespace Vietnam.UI
{

    [Serializable]
    public class HowToPlayScreenInfo
    {

        public GameObject Page;
        public string Heading;
        [Multiline]
        public string Body;

    }


    [Serializable]
    public class HowToPlayChapterInfo
    {

        public string ChapterPrefabName;
        public string Name;

    }
}
