/*
 * Replaces the {PLAYER_COLOR} placeholder in the current main translation with the translated text
 * of the Color/Red term, leaving empty or missing translations untouched.
 */
using UnityEngine;
using I2.Loc;

namespace I2.Loc
{
    public class CallbackNotification : MonoBehaviour
    {
        public void OnModifyLocalization()
        {
            if (string.IsNullOrEmpty(Localize.MainTranslation))
            {
                return;
            }
            string colorRed = Extensions.GetTranslation(("Color/Red"));
            Localize.MainTranslation = Localize.MainTranslation.Replace("{PLAYER_COLOR}", colorRed);
        }
    }
}
