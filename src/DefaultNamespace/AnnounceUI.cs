/*
 * Displays a two-line announcement by filling both titles and replaying the animator's Announce
 * trigger. The coroutine finishes when the clip's length has passed.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace DefaultNamespace {
    using Singletons;

    public class AnnounceUI : Singleton<AnnounceUI> {
        public TextMeshProUGUI AboveTitle;
        public TextMeshProUGUI MainTitle;
        public AnimationClip AnnounceClip;

        private Animator animator;


        void Start() {
            animator = GetComponent<Animator>();
            GetComponent<CanvasGroup>().alpha = 0;
        }

        public IEnumerator Announce(string above, string main) {
            yield return new WaitForSeconds(0.5f);
            AboveTitle.text = above;
            MainTitle.text = main;
            // Rebind resets the animator, so the trigger replays from the start even if a previous
            // announcement is still playing.
            animator.Rebind();
            animator.SetTrigger("Announce");
            // Callers that yield on Announce resume only after the full clip length has passed.
            yield return new WaitForSeconds(AnnounceClip.length);
        }
    }
}
