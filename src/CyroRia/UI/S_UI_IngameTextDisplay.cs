/*
 * Shows one pooled floating text (damage, block, dodge, XP, heal or a free message) anchored to a
 * world position. Each `Init*` variant sets the world target, text, colour, drift velocity,
 * lifetime and animator flags, then activates the object. `UpdatePosition` moves the target by its
 * velocity, projects it through the active camera into the parent rect, and deactivates the object
 * when its lifetime runs out, returning it to the controller's pool. XP texts share static state
 * so that XP arriving shortly after an existing XP text adds to that text instead of spawning
 * another.
 */
using CyroRia.Controllers;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyroRia.UI
{
    public class S_UI_IngameTextDisplay : MonoBehaviour
    {
        [SerializeField] private RectTransform rt = null;
        [SerializeField] private TextMeshProUGUI text = null;
        [SerializeField] private RectTransform textRT = null;
        [SerializeField] private Animator anim = null;
        [SerializeField] private Color normalAttack;
        [SerializeField] private Color spell;
        [SerializeField] private Color toPlayer;
        [SerializeField] private Color byPlayer;
        [SerializeField] private Color byEnvironment;
        [SerializeField] private Color healColor;
        [SerializeField] private Color critColor;
        [SerializeField] private Color xpColor;

        private const string IS_XP = "IsXP";
        private const string IS_CRIT = "IsCrit";
        private const string IS_DOT = "IsDot";
        /// <summary>
        /// Lifetime in seconds at animator speed 1; slower variants divide it by their speed.
        /// </summary>
        private const float MAX_DURATION = 1f;

        /// <summary>
        /// The parent rect is re-read on every init because `UpdatePosition` converts screen points
        /// into its local space.
        /// </summary>
        private RectTransform parentRT;
        private Vector3 targetPosition;
        private Vector3 velocity;
        /// <summary>
        /// Counts down in `UpdatePosition`; reaching zero deactivates the object.
        /// </summary>
        private float timeRemaining;
        /// <summary>
        /// Running heal total so `AddHeal` can grow a visible heal number in place.
        /// </summary>
        private float currentHeal;

        public void CollisionCheck(S_UI_IngameTextDisplay otherDamage)
        {
            // Each rect is the text's local rect offset by the anchored position; both sides must
            // share the same parent for the comparison to hold.
            Rect rect = new Rect(rt.anchoredPosition + textRT.rect.min, textRT.rect.size);
            Rect otherRect = new Rect(otherDamage.rt.anchoredPosition + otherDamage.textRT.rect.min, otherDamage.textRT.rect.size);
            if (rect.Overlaps(otherRect))
            {
                var position = rt.anchoredPosition;
                var otherPosition = otherDamage.rt.anchoredPosition;
                var fixForce = position - otherPosition;
                // The canvas-space offset is applied along the camera's right/up axes in world
                // space, scaled by 0.1 per second; e.g. positions (100,50) and (90,50) give
                // (10,0), pushing this text right by 1 world unit per second while they overlap.
                targetPosition += (S_CameraController.ActiveCamera.transform.right * fixForce.x + S_CameraController.ActiveCamera.transform.up * fixForce.y) * Time.deltaTime * 0.1f;
            }
        }

        public void Init(Vector3 targetPosition, float damage, DamageType type, Vector3 velocity,
            bool inflictedToPlayer,
            bool inflictedByPlayer, bool crit, bool doneBySpell, bool dot)
        {
            // Amounts below 0.5 return before activation. Mathf.RoundToInt rounds half to even, so
            // exactly 0.5 gives 0 and the text holds only its sprite.
            if (damage < 0.5f)
            {
                return;
            }

            this.targetPosition = targetPosition;
            parentRT = rt.parent.GetComponent<RectTransform>();
            // Has an effect only if the object is already active, because `UpdatePosition` skips
            // inactive objects.
            UpdatePosition();
            gameObject.SetActive(true);
            if (Mathf.RoundToInt(damage) == 0)
            {
                text.text = string.Empty;
            }
            else
            {
                text.text = string.Format("{0}", Mathf.RoundToInt(damage));
            }


            // A crit sprite replaces the damage-type sprite; types not listed in the switch get no
            // sprite.
            if (crit)
            {
                text.text = "<sprite name=\"crit\">" + text.text;
            }
            else
            {
                switch (type)
                {
                    case DamageType.Fire:
                        text.text = "<sprite name=\"fire\">" + text.text;
                        break;
                    case DamageType.Frost:
                        text.text = "<sprite name=\"frost\">" + text.text;
                        break;
                    case DamageType.Lightning:
                        text.text = "<sprite name=\"lightning\">" + text.text;
                        break;
                    case DamageType.Decay:
                        text.text = "<sprite name=\"decay\">" + text.text;
                        break;
                    case DamageType.Magic:
                        text.text = "<sprite name=\"magic\">" + text.text;
                        break;
                    case DamageType.True:
                        text.text = "<sprite name=\"pure\">" + text.text;
                        break;
                }
            }

            this.velocity = velocity;
            // Damage to the player takes precedence over every other colour and reverses the
            // drift, so it moves the opposite way from damage dealt.
            if (inflictedToPlayer)
            {
                text.color = toPlayer;
                this.velocity = -this.velocity;
            }
            else if (inflictedByPlayer)
            {
                // For player-dealt hits, crit colour wins over spell colour, and spell colour wins
                // over the default.
                if (crit)
                {
                    text.color = critColor;
                }
                else
                {
                    text.color = byPlayer;
                    if (doneBySpell)
                    {
                        text.color = spell;
                    }
                }
            }
            else
            {
                text.color = byEnvironment;
            }


            timeRemaining = MAX_DURATION;
            anim.SetBool(IS_XP, false);
            anim.SetBool(IS_CRIT, crit);
            anim.SetBool(IS_DOT, dot);
            anim.speed = 1f;
        }

        public bool InitBlocked(Vector3 targetPosition, Vector3 velocity, float damageTaken, bool blockBroken, bool inflictedToPlayer, bool doneBySkill)
        {
            
            this.targetPosition = targetPosition;
            parentRT = rt.parent.GetComponent<RectTransform>();
            UpdatePosition();
            gameObject.SetActive(true);
            if (blockBroken)
            {
                text.text = string.Format("<sprite name=\"blockbroken\">");
            }
            else
            {
                text.text = string.Format("<sprite name=\"block\">");
            }

            // The amount is appended only when it rounds above zero, so a clean block shows the
            // sprite alone.
            if (Mathf.RoundToInt(damageTaken) > 0)
            {
                text.text += string.Format("{0}", Mathf.RoundToInt(damageTaken));
            }

            text.color = byPlayer;
            this.velocity = velocity;
            if (inflictedToPlayer)
            {
                text.color = toPlayer;
                this.velocity = -this.velocity;
            }
            else if (doneBySkill)
            {
                text.color = spell;
            }
            timeRemaining = MAX_DURATION;
            anim.SetBool(IS_XP, false);
            anim.SetBool(IS_CRIT, false);
            anim.SetBool(IS_DOT, false);
            anim.speed = 1f;
            return true;
        }

        public bool InitDodged(Vector3 targetPosition, Vector3 velocity, bool dodgedByPlayer)
        {
            this.targetPosition = targetPosition;
            parentRT = rt.parent.GetComponent<RectTransform>();
            UpdatePosition();
            gameObject.SetActive(true);
            text.text = string.Format("<sprite name=\"dodge\">");

            text.color = byPlayer;
            this.velocity = velocity;
            if (dodgedByPlayer)
            {
                this.velocity = -this.velocity;
            }
            timeRemaining = MAX_DURATION;
            anim.SetBool(IS_XP, false);
            // Dodges reuse the crit animation state.
            anim.SetBool(IS_CRIT, true);
            anim.SetBool(IS_DOT, false);
            anim.speed = 1f;
            return true;
        }

        /// <summary>
        /// Shared by all instances: the XP text currently accepting merges and its running total.
        /// </summary>
        private static int recentXPTextAmount = 0;
        private static S_UI_IngameTextDisplay recentXPText = null;

        public void InitXP(Vector3 targetPosition, int xp)
        {
            // While a recent XP text exists, the amount is added to that one and this instance is
            // never activated, so the controller can hand it out again.
            if (recentXPText != null)
            {
                recentXPTextAmount += xp;
                recentXPText.text.text = string.Format("+{0}xp", recentXPTextAmount);
                return;
            }

            this.targetPosition = targetPosition;
            parentRT = rt.parent.GetComponent<RectTransform>();
            UpdatePosition();
            gameObject.SetActive(true);
            text.text = string.Format("+{0}xp", xp);
            velocity = Vector3.down;
            float speed = 0.75f;
            // At speed 0.75 the lifetime is 1/0.75 ≈ 1.33 s, with the animator slowed to match.
            timeRemaining = MAX_DURATION / speed;
            anim.SetBool(IS_XP, false);
            anim.SetBool(IS_CRIT, false);
            anim.SetBool(IS_DOT, false);
            anim.speed = speed;
            text.color = xpColor;
            recentXPText = this;
            recentXPTextAmount = xp;
        }

        public void InitHeal(Vector3 targetPosition, float heal)
        {
            this.targetPosition = targetPosition;
            parentRT = rt.parent.GetComponent<RectTransform>();
            UpdatePosition();
            gameObject.SetActive(true);
            text.text = string.Format("+{0}", Mathf.RoundToInt(heal));
            text.color = healColor;
            // Zero velocity stays below the 0.1 threshold in `UpdatePosition`, so heal numbers do
            // not drift.
            velocity = Vector3.zero;
            timeRemaining = MAX_DURATION;
            currentHeal = heal;
            anim.SetBool(IS_XP, false);
            anim.SetBool(IS_CRIT, false);
            anim.SetBool(IS_DOT, false);
            anim.speed = 1f;
        }

        /// <summary>
        /// Adds to the running total and re-rounds only for display; e.g. 2.4 then 2.4 shows "+2"
        /// then "+5".
        /// </summary>
        public void AddHeal(float amount)
        {
            currentHeal += amount;
            text.text = string.Format("+{0}", Mathf.RoundToInt(currentHeal));
        }

        public void InitText(Vector3 targetPosition, string message)
        {
            this.targetPosition = targetPosition;
            parentRT = rt.parent.GetComponent<RectTransform>();
            UpdatePosition();
            gameObject.SetActive(true);
            text.text = message;
            velocity = Vector3.down;
            float speed = 0.75f;
            timeRemaining = MAX_DURATION / speed;
            anim.SetBool(IS_XP, false);
            anim.SetBool(IS_CRIT, false);
            anim.SetBool(IS_DOT, false);
            anim.speed = speed;
            text.color = byEnvironment;
        }

        private void Update()
        {
            UpdatePosition();
        }

        public void UpdatePosition()
        {
            if (gameObject.activeSelf)
            {
                // Only velocities with squared length above 0.1 move the target; each second the
                // velocity also grows by about 10% of itself, so the drift speeds up.
                if (velocity.sqrMagnitude > 0.1f)
                {
                    targetPosition += velocity * Time.deltaTime;
                    velocity += (velocity) * Time.deltaTime * 0.1f;
                }

                Vector2 localPoint = Vector2.zero;
                // Projects the world target to screen space and then into the parent rect's local
                // space; a null camera argument suits a screen-space overlay canvas.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRT,
                    S_CameraController.ActiveCamera.WorldToScreenPoint(targetPosition), null, out localPoint);

                rt.anchoredPosition = localPoint;
                // XP merging stops once under 0.6 s remain; for an XP text that lasts about 1.33 s
                // that leaves roughly the first 0.73 s open to merges.
                if (timeRemaining < 0.6f && recentXPText == this)
                {
                    recentXPText = null;
                    recentXPTextAmount = 0;
                }

                // The countdown runs only while positive, and the object deactivates on the frame
                // it reaches zero or below.
                if (timeRemaining > 0)
                {
                    timeRemaining -= Time.deltaTime;
                    if (timeRemaining <= 0F)
                    {
                        gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}
