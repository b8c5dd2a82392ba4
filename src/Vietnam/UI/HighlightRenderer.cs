/*
 * Switches the attached Renderer's shared material among default, hovered and selected looks, each
 * with a shrouded variant. Each setter uses the shrouded material when it is requested and
 * assigned, and the plain one otherwise. The hover and selected setters leave the material
 * unchanged if neither one is assigned.
 */
using UnityEngine;

namespace Vietnam.UI
{

    [RequireComponent(typeof(Renderer))]
    public class HighlightRenderer : MonoBehaviour
    {

        public Material DefaultMaterial;
        public Material ShroudedMaterial;
        public Material HoveredMaterial;
        public Material ShroudedHoveredMaterial;
        public Material SelectedMaterial;
        public Material ShroudedSelectedMaterial;

        /// <summary>
        /// Cached in Awake. SetDefaultState fetches it again if it is null, while the other setters
        /// use it as is.
        /// </summary>
        private Renderer rend;

        public void SetDefaultState(bool Shrouded)
        {
            if (rend == null)
            {

                rend = GetComponent<Renderer>();
            }

            if (Shrouded && ShroudedMaterial != null)
            {
                rend.sharedMaterial = ShroudedMaterial;
            }
            else
            {
                rend.sharedMaterial = DefaultMaterial;
            }

        }


        public void SetHoverState(bool Shrouded)
        {
            if (Shrouded && ShroudedHoveredMaterial != null)
            {
                rend.sharedMaterial = ShroudedHoveredMaterial;
            }
            else if (HoveredMaterial != null)
            {
                rend.sharedMaterial = HoveredMaterial;
            }
        }


        public void SetSelectedState(bool Shrouded)
        {
            if (Shrouded && ShroudedSelectedMaterial != null)
            {
                rend.sharedMaterial = ShroudedSelectedMaterial;
            }
            else if (SelectedMaterial != null)
            {
                rend.sharedMaterial = SelectedMaterial;
            }
        }


        private void Awake()
        {
            rend = GetComponent<Renderer>();
        }


        /// <summary>
        /// Runs when the component is added or reset in the editor, and copies the renderer's
        /// current material in as the default.
        /// </summary>
        private void Reset()
        {
            DefaultMaterial = GetComponent<Renderer>().sharedMaterial;
        }
    }
}
