/*
 * Shows a region's localized name in a fading banner. The static Show uses the instance registered
 * by Init.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

namespace CyroRia.UI
{
    public class S_UI_RegionNameCanvas : MonoBehaviour
    {
        private static S_UI_RegionNameCanvas instance;
        
        [SerializeField] private S_UI_FadeInOut      holder;
        [SerializeField] private TextMeshProUGUI regionNameText;
        
        private WorldRegions lastRegionShown;
        
        public void Init()
        {
            instance = this;
        }

        public static void Show( WorldRegions region )
        {
            // Repeating the last region does nothing, so the banner appears only on a change. The
            // field starts at the enum's default value, so a first Show with that region is
            // skipped.
            if( instance.lastRegionShown == region )
            {
                return;
            }
            
            instance.lastRegionShown = region;
            
            instance.holder.FadeInAndOutOverWithDelay( 3, 3f );
            instance.regionNameText.text = LocalizationManager.GetTranslation( "World/RegionName_" + region );
        }
    }
}
