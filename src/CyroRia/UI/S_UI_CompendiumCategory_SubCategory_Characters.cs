/*
 * Character subcategory that adds nothing to the base subcategory's behaviour.
 */
using UnityEngine;

namespace CyroRia.UI
{
    public class S_UI_CompendiumCategory_SubCategory_Characters : S_UI_CompendiumCategory_SubCategory
    {
        
    }
}
