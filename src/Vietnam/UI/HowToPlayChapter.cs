/*
 * Holds a chapter's ordered list of pages, and each page holds its own multiline body text.
 */
namespace Vietnam.UI
{

    using UnityEngine;


    public class HowToPlayChapter : MonoBehaviour
    {

        public HowToPlayPage[] Pages;
    }


    public class HowToPlayPage : MonoBehaviour
    {

        [Multiline]
        public string BodyText;
    }
}
