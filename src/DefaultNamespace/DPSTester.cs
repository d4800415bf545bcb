/*
 * Measures spell damage automatically. For each spell in SpellsToTest, or the shop's primary
 * spells if that list is empty, it resets the dummies' health and opens a DPSTestResult. It buys
 * the spell onto the player, runs its Test for Duration seconds, logs the result, sells the spell
 * and clears leftover objects. Health.Modified handlers on the dummies add damage into
 * currentResult: the first dummy counts toward both "main" and "all", and the others count only
 * toward "all". OnGUI draws a table of the results, with bars scaled to the largest result.
 */
namespace DefaultNamespace {
    using System.Collections.Generic;
    using UnityEngine;
    using Singletons;
    
    /// <summary>
    /// A damage target that squashes and flashes whenever its health changes.
    /// </summary>
    public class DPSDummy : Entity {
        private Squash squash;
        private FlashSprite flashSprite;

        public override void OnEnable() {
            base.OnEnable();

            squash = GetComponentInChildren<Squash>();
            flashSprite = GetComponent<FlashSprite>();

            Health.Modified += (h, di) => {
                squash.DoSquash(1);
                flashSprite.Flash();
            };
        }
    }
    
    /// <summary>
    /// Every time damage is set, duration becomes the time since TestStart, so Duration ends at the
    /// last hit. For example, a test starting at 10.0 with its last hit at 17.5 gives 7.5 s, and
    /// 300 damage over that is 40 DPS. Before any hit, duration stays at 1, so Dps is 0 / 1 = 0.
    /// </summary>
    public class DPSTestResult {
        public float TestStart;
        public ShopItem ShopItem;
        private float duration = 1;

        private float damageDone;

        public float DamageDone {
            get => damageDone;
            set {
                duration = TimeUtils.Since(TestStart);
                damageDone = value;
            }
        }
        
        private float damageDoneMain;

        public float DamageDoneMain {
            get => damageDoneMain;
            set {
                duration = TimeUtils.Since(TestStart);
                damageDoneMain = value;
            }
        }
        public float Duration => duration;
        public float Dps => DamageDone / Duration;
        public float DpsMain => DamageDoneMain / Duration;
    }
    
    public class DPSTester : MonoBehaviour {
        public Player Player;
        public DPSDummy[] Dummies;
        public float Duration = 10;
        public ShopItem[] SpellsToTest;
        public CanvasGroup HUD;

        List<DPSTestResult> results = new();
        private DPSTestResult currentResult;

        public Texture BarTexture;
        
        System.Collections.IEnumerator Start() {
            // Setup dummies
            
            yield return new WaitForSeconds(0.5f);
            FindObjectOfType<TitleScreenUI>().gameObject.SetActive(false);
            
            
            // The first dummy also gets the loop's handler below, so its damage counts toward both
            // the main and all totals.
            Dummies[0].Health.Modified += (h, di) => {
                // A negative Delta means health was lost, and negating it adds positive damage.
                // Healing is ignored.
                if (di.Delta < 0) {
                    currentResult.DamageDoneMain += -di.Delta;
                }
            };
            foreach (var dummy in Dummies) {
                dummy.Health.Modified += (h, di) => {
                    if (di.Delta < 0) {
                        currentResult.DamageDone += -di.Delta;
                    }
                };
            }
            
            Player.transform.position = transform.position;
            
            // Setup entry in view
            Singleton<CameraFollow>.Instance.transform.position = Dummies[0].transform.position;
            Singleton<CameraFollow>.Instance.Bounds.transform.position = Dummies[0].transform.position;
            // Points the camera bounds at the first dummy with zero size.
            Singleton<CameraFollow>.Instance.Bounds.transform.localScale = new Vector3(0, 0, 0);
            HUD.alpha = 0;
            
            Player.gameObject.SetActive(true);
            
            yield return null;
            
            Player.EnablePlayerAction();
            // The token is keyed by this tester, which keeps the player from taking damage during
            // tests.
            Player.Health.AddInvulnerableToken(this);

            yield return Singleton<CameraFade>.Instance.FadeIn(0.5f);
            Player.Aim.TestMode(Dummies[0].transform.position);
            Player.Spells.enabled = false;
            
            if (SpellsToTest.Length == 0) {
            // With no spells set in the inspector, the shop's primary spell list is tested
            // instead.
            SpellsToTest = Singleton<ShopItemManager>.Instance.PrimaryRandomSpells;
            }
            
            yield return new WaitForSeconds(3);
             foreach (var spell in SpellsToTest) {
                // Reset health of dummies
                foreach (var dummy in Dummies) {
                    dummy.Health.Amount = dummy.Health.Max;
                }

                Debug.Log($"Starting test with spell {spell}");
                // currentResult points at the newly added entry, which the health handlers fill
                // from here on.
                results.Add(currentResult = new DPSTestResult {
                    ShopItem = spell.GetComponent<ShopItem>(),
                    TestStart = Time.time,
                });
                // Relies on the purchased spell then sitting at Player.Spells.Spells[0], which the
                // next steps use.
                yield return spell.OnPurchase(Player.Interact);

                Player.transform.position = transform.position;
                yield return Player.Spells.Spells[0].Spell.Test(Duration);
                
                Debug.Log($"Damage done in {currentResult.Duration}s {currentResult.DamageDoneMain}/{currentResult.DamageDone} (DPS: {currentResult.DpsMain}/{currentResult.Dps})");
                
                // Clean up
                // Sell all spells
                Player.Spells.Spells[0].GetComponent<ComposedSpell>().Sell();
                
                // Removes leftover projectiles and test objects so they cannot add damage to the
                // next spell's result.
                foreach (var projectile in FindObjectsOfType<Projectile>()) {
                    projectile.Despawn();
                }

                foreach (var child in FindObjectsOfType<RemoveOnTestEnd>()) {
                    child.Despawn();
                }
                // Waits one frame so the Destroy calls take effect before the next test starts.
                yield return null;
            }
        }

