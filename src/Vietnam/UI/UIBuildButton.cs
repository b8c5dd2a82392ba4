using Vietnam.Helpers;

namespace Vietnam.UI
{
    /// <summary>
    /// UI button with added support to show its cost and find its unit information screen
    /// </summary>
    public class UIBuildButton : UIButton
    {
        /// <summary>
        /// The price label and info button are wired up in the editor.
        /// </summary>
        public SpriteText PriceLabel;
        public UIButton InfoButton;
    }
}