        /// <summary>
        /// Converts the sprite's pixel rect into normalized texture coordinates. For example, a
        /// 32×32 sprite at (64, 0) in a 256×256 texture maps to (0.25, 0, 0.125, 0.125).
        /// </summary>
        public static void GUIDrawSprite(Rect rect, Sprite sprite) {
            var spriteRect = sprite.rect;
            var texture = sprite.texture;
            GUI.DrawTextureWithTexCoords(rect, texture, new(spriteRect.x / texture.width, spriteRect.y / texture.height, spriteRect.width / texture.width, spriteRect.height / texture.height));
        }
        
        void OnGUI() {
            // Both maxima start at 1, so the bar divisions below never divide by zero when there
            // are no results or no damage.
            var maxDamageDone = 1f;
            var maxDps = 1f;

            var y0 = 30;  
            var iconSize = 32f;
            var rowHeight = iconSize + 16;
            
            // Also the full bar length in pixels.
            var columnWidth = 150f;
            
            var offsetLeft = 10;
            // Column positions work out to 47 for the name, 157 for damage and 317 for DPS.
            var offsetRight1 = offsetLeft + iconSize + 5;
            var offsetRight2 = offsetRight1 + 100 + 10;
            var offsetEnd = offsetRight2 + columnWidth + 10;
            
            
            for (var index = 0; index < results.Count; index++) {
                var result = results[index];
                maxDamageDone = Mathf.Max(maxDamageDone, result.DamageDone);
                maxDps = Mathf.Max(maxDps, result.Dps);
            }
            GUI.color = ColorUtils.Alpha(Color.black, 0.7f);
            GUI.DrawTexture(new Rect(5, y0-25, offsetEnd+columnWidth+20, 20), BarTexture);
            GUI.color = ColorUtils.Alpha(Color.white, 0.8f);
            GUI.Label(new Rect(offsetRight1, y0-25, 100, rowHeight), "Spell");
            GUI.color = ColorUtils.Alpha(ColorUtils.Pink, 0.8f);
            GUI.Label(new Rect(offsetRight2, y0-25, columnWidth, rowHeight), "Damage (main/all)");
            GUI.color = ColorUtils.Alpha(ColorUtils.Cyan, 0.8f);
            GUI.Label(new Rect(offsetEnd, y0-25, columnWidth, rowHeight), "DPS (main/all)");
            
            for (var index = 0; index < results.Count; index++) {
                var result = results[index];
                
                GUI.color = ColorUtils.Alpha(Color.black, 0.7f);
                GUI.DrawTexture(new Rect(5, y0 -5 + index * rowHeight + 5, offsetEnd+columnWidth+20, rowHeight-1), BarTexture);
                GUI.color = Color.white;
                
                
                // The icon is drawn 28 px wide and 32 px tall.
                GUIDrawSprite(new Rect(offsetLeft, y0 + index * rowHeight, iconSize*0.875f, iconSize), result.ShopItem.Icon);
                GUI.Label(new Rect(offsetRight1, y0 + index * rowHeight, 100, rowHeight), result.ShopItem.Name);
                GUI.color = ColorUtils.Pink;
                GUI.Label(new Rect(offsetRight2, y0 + index * rowHeight, columnWidth, rowHeight), $"{Mathf.RoundToInt(result.DamageDoneMain)}/{Mathf.RoundToInt(result.DamageDone)}");
                GUI.color = ColorUtils.Cyan;
                GUI.Label(new Rect(offsetEnd, y0 + index * rowHeight, columnWidth, rowHeight), $"{Mathf.RoundToInt(result.DpsMain)}/{Mathf.RoundToInt(result.Dps)}");

                // The dark "all" bar is drawn first and the "main" bar on top of it from the same
                // start. Main never exceeds all, because the first dummy counts toward both. For
                // example, all = 400 and main = 100 with a maximum of 800 give bars of 75 px and
                // 18.75 px.
                var barLength = result.DamageDone / maxDamageDone * columnWidth;
                GUI.color = ColorUtils.DarkPink;
                GUI.DrawTexture(new Rect(offsetRight2, y0 + index * rowHeight + 20, barLength, 10), BarTexture);
                var barLengthMain = result.DamageDoneMain / maxDamageDone * columnWidth;
                GUI.color = ColorUtils.Pink;
                GUI.DrawTexture(new Rect(offsetRight2, y0 + index * rowHeight + 20, barLengthMain, 10), BarTexture);

                var dpsLength = result.Dps / maxDps * columnWidth;
                GUI.color = ColorUtils.DarkCyan;
                GUI.DrawTexture(new Rect(offsetEnd, y0 + index * rowHeight + 20, dpsLength, 10), BarTexture);
                var dpsLengthMain = result.DpsMain / maxDps * columnWidth;
                GUI.color = ColorUtils.Cyan;
                GUI.DrawTexture(new Rect(offsetEnd, y0 + index * rowHeight + 20, dpsLengthMain, 10), BarTexture);
            }
            
        }
    }

    /// <summary>
    /// A marker for objects that DPSTester destroys between spell tests.
    /// </summary>
    public class RemoveOnTestEnd : MonoBehaviour {
        public void Despawn() {
            Destroy(this.gameObject);
        }
    }
}
